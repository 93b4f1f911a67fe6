using System;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Collections.Generic;
using LitJson;

namespace VELTAVIK
{
	public enum Error
	{
		OK,
		MISSING_KEY,
		MISSING_VERSION,
		MISSING_DATA_ROOT,
		MISSING_UID,
		AUTHENTICATION_FAILED,
		BAD_DATA_ROOT,
		BAD_UID,
		SESSION_ALREADY_STARTED,
		UNREACHABLE
	}

	public enum MetricType
	{
		Gauge,
		Counter,
		Timer
	}

	public enum SendResult
	{
		STORED,
		TRANSMITTED,
		FAILED
	}

	public delegate void NewSessionEvent ();

	public delegate bool WifiDelegate();

	/// <summary>
	/// Wrapper logging event.
	/// </summary>
	public delegate void LogGeneralEventHandler(String name, Dictionary<String, Object> data);

	/// <summary>
	/// Main interface for using this API. Should be created once when you first load the application.
	/// </summary>
	public class API
	{
		private static string _debug_last_string_sent;
		public static string DEBUG_LAST_STRING_SENT { get{ return _debug_last_string_sent; } set { _debug_last_string_sent = value; } }

		private static Action<string> _logger;
		public static Action<string> logger {
			get {
				return _logger;
			}
			set {
				// Log and LogError forward to these delegates, so assigning either of them would
				// recurse without end. Such values are ignored.
				if (value == Log || value == LogError)
					return;
				_logger = value;
			}
		}
		private static Action<string> _errLogger;
		public static Action<string> errLogger {
			get {
				return _errLogger;
			}
			set {
				if (value == Log || value == LogError)
					return;
				_errLogger = value;
			}
		}

		private Session session;
		private EventManager eventManager;

		// Transmission support
		private Thread transmissionThread;
		private volatile bool stopSending;

		// Cache of data from the initial request

		private string key;
		private string version;

		private Dictionary<string, string> info;

		private Error _lastError;
		public Error LastError {
			get { return _lastError; }
			private set { _lastError = value; }
		}

		public int EventsInQueue {
			get {
				return eventManager.NumOfflineEvents;
			}
		}

		/// <summary>
		/// Gets the unique session identifier.
		/// Should only be read once a session has started (after a call to StartSession)
		/// </summary>
		/// <value>The session id.</value>
		public string SessionID {
			get { return session.ConfigManager.session_id; }
		}
		private bool _serverReachable = false;

		public bool ServerReachable {
			get { return _serverReachable; }
			private set { _serverReachable = value; }
		}

		static API ()
		{
			// Makes JsonMapper write Dictionary<string, object> as a JSON object, with each value
			// serialized by its own type. Event data and the upload payload rely on this.
			JsonMapper.RegisterExporter<Dictionary<string, object>> (ExportDictionary);
		}

		/// <summary>
		/// Constructor for a testing server
		/// </summary>
		/// <param name="host">Server to connect to, can be local if you want</param>
		/// <param name="key">API key for this service</param>
		/// <param name="version">Version of the application</param>
		/// <param name="info">Application info, requires an 'applicationDataRoot' key to specify the data root, as well as a 'deviceUID'</param>
		/// <param name="handler">The device's WiFi handler</param>
		public API (string host, string key, string version, Dictionary<string, string> info, WifiDelegate handler = null)
		{ // testing server
			ServerReachable = false;
			SetHostURL (host);

			// Setup API
			this.key = key;
			this.version = version;
			this.info = info;
			LastError = InitSession (handler);
		}

		/// <summary>
		/// Constructor for live and testing servers
		/// </summary>
		/// <param name="key">API key for this service</param>
		/// <param name="version">Version of the application</param>
		/// <param name="info">Application info, requires an 'applicationDataRoot' key to specify the data root, as well as a 'deviceUID'</param>
		/// <param name="wifiFcn">The device's WiFi handler</param>
		public API (string key, string version, Dictionary<string, string> info, WifiDelegate wifiFcn) : this("http://analytics.example", key, version, info, wifiFcn)
		{
		}

		System.Diagnostics.Stopwatch eventStopwatch = new System.Diagnostics.Stopwatch ();

        public string DeviceID
        {
            get {
                return session.deviceID;
            }
        }

		public bool IsInitialized {
			get {
				return session.Authenticated;
			}
		}

