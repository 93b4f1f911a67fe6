// Stand-in for Prime31's FlurryAndroid: analytics events are only logged.
using System.Collections.Generic;
using UnityEngine;

public static class FlurryAndroid
{
	public static void logEvent(string eventName, Dictionary<string, string> parameters)
	{
		logEvent(eventName, parameters, false);
	}

	public static void logEvent(string eventName, Dictionary<string, string> parameters, bool isTimed)
	{
		string text = "Flurry event " + eventName + (isTimed ? " (timed)" : "");
		if (parameters != null)
			foreach (KeyValuePair<string, string> p in parameters)
				text += " " + p.Key + "=" + p.Value;
		Debug.Log(text);
	}

	public static void endTimedEvent(string eventName)
	{
		Debug.Log("Flurry end timed event " + eventName);
	}
}
