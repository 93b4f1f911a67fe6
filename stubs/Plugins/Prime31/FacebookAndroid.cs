// Stand-in for Prime31's FacebookAndroid: no Facebook here; login() opens a session for a local account of this device, with no friends.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
	public static class FacebookAndroid
	{
		internal const string NotLoggedIn = "400: not logged in";
		internal const string UserName = "Lost Girl Player";
		static string accessToken;
		static List<object> permissions = new List<object>();

		internal static string AccessToken
		{
			get { return accessToken ?? string.Empty; }
		}

		// The local account's id: this device's.
		internal static string UserId
		{
			get { return SystemInfo.deviceUniqueIdentifier; }
		}

		public static void init(bool printDebugOutput)
		{
			Debug.Log("FacebookAndroid.init (stand-in: a local account of this device)");
		}

		public static bool isSessionValid()
		{
			return accessToken != null;
		}

		public static List<object> getSessionPermissions()
		{
			return new List<object>(permissions);
		}

		// Opens a session with no permissions asked for; the answer comes on a later frame.
		public static void login()
		{
			FacebookManager.Later(() =>
			{
				accessToken = Guid.NewGuid().ToString("N");
				permissions = new List<object>();
				FacebookManager.RaiseSessionOpened();
			});
		}

		public static void logout()
		{
			accessToken = null;
			permissions = new List<object>();
		}

		// A feed dialog publishes to the account's feed; other dialogs (app requests) have no friends to reach and complete.
		public static void showDialog(string dialogType, Dictionary<string, string> parameters)
		{
			FacebookManager.Later(() =>
			{
				if (!isSessionValid())
					FacebookManager.RaiseDialogFailed(new P31Error(NotLoggedIn));
				else if (dialogType == "feed")
				{
					Dictionary<string, object> post = new Dictionary<string, object>();
					foreach (KeyValuePair<string, string> p in parameters)
						post[p.Key] = p.Value;
					FacebookManager.RaiseDialogCompleted("fbconnect://success?post_id=" + Facebook.instance.Publish("feed", post));
				}
				else
					FacebookManager.RaiseDialogCompleted("fbconnect://success");
			});
		}

		public static void reauthorizeWithPublishPermissions(string[] publishPermissions, FacebookSessionDefaultAudience audience)
		{
			FacebookManager.Later(() =>
			{
				if (!isSessionValid())
				{
					FacebookManager.RaiseReauthorization(new P31Error(NotLoggedIn));
					return;
				}
				foreach (string p in publishPermissions)
					if (!permissions.Contains(p))
						permissions.Add(p);
				FacebookManager.RaiseReauthorization(null);
			});
		}
	}
}
