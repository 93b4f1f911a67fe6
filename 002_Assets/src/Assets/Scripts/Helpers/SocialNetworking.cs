/*
 * Wraps the Prime31 Android Facebook plugin in static members so game code can log in, post to the
 * feed, invite friends and list friends without handling plugin events itself. Most actions check
 * the session first. If there is none, they attach one-shot handlers to
 * onLoginSuccess/onLoginFail, call Login, and run themselves again once the login finishes. Login
 * success is not reported straight away: OnLoginSuccess calls GetMe, which loads the "me" record
 * into static fields, sends the ID to the backend, starts the friend and app-request queries, and
 * only then raises onLoginSuccess.
 */
using UnityEngine;
using System;
using Prime31;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using LumenWorks.Framework.IO.Csv;
using VELTAVIK;



public partial class SocialNetworking
{
	// basic information about a user
	public class FacebookUserInfo {
		/// <summary>
		/// Set once by the constructor and exposed read-only through ID and Name.
		/// </summary>
		private string id;
		private string name;
		
		public FacebookUserInfo(string id, string name) {
			this.id = id;
			this.name = name;
		}
		
		public string ID {
			get { return this.id; }
		}
		
		public string Name {
			get { return this.name; }
		}
	}



	public partial class FacebookMgr {

        /// <summary>
        /// Raised at the end of GetMe, after the user record loads, not when the plugin opens the
        /// session.
        /// </summary>
        public static Action onLoginSuccess;
        /// <summary>
        /// Raised with the plugin's error after OnLoginFail has detached the plugin handlers that
        /// Login attached.
        /// </summary>
        public static Action<P31Error> onLoginFail;

        /// <summary>
        /// Raised after a feed dialog completes, by OnComposerPostSuccess or OnPostSuccess.
        /// </summary>
        public static Action onPostSuccess;
        public static Action onPostFail;

        public static Action onInvitesComplete;

        /// <summary>
        /// Raised by OnWallPostComplete after a direct post returns, whatever the response.
        /// </summary>
        public static Action onWallPostDidComplete;


        /// <summary>
        /// Public, and Friends returns this same instance, so all callers share one list.
        /// </summary>
        public static List<string> friends = new List<string>();

		/// <summary>
		/// Filled by GetMe from the "me" reply; both fields keep their earlier values when a reply
		/// carries no user data.
		/// </summary>
		static string _userID;
        static string _userName = string.Empty;

		/// <summary>
		/// Read from the plugin on every access, so it reflects the plugin's current session state.
		/// </summary>
		public static bool IsLoggedIn { get { return FacebookAndroid.isSessionValid();  } }
        public static string Username { get { return _userName; } }
        /// <summary>
        /// Read from the plugin on every access; PostMessage checks it for publish_stream before
        /// posting.
        /// </summary>
        public static List<object> SessionPermissions { get { return FacebookAndroid.getSessionPermissions(); } }

        public static List<string> Friends
        {
            get
            {
                return friends;
            }
        }

        /// <summary>
        /// Starts the plugin with request logging on; if a session is already valid, GetMe loads
        /// the user and raises onLoginSuccess without a new login.
        /// </summary>
        public static void Init() {
			
			FacebookAndroid.init(true);
			
			((P31RestKit)Facebook.instance).debugRequests = true;
			
			if( IsLoggedIn ) {
                GetMe();
			}
		}
		
		/// <summary>
		/// The handlers are attached before login() so its result is caught; the logout first means
		/// the login starts with no session.
		/// </summary>
		public static void Login() {
			FacebookManager.sessionOpenedEvent += OnLoginSuccess;
			FacebookManager.loginFailedEvent += OnLoginFail;
			Debug.Log("Android Facebook: Logout before Login");
			FacebookAndroid.logout();
			Debug.Log("Android Facebook: Login");
			FacebookAndroid.login();
		}
		
		public static void Logout() {
			FacebookAndroid.logout();
		}