		static void ExportDictionary (Dictionary<string, object> d, JsonWriter w)
		{
			w.WriteObjectStart ();
			foreach (var pair in d) {
				w.WritePropertyName (pair.Key);
				w.WritePropertyValue (pair.Value);
			}
			w.WriteObjectEnd ();
		}

		private Error ValidateInfo (Dictionary<string, string> info)
		{
			if (!info.ContainsKey ("applicationDataRoot"))
				return Error.MISSING_DATA_ROOT;
			if (!info.ContainsKey ("deviceUID"))
				return Error.MISSING_UID;
			// The pattern is not anchored, so it only requires a run of 32 or more hex digits or
			// hyphens somewhere in the UID. A 36-character hyphenated GUID passes, and so does one
			// with extra characters around it.
			if (!System.Text.RegularExpressions.Regex.IsMatch (info ["deviceUID"], "[a-fA-F0-9-]{32,}"))
				return Error.BAD_UID;
			return Error.OK;
		}

		private Error InitSession (WifiDelegate handler)
		{
			if (session != null)
				return Error.SESSION_ALREADY_STARTED;
			if (key == null)
				return Error.MISSING_KEY;
			if (version == null)
				return Error.MISSING_VERSION;
			Error error = ValidateInfo (info);
			if (error != Error.OK)
				return error;
			// session must exist before EventManager, because its caching reads
			// session.ConfigManager and DeviceID reads session. On any earlier failure session
			// stays null and LastError keeps the reason, which StartSession returns.
			session = new Session (key, version, info, handler);

			// Initialize subsystems
			Log ("Data Root: " + info ["applicationDataRoot"]);
			eventManager = new EventManager (info ["applicationDataRoot"], DeviceID, session);
			return Error.OK;
		}

		/// <summary>
		/// Only these three exceptions are mapped to error codes; others propagate to the caller.
		/// Success resets the backoff, and failure schedules the next retry.
		/// </summary>
		private Error AttemptConnection ()
		{
			Error error;
			try {
				session.Initialize ();
				if (session.Authenticated)
					error = Error.OK;
				else
					error = Error.AUTHENTICATION_FAILED;
			} catch (UnauthorizedAccessException) {
				error = Error.BAD_DATA_ROOT;
			} catch (DirectoryNotFoundException) {
				error = Error.BAD_DATA_ROOT;
			} catch (System.Net.WebException) {
				error = Error.UNREACHABLE;
			}
			Log ("Attempt connection returned = " + error);
			if (error == Error.OK) {
				ServerReachable = true;
				eventManager.ClearRetryDelay ();
			} else {
				ServerReachable = false;
				eventManager.SetRetryDelay ();
			}
			return error;
		}

		public Error StartSession ()
		{
			Log ("Starting session");
			if (session == null)
				return LastError;
			if (sessionActive)
				return Error.SESSION_ALREADY_STARTED;

			// Set before app_start is sent. Further calls return SESSION_ALREADY_STARTED until
			// StopSession clears it.
			sessionActive = true;
			session.Start_Session ();

			Log ("Sending Send General event");

			SendGeneralEvent ("app_start");

			// Forced so that app_start goes out even though the queue is below the batch size.
			ProcessEvents (true);

			Log ("StartSession complete!");
			return Error.OK;
		}

		private bool sessionActive = false;

		public void StopSession ()
		{
			Log ("Stopping session");
			if (!sessionActive) {
				Log ("Session already stopped");
				return;
			}
			sessionActive = false;
			Log ("Sending app_stop event");

			SendGeneralEvent ("app_stop");

			Log ("Forcing transmission");
			// Forces out app_stop and the rest of the queue, then waits at most
			// wait_for_completion_timeout_ms before the session ends. Events not sent by then stay
			// in the queue and its file.
			ProcessEvents (true);
			Log ("Waiting for completion");
			WaitForCompletion ();
			Log ("Dumping events summary log");
			eventManager.DumpEvents ();
			Log ("Ending session");
			session.End_Session ();
			Log ("Marking ServerReachable = false");
			ServerReachable = false;
			Log (string.Format("Session playtime: {0}", session.sessionLength()));
			Log ("Resetting attribute manager");
			AttributeManager.Reset ();
		}

