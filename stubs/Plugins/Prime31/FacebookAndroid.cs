// Stand-in for Prime31's FacebookAndroid: no Facebook here, so never logged in unless a test calls TestLogIn.
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
	public static class FacebookAndroid
	{
		internal const string NotLoggedIn = "400: not logged in";
		static string testAccessToken;
		static List<object> permissions = new List<object>();
		static bool sessionOpen;

		// Test hook: gives the stand-in a Facebook account; opens a session now and on each later login().
		public static void TestLogIn(string accessToken, params string[] grantedPermissions)
		{
			testAccessToken = accessToken;
			permissions = new List<object>(grantedPermissions);
			sessionOpen = true;
		}

		// Test hook: forgets the account, the session and the Graph answers.
		public static void TestReset()
		{
			testAccessToken = null;
			permissions = new List<object>();
			sessionOpen = false;
			Facebook.TestAnswers.Clear();
		}

		internal static string AccessToken
		{
			get { return sessionOpen ? testAccessToken : string.Empty; }
		}

		public static void init(bool printDebugOutput)
		{
			Debug.Log("FacebookAndroid.init (stand-in)");
		}

		public static bool isSessionValid()
		{
			return sessionOpen;
		}

		public static List<object> getSessionPermissions()
		{
			return sessionOpen ? new List<object>(permissions) : new List<object>();
		}

		public static void login()
		{
			if (testAccessToken == null)
			{
				Debug.Log("FacebookAndroid.login: no Facebook account on this device (stand-in)");
				FacebookManager.RaiseLoginFailed(new P31Error(NotLoggedIn));
				return;
			}
			sessionOpen = true;
			FacebookManager.RaiseSessionOpened();
		}

		public static void logout()
		{
			sessionOpen = false;
		}

		public static void showDialog(string dialogType, Dictionary<string, string> parameters)
		{
			if (!sessionOpen)
				FacebookManager.RaiseDialogFailed(new P31Error(NotLoggedIn));
			else
				FacebookManager.RaiseDialogCompleted("fbconnect://success?dialog=" + dialogType);
		}

		public static void reauthorizeWithPublishPermissions(string[] publishPermissions, FacebookSessionDefaultAudience audience)
		{
			if (!sessionOpen)
			{
				FacebookManager.RaiseReauthorization(new P31Error(NotLoggedIn));
				return;
			}
			foreach (string p in publishPermissions)
				if (!permissions.Contains(p))
					permissions.Add(p);
			FacebookManager.RaiseReauthorization(null);
		}
	}
}