        /// <summary>
        /// Shows the feed dialog once GetMe succeeds. If the "me" request fails, it logs out, waits
        /// on a fresh login through one-shot handlers, and then shows the dialog.
        /// </summary>
        public static void DisplayComposer()
        {
            GetMe(ProceedDisplayComposer, () => {
                Logout();
                // Both delegates start as null so each lambda can name both of them when it
                // removes itself, since a lambda cannot refer to a local inside that local's own
                // initializer.
                Action successCallback = null;

                Action<P31Error> failCallback = null;

                successCallback = () =>
                {
                    onLoginSuccess -= successCallback;
                    onLoginFail -= failCallback;
                    ProceedDisplayComposer();
                };

                failCallback = (P31Error error) =>
                {
                    onLoginSuccess -= successCallback;
                    onLoginFail -= failCallback;
                    Debug.Log(error);
                    Logout();
                };

                onLoginSuccess += successCallback;
                onLoginFail += failCallback;

                Login();
            });
        }

        /// <summary>
        /// Detaches both dialog handlers so a later dialog isn't counted twice, then in order
        /// awards one gem, logs out, raises onPostSuccess and adds one to the Facebook-posts
        /// achievement.
        /// </summary>
        public static void OnComposerPostSuccess(string url)
        {
            FacebookManager.dialogCompletedWithUrlEvent -= OnComposerPostSuccess;
            FacebookManager.dialogFailedEvent -= OnComposerPostFail;

            PlayerManager.Instance.Gems++;

            Logout();

            if (onPostSuccess != null)
                onPostSuccess();

            AchievementSystem.Instance.IncrementAchievementBlock(Achievement.Goal.FacebookPosts, 1);
        }

        /// <summary>
        /// Detaches both dialog handlers and raises onPostFail; there is no reward and no logout on
        /// this path.
        /// </summary>
        public static void OnComposerPostFail(P31Error error)
        {
            FacebookManager.dialogCompletedWithUrlEvent -= OnComposerPostSuccess;
            FacebookManager.dialogFailedEvent -= OnComposerPostFail;

            if (onPostFail != null)
                onPostFail();
        }

        /// <summary>
        /// Subscribes the composer handlers before the dialog opens so its outcome reaches them.
        /// </summary>
        public static void ProceedDisplayComposer()
        {
            var param = new Dictionary<string, string>() {
                { "name", "Try Lost Girl: The Game" },
                { "caption", "Play for free by clicking this link to the iTunes App Store" },
                { "description", "Lost Girl: The Game is a completely free hidden-object style mystery game for mobile devices based on the hit TV series" },
                { "link", "http://itunes.com/apps/lostgirl" },
                { "picture", "http://www.gamestudio.example/public/lost_girl/icon.png" }
            };
            
            FacebookManager.dialogCompletedWithUrlEvent += OnComposerPostSuccess;
            FacebookManager.dialogFailedEvent += OnComposerPostFail;
            FacebookAndroid.showDialog("feed", param);
        }
		
		/// <summary>
		/// Callback for postImage/postMessage; logs the raw reply, and each entry when the second
		/// argument is a Hashtable, then raises onWallPostDidComplete whether or not the post
		/// worked.
		/// </summary>
		public static void OnWallPostComplete(string response1, object response2) {
			Debug.Log(response1);
			Hashtable responseHash = response2 as Hashtable;
			if(responseHash != null)
			{
				foreach (DictionaryEntry entry in responseHash) {
					Debug.Log(entry.Key + " " + entry.Value);				
				}				
			}
            if (onWallPostDidComplete != null)
                onWallPostDidComplete();
		}

