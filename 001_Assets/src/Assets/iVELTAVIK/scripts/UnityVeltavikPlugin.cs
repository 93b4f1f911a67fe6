// Written for the missing VELTAVIK.UnityVeltavikPlugin from its callers: the Unity wrapper that drives VELTAVIK.API.
using System.Collections.Generic;
using UnityEngine;

namespace VELTAVIK
{
	/// <summary>
	/// Holds the one API object for the scene. Its static methods quietly do nothing until Awake
	/// has built that object without error.
	/// </summary>
	public class UnityVeltavikPlugin : MonoBehaviour
	{
		public string host;
		public string apiKey = "lostgirl";

		/// <summary>
		/// Set in Awake to the last plugin that woke. The static senders reach the api only through
		/// it.
		/// </summary>
		private static UnityVeltavikPlugin instance;
		private API api;

		public static UnityVeltavikPlugin Instance
		{
			get { return instance; }
		}

		void Awake()
		{
			instance = this;
			// With no host, api stays null, so the session, queue, pause and quit handlers all
			// skip their work.
			if (string.IsNullOrEmpty(host))
			{
				Debug.LogWarning("VELTAVIK: no host set, analytics off");
				return;
			}
			API.errLogger = delegate(string s) { Debug.LogWarning(s); };
			Dictionary<string, string> info = new Dictionary<string, string>();
			info.Add("applicationDataRoot", Application.persistentDataPath);
			info.Add("deviceUID", SecureUDIDInterface.getSecureUDID());
			string version = Bootloader.Instance != null ? Bootloader.Instance.versionString : "unknown";
			api = new API(host.TrimEnd('/'), apiKey, version, info);
			// A construction error discards the api, so everything after behaves as if no host
			// were set.
			if (api.LastError != Error.OK)
			{
				Debug.LogWarning("VELTAVIK: " + api.LastError);
				api = null;
			}
		}

		void Start()
		{
			BeginSession();
		}

		void BeginSession()
		{
			// OnVeltavikInit goes to this object and its children only when the session really
			// starts. DontRequireReceiver keeps it quiet when nobody listens.
			if (api != null && api.StartSession() == Error.OK)
				BroadcastMessage("OnVeltavikInit", SendMessageOptions.DontRequireReceiver);
		}

		void Update()
		{
			// Retries queued events (EventManager backs off) and sends batches as they fill.
			if (api != null && api.EventsInQueue > 0)
				api.ProcessEvents();
		}

		void OnApplicationPause(bool paused)
		{
			if (api == null)
				return;
			// Pausing ends the session and resuming starts a new one, so each stretch in the
			// foreground is its own session.
			if (paused)
				StopSession();
			else
				BeginSession();
		}

		void OnApplicationQuit()
		{
			if (api != null)
				StopSession();
		}

		void StopSession()
		{
			// A batch already on its way would make StopSession skip its final flush.
			api.WaitForCompletion();
			api.StopSession();
		}

		void facebook_post()
		{
			SendGeneralEvent("facebook_post");
		}

		/// <summary>
		/// Static, so callers need no reference. The event is dropped when there is no plugin or no
		/// working api.
		/// </summary>
		public static void SendGeneralEvent(string name, object[] itemsToInclude = null, Dictionary<string, object> extras = null)
		{
			if (instance != null && instance.api != null)
				instance.api.SendGeneralEvent(name, itemsToInclude, extras);
		}

		/// <summary>
		/// Overload for events that carry extras but no items.
		/// </summary>
		public static void SendGeneralEvent(string name, Dictionary<string, object> extras)
		{
			SendGeneralEvent(name, null, extras);
		}

		public static void TrackObject(object o)
		{
			if (instance != null && instance.api != null)
				instance.api.TrackObject(o);
		}

		public static void UntrackObject(object o)
		{
			if (instance != null && instance.api != null)
				instance.api.UntrackObject(o);
		}
	}
}
