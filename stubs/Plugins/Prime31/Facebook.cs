// Stand-in for Prime31's Facebook Graph client: answers on a later frame from the FacebookAndroid stand-in's local account, whose posts it keeps in memory.
using System;
using System.Collections.Generic;

namespace Prime31
{
	public class Facebook : P31RestKit
	{
		public static readonly Facebook instance = new Facebook();

		// The account's posts by edge: "feed" (messages, feed dialogs) and "photos" (images).
		readonly Dictionary<string, List<object>> posts = new Dictionary<string, List<object>> { { "feed", new List<object>() }, { "photos", new List<object>() } };
		int lastPost;

		public string accessToken
		{
			get { return FacebookAndroid.AccessToken; }
		}

		public void postMessage(string message, Action<string, object> completionHandler)
		{
			graphRequest("me/feed", HTTPVerb.POST, new Dictionary<string, object> { { "message", message } }, completionHandler);
		}

		public void postImage(byte[] image, string message, Action<string, object> completionHandler)
		{
			graphRequest("me/photos", HTTPVerb.POST, new Dictionary<string, object> { { "message", message }, { "source", image } }, completionHandler);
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
			// The query string is dropped, so fields, limits or other parameters written into the
			// path have no effect here. The Graph API applies them.
			string key = path.Split('?')[0].Trim('/');
			FacebookManager.Later(() =>
			{
				object answer = null;
				string error = null;
				if (!FacebookAndroid.isSessionValid())
					error = FacebookAndroid.NotLoggedIn;
				else if ((answer = Answer(key, verb, parameters)) == null)
					error = "404: no Graph path " + verb + " " + key;
				if (debugRequests)
					UnityEngine.Debug.Log("Facebook " + verb + " " + key + ": " + (error ?? "done"));
				if (completionHandler != null)
					completionHandler(error, answer);
			});
		}

		object Answer(string key, HTTPVerb verb, Dictionary<string, object> parameters)
		{
			if (key == "me" && verb == HTTPVerb.GET)
				return new Dictionary<string, object> { { "id", FacebookAndroid.UserId }, { "name", FacebookAndroid.UserName } };
			// a local account has no friends, and so no app requests from them
			if ((key == "me/friends" || key == "me/apprequests") && verb == HTTPVerb.GET)
				return new Dictionary<string, object> { { "data", new List<object>() } };
			string edge = key.StartsWith("me/") ? key.Substring(3) : key;
			if (!posts.ContainsKey(edge))
				return null;
			if (verb == HTTPVerb.GET)
				return new Dictionary<string, object> { { "data", new List<object>(posts[edge]) } };
			return new Dictionary<string, object> { { "id", Publish(edge, parameters) } };
		}

		internal string Publish(string edge, Dictionary<string, object> parameters)
		{
			Dictionary<string, object> post = parameters != null ? new Dictionary<string, object>(parameters) : new Dictionary<string, object>();
			post["id"] = FacebookAndroid.UserId + "_" + ++lastPost;
			posts[edge].Add(post);
			return (string)post["id"];
		}
	}
}