        /// <summary>
        /// Takes one of three paths. With no session it logs in and calls itself again. With a
        /// session that lacks publish_stream it asks for that permission and calls itself again on
        /// success. Otherwise it posts the image as PNG bytes, or the text alone.
        /// </summary>
        public static void PostMessage(string message, Texture2D image = null)
        {
			if (IsLoggedIn) {

                // Each retry reads IsLoggedIn and SessionPermissions again, so after a granted
                // reauthorization the post takes the else branch.
                if (!SessionPermissions.Contains("publish_stream"))
                {
                    foreach (string s in SessionPermissions)
                        Debug.Log(s);

                    Action successCallback = null;

                    Action<P31Error> failCallback = null;

                    successCallback = () =>
                    {
                        // Detaches itself and its partner so a later reauthorization elsewhere
                        // doesn't repost this message.
                        FacebookManager.reauthorizationFailedEvent -= failCallback;
                        FacebookManager.reauthorizationSucceededEvent -= successCallback;
                        if (image != null)
                            PostMessage(message, image);
                        else
                            PostMessage(message);
                    };


                    // On refusal the error is only logged; the message is dropped and callers hear
                    // nothing.
                    failCallback = (P31Error error) =>
                    {
                        FacebookManager.reauthorizationFailedEvent -= failCallback;
                        FacebookManager.reauthorizationSucceededEvent -= successCallback;
                        Debug.Log(error);
                    };



                    FacebookManager.reauthorizationFailedEvent += failCallback;
                    FacebookManager.reauthorizationSucceededEvent += successCallback;

                    string[] permissionType = { "publish_stream" };


                    // The result arrives through the two reauthorization events subscribed above.
                    FacebookAndroid.reauthorizeWithPublishPermissions(permissionType, FacebookSessionDefaultAudience.Friends);  
                }
                else
                {
                    Debug.Log("posting " + message);

                    VELTAVIK.UnityVeltavikPlugin.Instance.SendMessage("facebook_post");

                    // EncodeToPNG needs a texture that is readable on the CPU.
                    if (image != null)
                        Facebook.instance.postImage(image.EncodeToPNG(), message, OnWallPostComplete);
                    else
                        Facebook.instance.postMessage(message, OnWallPostComplete);
                }
			} else {
				Action loginSuccessCallback = null;

                Action<P31Error> loginFailCallback = null;

                // The retry re-enters PostMessage, which now checks the permission branch.
                loginSuccessCallback = () =>
                {
                    onLoginSuccess -= loginSuccessCallback;
                    onLoginFail -= loginFailCallback;

                    if (image != null)
                        PostMessage(message, image);
                    else
                        PostMessage(message);
                };

                // Logs the error and logs out; nothing is posted and no post callback is raised.
                loginFailCallback = (P31Error error) =>
                {
                    onLoginSuccess -= loginSuccessCallback;
                    onLoginFail -= loginFailCallback;
                    Debug.Log(error);
                    Logout();
                };

                onLoginSuccess += loginSuccessCallback;
                onLoginFail += loginFailCallback;

                Login();
			}
		}

        /// <summary>
        /// The 5000 limit goes both in the path and as a parameter; OnGetFriendsCompleted gets the
        /// reply.
        /// </summary>
        private static void GetFriends()
        {
            var parameters = new Dictionary<string, object>();
            parameters["limit"] = 5000;
            Facebook.instance.graphRequest("me/friends?limit=5000", Prime31.HTTPVerb.GET, parameters, OnGetFriendsCompleted);
        }

        /// <summary>
        /// Fetches up to 5000 pending app requests; OnGetAppRequestsCompleted handles the reply.
        /// </summary>
        private static void RemovePendingAppRequests()
        {
            var parameters = new Dictionary<string, object>();
            parameters["limit"] = 5000;
			Facebook.instance.graphRequest("me/apprequests?limit=5000", Prime31.HTTPVerb.GET, parameters, OnGetAppRequestsCompleted);
        }

        /// <summary>
        /// Takes the full request ID as the graph path and sends the deletion as a GET carrying
        /// method=DELETE and the access token, in both the query and the parameters.
        /// </summary>
        private static void DeleteAppRequest(string fullRequestID)
        {
            var parameters = new Dictionary<string, object>();
            parameters["access_token"] = Facebook.instance.accessToken;
			parameters["method"] = "DELETE";
            
			Facebook.instance.graphRequest(fullRequestID + "?access_token=" + Facebook.instance.accessToken + "&method=DELETE", Prime31.HTTPVerb.GET, parameters, OnDeleteAppRequestCompleted);
        }

