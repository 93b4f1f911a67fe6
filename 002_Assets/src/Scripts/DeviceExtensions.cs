// Written for the missing DeviceExtensions from its callers: device queries and system messages, logged on this platform.
using UnityEngine;

public static class DeviceExtensions
{
	public static bool IsCanadian()
	{
		return System.Globalization.RegionInfo.CurrentRegion.TwoLetterISORegionName == "CA";
	}

	public static void DisplaySystemMessage(string title, string message)
	{
		Debug.Log("System message: " + title + ": " + message);
	}
}
