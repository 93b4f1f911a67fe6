// Written for the missing SocialNetworking.FacebookMgr graph callbacks from their callers: friends go to the server, read app requests are deleted.
using UnityEngine;
using System.Collections.Generic;

public partial class SocialNetworking
{
	public partial class FacebookMgr
	{
		/// <summary>
		/// Shared unpacking for the graph callbacks. It returns the response's "data" list, or null
		/// on an error string, a non-dictionary result, a missing key, or data that is not a
		/// List&lt;object&gt;.
		/// </summary>
		private static List<object> GraphData(string error, object result)
		{
			if (!string.IsNullOrEmpty(error))
			{
				Debug.Log("Facebook graph request failed: " + error);
				return null;
			}
			Dictionary<string, object> response = result as Dictionary<string, object>;
			if (response == null || !response.ContainsKey("data"))
			{
				return null;
			}
			return response["data"] as List<object>;
		}

		private static void OnGetFriendsCompleted(string error, object result)
		{
			List<object> data = GraphData(error, result);
			if (data == null)
			{
				return;
			}
			// The list is rebuilt only after a usable response, so a failed request leaves the
			// previous friends in place.
			friends.Clear();
			foreach (object o in data)
			{
				Dictionary<string, object> friend = o as Dictionary<string, object>;
				// Entries without an id are skipped instead of failing the whole list.
				if (friend != null && friend.ContainsKey("id"))
				{
					friends.Add(friend["id"].ToString());
				}
			}
			// No success callback is passed; only failure gets a handler.
			WebRequestManager.Instance.UpdateFacebookFriends(friends, null, SubmitFacebookUserInfoFailed);
		}

		private static void OnGetAppRequestsCompleted(string error, object result)
		{
			List<object> data = GraphData(error, result);
			if (data == null)
			{
				return;
			}
			foreach (object o in data)
			{
				Dictionary<string, object> request = o as Dictionary<string, object>;
				if (request != null && request.ContainsKey("id"))
				{
					// One delete call is made per request id found.
					DeleteAppRequest(request["id"].ToString());
				}
			}
		}
	}
}