		/// <summary>
		/// With a session, asks for the friends' username and name fields and passes the raw reply
		/// to the callback. Without one, it logs in and retries; if that login fails, the callback
		/// is never called.
		/// </summary>
		public static void SearchForFriends(Action<string, object> callback) {
			
			if (IsLoggedIn) 
			{
				Debug.Log("Valid login found, searching using Facebook");
				var parameters = new Dictionary<string,string>();
				Facebook.instance.graphRequest("/me/friends?fields=username,name", Prime31.HTTPVerb.GET, callback);
			} 
			else 
			{
                Debug.Log("Logging In");

                Action loginSuccessCallback = null;

                Action<P31Error> loginFailCallback = null;

				loginSuccessCallback = () =>
				{
					Debug.Log("Login Success!");
					onLoginSuccess -= loginSuccessCallback;
                    onLoginFail -= loginFailCallback;
					SearchForFriends(callback);
				};

                loginFailCallback = (P31Error error) =>
				{
					Debug.Log("Login Failed!");
					onLoginSuccess -= loginSuccessCallback;
                    onLoginFail -= loginFailCallback;
					Debug.Log(error);
					FacebookAndroid.logout();					
				};

				onLoginSuccess += loginSuccessCallback;
                onLoginFail += loginFailCallback;

				Login();

                
            }
            
        }

        /// <summary>
        /// Opens the apprequests dialog when logged in, or logs in and retries. The return value is
        /// IsLoggedIn read at return time, not whether an invite was sent.
        /// </summary>
        public static bool InviteFriends()
        {
            if (IsLoggedIn)
            {
                Debug.Log("Valid login found, displaying invite... continuing");
                var parameters = new Dictionary<string, string>();
                parameters["title"] = "Invite Friends to Play Lost Girl!";
                parameters["message"] = "Be my partner in Lost Girl!";

                FacebookAndroid.showDialog("apprequests", parameters);
                // OnInviteCompleted removes this handler once a dialog completes.
                FacebookManager.dialogCompletedWithUrlEvent += OnInviteCompleted;
            }
            else
            {
                Debug.Log("Logging In");

                Action loginSuccessCallback = null;

                Action<P31Error> loginFailCallback = null;

                loginSuccessCallback = () =>
                {
                    Debug.Log("Login Success!");
                    onLoginSuccess -= loginSuccessCallback;
                    onLoginFail -= loginFailCallback;
                    InviteFriends();
                };

                loginFailCallback = (P31Error error) =>
                {
                    Debug.Log("Login Failed!");
                    onLoginSuccess -= loginSuccessCallback;
                    onLoginFail -= loginFailCallback;
                    Debug.Log(error);
                    FacebookAndroid.logout();
                };

                onLoginSuccess += loginSuccessCallback;
                onLoginFail += loginFailCallback;

                Login();



            }

            return IsLoggedIn;
        }

        /// <summary>
        /// Detaches the handlers that Login attached, then leaves it to GetMe to load the user and
        /// raise onLoginSuccess.
        /// </summary>
        private static void OnLoginSuccess() {
			Debug.Log( "Facebook Login successful" );
			FacebookManager.sessionOpenedEvent -= OnLoginSuccess;
			FacebookManager.loginFailedEvent -= OnLoginFail;
			
            GetMe();
        }

		/// <summary>
		/// Reached from GetMe's reauthorization path; requests the user record again.
		/// </summary>
		private static void OnReauthSuccess() {
			Debug.Log("Facebook Reauth successful");
			FacebookManager.reauthorizationSucceededEvent -= OnReauthSuccess;
			FacebookManager.reauthorizationFailedEvent -= OnReauthFail;
						
			GetMe();
		}
		
		/// <summary>
		/// Only detaches its handlers and logs; nothing is retried or raised.
		/// </summary>
		private static void OnReauthFail(P31Error error) {
			Debug.Log("Facebook Reauth fail " + error);
			FacebookManager.reauthorizationSucceededEvent -= OnReauthSuccess;
			FacebookManager.reauthorizationFailedEvent -= OnReauthFail;
		}
        
