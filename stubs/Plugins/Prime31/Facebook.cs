// Stand-in for Prime31's Facebook Graph client: answers only from TestAnswers, and only in a session a test opened.
using System;
using System.Collections.Generic;

namespace Prime31
{
	public class Facebook : P31RestKit
	{
		public static readonly Facebook instance = new Facebook();

		// Test hook: Graph answers by path ("me", "me/friends", "me/feed", "me/photos"...), the query string left out.
		public static readonly Dictionary<string, object> TestAnswers = new Dictionary<string, object>();

		public string accessToken
		{
			get { return FacebookAndroid.AccessToken; }
		}

		public void postMessage(string message, Action<string, object> completionHandler)
		{
			graphRequest("me/feed", HTTPVerb.POST, completionHandler);
		}

		public void postImage(byte[] image, string message, Action<string, object> completionHandler)
		{
			graphRequest("me/photos", HTTPVerb.POST, completionHandler);
		}

		public void graphRequest(string path, Action<string, object> completionHandler)
		{
			graphRequest(path, HTTPVerb.GET, completionHandler);
		}

		public void graphRequest(string path, HTTPVerb verb, Action<string, object> completionHandler)
		{
			graphRequest(path, verb, null, completionHandler);
		}

		public void graphRequest(string path, HTTPVerb verb, Dictionary<string, object> parameters, Action<string, object> completionHandler)
		{
			string key = path.Split('?')[0].Trim('/');
			object answer;
			string error = null;
			if (!FacebookAndroid.isSessionValid())
				error = FacebookAndroid.NotLoggedIn;
			else if (!TestAnswers.TryGetValue(key, out answer))
				error = "400: no test answer for " + key;
			else
			{
				if (completionHandler != null)
					completionHandler(null, answer);
				return;
			}
			if (debugRequests)
				UnityEngine.Debug.Log("Facebook " + verb + " " + key + ": " + error);
			if (completionHandler != null)
				completionHandler(error, null);
		}
	}
}
