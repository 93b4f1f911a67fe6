using System;
using System.Collections.Generic;
using LitJson;

namespace VELTAVIK
{
	/// <summary>
	/// Session.
	/// Responsible for tracking and encoding data associated with VELTAVIK API Session.
	/// </summary>
	class Session
	{
		/// <summary>
		/// Gets or sets the platform stats.
		/// </summary>
		/// <value>The platform stats.</value>
		public static Dictionary<string, string> PlatformStats { get; private set; }

		/// <summary>
		/// The game version.
		/// </summary>
		private string GAME_VER;

		/// <summary>
		/// The API_ key.
		/// </summary>
		private string API_Key;

		/// <summary>
		/// The start time of the session.
		/// </summary>
		public static DateTime sessionStart;

		/// <summary>
		/// Tells whether the session is authenticated with VELTAVIK.
		/// </summary>
		bool isAuthenticated = false;

		/// <summary>
		/// The configuration manager of this session.
		/// </summary>
		private ConfigurationManager configMan;

		/// <summary>
		/// Gets the device ID registered on the current PlatformStats collection
		/// </summary>
		/// <value>The device I.</value>
		public string deviceID { 
			get {
				string result = null;
				// Null when the key is absent. After construction this holds the salted hash, not
				// the raw platform identifier.
				PlatformStats.TryGetValue("deviceUID", out result);
				return result;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance is authenticated.
		/// </summary>
		/// <value><c>true</c> if this instance is authenticated; otherwise, <c>false</c>.</value>
		public bool Authenticated {
			get { 
				return isAuthenticated;
			}

			private set {
				isAuthenticated = value;
			}
		}

		/// <summary>
		/// Gets the configuration manager.
		/// Returns the underlying configuration manager for this session
		/// </summary>
		/// <value>The config manager.</value>
		public ConfigurationManager ConfigManager {
			get {
				return configMan;
			}
			private set {
				configMan = value;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="VELTAVIK.Session"/> class.
		/// </summary>
		/// <param name="API_Key">API K ey.</param>
		/// <param name="version">Version.</param>
		/// <param name="platform">Platform.</param>
		/// <param name="handler">Handler.</param>
		public Session (string API_Key, string version, Dictionary<string, string> platform, WifiDelegate handler)
		{
			this.API_Key = API_Key;
			GAME_VER = version;
			// PlatformStats is static, so every Session shares the dictionary from the most recent
			// constructor. CreateSaltedID then writes into the caller's dictionary, which must be
			// non-null and writable.
			PlatformStats = platform;
			ConfigManager = new ConfigurationManager( handler);
			CreateSaltedID();
		}

		static Session()
		{
			sessionStart = DateTime.MinValue;
			// The exporter is registered globally in LitJson, so every float written by any
			// JsonMapper call is emitted as a double.
			JsonMapper.RegisterExporter<float>(FloatExporter);
			new VELTAVIK.Events.General();
			new ErrorResponse();
		}

		/// <summary>
		/// Gets the session length.
		/// </summary>
		/// <returns>Session end time - Session start time.</returns>
		public int sessionLength()
		{
			// DateTime.MinValue marks that no session has started; the length is then 0.
			if (sessionStart == DateTime.MinValue)
			{
				return 0;
			}
			// Rounded to whole seconds, e.g. 89.6 s gives 90.
			return (int)(Math.Round((DateTime.UtcNow - sessionStart).TotalSeconds));
		}

		/// <summary>
		/// Gets the timestamp. Current event time.
		/// </summary>
		/// <returns>The timestamp.</returns>
		private string timestamp() {
			// The "u" format does not convert time zones, so the value must already be UTC to
			// carry its trailing Z correctly.
			string t = DateTime.UtcNow.ToString("u");
			API.Log("Timestamp is " + t);
			return t;
		}

		/// <summary>
		/// Gets the session start.
		/// </summary>
		/// <returns>The session start.</returns>
		public string session_start() {
			// Before Start_Session runs, this formats DateTime.MinValue.
			string t = sessionStart.ToString("u");
			API.Log("session start is " + t);
			return sessionStart.ToString("u");
		}

		/// <summary>
		/// Gets the name of the platform.
		/// </summary>
		/// <value>The platform.</value>
		private string platform() {
			string p = "unknown";
			PlatformStats.TryGetValue("platform", out p);
			return p;
		}

		/// <summary>
		/// Adds the standard VELTAVIK data.
		/// Every event should have this data
		/// </summary>
		/// <param name="data">Data.</param>
		public void AddVELTAVIKStandardData(ref Dictionary<string,object> data)
		{
			if(data == null)
				data = new Dictionary<string, object>();
			// Add throws ArgumentException if data already holds any of these four keys. Passing
			// by ref lets a null argument be replaced with a new dictionary.
			data.Add("timestamp", timestamp());
			data.Add("session_start", session_start());
			data.Add("platform", platform());
			data.Add("session_length", sessionLength());
		}
		
		/// <summary>
		/// Creates the salted ID.
		/// This uses the API Key and Device UID (based on platform specific identifiers) to generate
		/// a device id that can identify and track usage without sacrificing privacy. Could have unknown results due to subtle device characteristics
		/// </summary>
		private void CreateSaltedID () {
			string uid = string.Empty;
			PlatformStats.TryGetValue("deviceUID", out uid);
			// A missing deviceUID leaves uid null, and concatenation treats null as empty, so
			// plain becomes ":" plus the key.
			string plain = uid + ":" + API_Key;
			System.Security.Cryptography.SHA256 sha = new System.Security.Cryptography.SHA256Managed();
			byte[] bytes = System.Text.Encoding.UTF8.GetBytes(plain);
			byte[] hash = sha.ComputeHash(bytes);
			// Convert.ToHexString yields 64 uppercase hex characters for a SHA-256 hash.
			string hexStr = Convert.ToHexString(hash);
			API.Log("Salted ID is " + hexStr);
			// The raw identifier is overwritten, so running this again would hash the hash. Only
			// the constructor calls it.
			PlatformStats["deviceUID"] = hexStr;
		}

		/// <summary>
		/// Exports floats as doubles.
		/// </summary>
		/// <param name="f">The float</param>
		/// <param name="w">The json writer.</param>
		private static void FloatExporter(float f, JsonWriter w) {
			w.Write((double)f);
		}

		/// <summary>
		/// Initialize.
		/// Entry point to establish a connection with VELTAVIK.
		/// </summary>
		public bool Initialize() {
			return Authenticate ();
		}

		/// <summary>
		/// Authenticate.
		/// Authenticates with the server and synchronously receives any session config data
		/// </summary>
		public bool Authenticate()
		{
			Dictionary<string,object> d = new Dictionary<string, object>();
			d.Add("api_key",API_Key);
			d.Add("game_ver",GAME_VER);
			d.Add("device_ID", deviceID);
			// The nested dictionary is serialized as a JSON object inside the request.
			d.Add("platform", PlatformStats);

			string resp = Server.PostEvent("/api_sessions", d);
			HandleAuthenticationResponse(resp);
			return Authenticated;
		}

		void HandleAuthenticationResponse(string response) {
			API.Log ("Auth response :" + response);
			ErrorResponse err = new ErrorResponse();
			try {
				if(response != null) {
					// A success body without an "error" member still maps, leaving err.error null.
					// A JSON literal null maps to null, which the finally block replaces.
					err = LitJson.JsonMapper.ToObject<ErrorResponse>(response);
				}
			}
			catch ( JsonException) {
				API.Log("reponse wasn't an error, we're good");
			} finally {
				if(err == null) {
					err = new ErrorResponse();
				}
			}
			// A null response means transport failure, and a non-empty error field means the
			// server rejected the request. Anything else counts as success.
			if (response == null || !string.IsNullOrEmpty (err.error)) {
				// Handle Authentication Error
				Authenticated = false;
				API.LogError ("Authenticate failed : " + err.error);
			} else {
				// we're good to go - update session params
				Authenticated = true;
				// The same response body is also read as configuration, so config fields travel in
				// the authentication reply.
				ConfigManager.UpdateConfiguration(response);
			}
		}

		/// <summary>
		/// Starts a session tracking period from the current time.
		/// </summary>
		public void Start_Session() {
			// A new start is taken only when none exists yet, or when the gap since End_Session
			// exceeds session_window_s. With the default 300 s, stopping and restarting within
			// five minutes continues the old session. Both times are static and shared across
			// Session instances.
			if (sessionStart == DateTime.MinValue || (DateTime.UtcNow - lastStopTime).TotalSeconds > ConfigManager.ActiveConfig.session_window_s) {
				sessionStart = DateTime.UtcNow;
				API.Log ("Updating session time to " + sessionStart);
			}
		}

		/// <summary>
		/// The previous session end time.
		/// </summary>
		static DateTime lastStopTime = DateTime.MinValue;

		/// <summary>
		/// Ends a session tracking period
		/// </summary>
		public int End_Session() {
			// sessionStart is not cleared, so the reported length keeps counting from the same
			// start until a new session begins.
			lastStopTime = DateTime.UtcNow;
			return sessionLength();
		}

		/// <summary>
		/// Error response.
		/// Class type that can be represented as error JSON responses from a server
		/// </summary>
		private class ErrorResponse
		{
			/// <summary>
			/// The error string.
			/// </summary>
			public string error;

			/// <summary>
			/// Initializes a new instance of the <see cref="VELTAVIK.Session+ErrorResponse"/> class.
			/// </summary>
			public ErrorResponse()
			{

			}

		}



	}
}