        /// <summary>
        /// Requests the "me" node. A reply containing the text 400 counts as failure: onFail runs
        /// if one was given, or else publish permissions are requested. A non-empty reply string
        /// with no parsed object also counts as failure. Otherwise it reads the name and ID, then
        /// syncs the ID, runs onSuccess, queries friends and app requests, and raises
        /// onLoginSuccess, in that order.
        /// </summary>
        private static void GetMe(Action onSuccess = null, Action onFail = null)
        {
            Facebook.instance.graphRequest("me", delegate(string response, object arg2) {
				
				if(!String.IsNullOrEmpty(response) && response.ToString().Contains("400"))
				{
					Debug.Log(response);
					
					// Ask for permissions
					if (onFail != null)
						onFail();
                    else
                    { 
                        // OnReauthSuccess and OnReauthFail each detach both of these when they
                        // fire.
                        FacebookManager.reauthorizationSucceededEvent += OnReauthSuccess;
                	    FacebookManager.reauthorizationFailedEvent += OnReauthFail;

						string[] permissionType = { "publish_actions", "publish_stream" };

						FacebookAndroid.reauthorizeWithPublishPermissions(permissionType, FacebookSessionDefaultAudience.Everyone);                        
                    }
					// Returns before the ID sync, onSuccess and onLoginSuccess, so anything
					// waiting on those hears back only after a later GetMe succeeds.
					return;
					
			    }
				else {
					if (arg2 == null && !string.IsNullOrEmpty(response)) {
						Debug.Log(response);
						if (onFail != null)
							onFail();
						return;
					}
					if (arg2 == null) {
						if (!string.IsNullOrEmpty(response)) {
							var details = JsonMapper.ToObject<Dictionary<string, string>>(response.ToString());
							_userName = details["name"].ToString();
							_userID = details["id"].ToString();
						}
					}
					else if(arg2 is Hashtable) {
						_userName = (arg2 as Hashtable)["name"].ToString();
						_userID = (arg2 as Hashtable)["id"].ToString();
					} 
					else if (arg2 is IDictionary) {
						_userName = (arg2 as IDictionary)["name"].ToString();
						_userID = (arg2 as IDictionary)["id"].ToString();
					}					
				}

                // Runs even when no branch above set the fields, and then sends whatever _userID
                // already held.
                WebRequestManager.Instance.UpdateFacebookID(_userID, SubmitFacebookUserInfoSucceeded, SubmitFacebookUserInfoFailed);

                if (onSuccess != null)
					onSuccess();

                GetFriends();
                RemovePendingAppRequests();

                // Raised last; the one-shot login wrappers in this class resume here.
                if (onLoginSuccess != null)
                    onLoginSuccess();
            });
        }

        /// <summary>
        /// Success callback for the ID sync; it does nothing.
        /// </summary>
        public static void SubmitFacebookUserInfoSucceeded()
        {
            
        }
		
		public static void SubmitFacebookUserInfoFailed(string error)
        {
            Debug.Log("Error trying to update Facebook Info: " + error);
        }

        /// <summary>
        /// Detaches Login's handlers before passing on the error, so the next Login attaches them
        /// without duplicates.
        /// </summary>
        private static void OnLoginFail(P31Error error) {
            Debug.Log("Facebook Login failed: " + error);
            FacebookManager.sessionOpenedEvent -= OnLoginSuccess;
			FacebookManager.loginFailedEvent -= OnLoginFail;

            if (onLoginFail != null)
                onLoginFail(error);
        }

        /// <summary>
        /// Sends a media_post_made event with site Facebook, detaches itself and OnPostFail, then
        /// raises onPostSuccess.
        /// </summary>
        public static void OnPostSuccess(string response)
        {
            string key = "media_post_made";

            Dictionary<string, object> value = new Dictionary<string, object>();

            value.Add("site", "Facebook");

            VELTAVIK.UnityVeltavikPlugin.SendGeneralEvent(key, value);

            FacebookManager.dialogCompletedWithUrlEvent -= OnPostSuccess;
            FacebookManager.dialogFailedEvent -= OnPostFail;

            if (onPostSuccess != null)
                onPostSuccess();
        }

        /// <summary>
        /// Detaches both dialog handlers, then raises onPostFail.
        /// </summary>
        public static void OnPostFail(P31Error error)
        {
            FacebookManager.dialogCompletedWithUrlEvent -= OnPostSuccess;
            FacebookManager.dialogFailedEvent -= OnPostFail;

            if (onPostFail != null)
                onPostFail();
        }

        /// <summary>
        /// Result handler for DeleteAppRequest; the reply is ignored.
        /// </summary>
        private static void OnDeleteAppRequestCompleted(string response, object arg2)
        {

        }

        /// <summary>
        /// Unsubscribes so the next dialog completion isn't taken as an invite.
        /// </summary>
        private static void OnInviteCompleted(string response)
        {
            Debug.Log("On invite completed, response = " + response);
            FacebookManager.dialogCompletedWithUrlEvent -= OnInviteCompleted;
        }
	}
}