		public void ProcessEvents (bool force = false)
		{
			Log ("Process Events() force = " + force);
			if (session == null) {
				Log ("Quit because API is null");
				return;
			}

			// Can't do two at once.
			if ((transmissionThread != null) && transmissionThread.IsAlive) {
				Log ("Quit because we're already transmitting");
				return;
			}

			ConfigurationManager _SessionConfiguraton = session.ConfigManager;

			if (!_SessionConfiguraton.ActiveConfig.send_events) {
				Log ("Quit because active config says don't send events");
				return;
			}

			// The backoff applies to forced calls too, so nothing is sent during a retry wait.
			if (eventManager.Waiting) {
				Log ("Quit because metric.Waiting = true");
				return;
			}

			// Without force, a send starts only once a full batch is queued.
			if (EventsInQueue < _SessionConfiguraton.ActiveConfig.message_batch_size && !force) {
				Log ("Quit because not enough messages batched. Need " + _SessionConfiguraton.ActiveConfig.message_batch_size + ", have " + EventsInQueue);
				return;
			}

			Log ("All checks passed, starting process events thread");
			// Begin transmission
			transmissionThread = new Thread (new ParameterizedThreadStart (ProcessEventsThread));
			// Reset before Start so that an earlier stop request does not end the new thread at
			// once.
			stopSending = false;
			transmissionThread.Start (this);
		}

		public void StopProcessingEvents ()
		{
			stopSending = true;
			WaitForCompletion ();
		}


		/// <summary>
		/// Runs on the transmission thread, with the API passed as object as
		/// ParameterizedThreadStart requires. It connects if needed, then sends batches while full
		/// batches remain. For example, with batch size 10, a forced call with 25 queued sends 10
		/// (15 left), sends 10 (5 left), then stops. Those 5 wait for the next trigger.
		/// </summary>
		static void ProcessEventsThread (System.Object obj)
		{
             try {
                Log ("Starting transmission attempt");
                API helper = obj as API;
                if (helper == null) {
                    LogError ("No helper, bailing");
                    return;
                }
                while (!helper.stopSending) {
                    Log ("Attempting to send batch");
                    ConfigurationManager configManager = helper.session.ConfigManager;
                    if (!helper.ServerReachable) {
                        Log ("Attempting connection to server");
                        helper.LastError = helper.AttemptConnection ();
                        if (helper.LastError != Error.OK) {
                            LogError ("Unable to connect with server, bailing");
                            break;
                        }
                    } else {
                        Log ("Connection to server already established");
                    }
                    if (!configManager.ActiveConfig.send_events) {
                        Log ("Not configured to send events, stopping");
                        break;
                    }
                    Log ("Processing message batch");
                    helper.LastError = helper.eventManager.ProcessEventBatch (configManager.ActiveConfig.message_batch_size, helper.SessionID);
                    if (helper.LastError == Error.UNREACHABLE) {
                        LogError ("Unable to reach server");
                        helper.ServerReachable = false;
                    }
                    // Stops after any error, or once less than a full batch remains.
                    helper.stopSending = helper.LastError != Error.OK || !helper.eventManager.HasBatch (configManager.ActiveConfig.message_batch_size);
                }
                Log ("Done transmission attempt");
            } catch (Exception e) {
                LogError ("Caught exception while transmitting! " + e.ToString ());
            }
		}

        /// <summary>
        /// Serializes data directly with JsonMapper, instead of gathering tracked attributes
        /// through AttributeManager.
        /// </summary>
        public void SendGeneralEventWithoutReflection (string evtName, Dictionary<string, object> data)
        {
            if (session == null) {
                LogError ("No API, won't collect events");
                return;
            }
			ConfigurationManager cfg = session.ConfigManager;
			if (cfg == null || !cfg.ActiveConfig.collect_events) {
                Log ("Skipping collection of event " + evtName + " because collect_events is false");
                return;
            }

            // Timing covers adding standard data and JSON encoding, not recording. It is stored
            // with the event as its encode time.
            eventStopwatch.Reset ();
            eventStopwatch.Start ();

            session.AddVELTAVIKStandardData(ref data);

            string dataJson = JsonMapper.ToJson (data);
            eventStopwatch.Stop ();
            try {
                eventManager.RecordGeneralEvent (evtName, dataJson, eventStopwatch.ElapsedMilliseconds);
            }
            catch (ObjectDisposedException e) {
                LogError  ("Caught disposed exception " + e.ToString ());
            }
            ProcessEvents ();
        }

        public void SendGeneralEvent (string evtName, object[] itemsToInclude = null, Dictionary<string,object> extras = null )
        {
            if(session == null) {
                LogError ("No API, won't collect events");
                return;
            }
			ConfigurationManager cfg = session.ConfigManager;
			if (cfg == null || !cfg.ActiveConfig.collect_events) {
                Log ("Skipping collection of event " + evtName + " because collect_events is false");
                return;
            }

            // Objects in itemsToInclude are tracked only for this event: they are added here and
            // removed again after recording.
            if (itemsToInclude != null)
            {
                foreach( object item in itemsToInclude)
                {
                    if (null != item)
                    {
                        AttributeManager.ManageObject(item);
                    }
                }
            }

            eventStopwatch.Reset ();
            eventStopwatch.Start ();

            session.AddVELTAVIKStandardData(ref extras);

            string attrJson = AttributeManager.GetEventData (evtName, extras);
            eventStopwatch.Stop ();
            try {
                eventManager.RecordGeneralEvent (evtName, attrJson, eventStopwatch.ElapsedMilliseconds);
            }
            catch (ObjectDisposedException e) {
                LogError  ("Caught disposed exception " + e.ToString ());
            }

            if (itemsToInclude != null)
            {
                foreach( object item in itemsToInclude)
                {
                    if (null != item)
                    {
                        AttributeManager.RemoveObject(item);
                    }
                }
            }
            // Not forced, so this sends only when a full batch is queued.
            ProcessEvents ();
        }



		private void SetHostURL (string url)
		{
			Server.BASE_URL = url;
		}

		public static void Log (string str)
		{
			if (null != logger)
			logger ("VELTAVIK: " + str);
		}

		public static void LogError (string str)
		{
			if (null != errLogger)
			errLogger ("VELTAVIK: " + str);
		}

		//  "Public" AttributeManager wrapper calls:
		/// <summary>
		/// Let the API discover and send properties from this object. Object must be visible otherwise.
		/// If currently watching a type of this object and IncludeInheritance is true, will require exact match.
		/// </summary>
		/// <param name="o">Object that needs to be tracked</param>
		public void TrackObject (object o)
		{
			AttributeManager.ManageObject (o);
		}

		public bool IsTracking (object o)
		{
			return AttributeManager.IsWatching (o);
		}

		/// <summary>
		/// Have the API stop tracking an object. Must be tracked or visible by class.
		/// </summary>
		/// <param name="o">Object to be untracked</param>
		public void UntrackObject (object o)
		{
			AttributeManager.RemoveObject (o);
		}
		/// <summary>
		/// Find all public variables and properties of an instance of this class and send them on subsequent events. Useful for data which does not occur on a many-per-frame basis. 
		/// </summary>
		/// <param name="t">Type of the class.</param>
		public void TrackType (Type t)
		{
			AttributeManager.ManageType (t);
		}

		/// <summary>
		/// Have the API stop tracking an object by it's type.
		/// </summary>
		/// <param name="t">The type</param>
		public void UntrackType (Type t)
		{
			AttributeManager.RemoveType (t);
		}

		/// <summary>
		/// Blocking call that waits, up to the configured timeout, for the completion of the current transmission.
		/// </summary>
		public void WaitForCompletion ()
		{

			if (transmissionThread == null)
				return;
			// Join waits at most the configured timeout. The reference is cleared only if the
			// thread finished, so an unfinished transmission still makes ProcessEvents return
			// early.
			if (transmissionThread.Join (session.ConfigManager.ActiveConfig.wait_for_completion_timeout_ms))
				transmissionThread = null;
		}

		/// <summary>
		/// Dumps the event summary log (prints events collected and transmitted)
		/// </summary>
		public void DumpEventLog ()
		{
			eventManager.DumpEvents ();
		}

		/// <summary>
		/// Register to recieve callback's each time an event is sent.
		/// </summary>
		/// <param name="callback">The callback function to register.</param>
		public void RegisterGeneralEventCallback (LogGeneralEventHandler callback)
		{
			AttributeManager.LogGeneralEvent += callback;
		}

		/// <summary>
		/// Unregister to recieve callback's for sent events.
		/// </summary>
		/// <param name="callback">The callback to unregister</param>
		public void UnregisterGeneralEventCallback (LogGeneralEventHandler callback)
		{
			AttributeManager.LogGeneralEvent -= callback;
		}

		/// <summary>
		/// Gets a dictionary that represents the given object based on attributes of it's fields/properties and the currently tracked states.
		/// Useful for logging data about this object to another thing that expects a Dictionary.
		/// </summary>
		/// <returns>The object dictionary.</returns>
		/// <param name="obj">An object.</param>
		public Dictionary<string, object> GetDictionary (object obj)
		{
			return AttributeManager.GetObjectDictionary (obj);
		}
	}
}
