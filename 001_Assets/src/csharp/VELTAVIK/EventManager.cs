/*
 * Queues general events in memory, keeps a JSON copy of them in eventlog.txt under the data root,
 * and uploads them to the server in batches. RecordGeneralEvent adds an event to eventList, then
 * CacheEventListData turns the newest events into eventListData, and SaveEvents writes that string
 * to the file. ProcessEventBatch sends the oldest events through _SendGeneralEvents; when the
 * reply is "{}" it removes them and clears the backoff, and on any other reply it lengthens the
 * backoff that Waiting reports. CacheEventListData reads the session's active config, so the
 * session must already have a ConfigManager.
 */
using System;
using LitJson;
using System.Collections.Generic;
using VELTAVIK.Events;
using System.IO;

namespace VELTAVIK
{
	internal class EventManager
	{
		private string log_filepath;
		/// <summary>
		/// Counts per event name, updated by AddLoggingMetric on every send attempt, including
		/// failed ones, and printed by DumpEvents.
		/// </summary>
		private Dictionary<string, MetricTracker> event_log = new Dictionary<string, MetricTracker> ();
		private List<General> eventList = new List<General> ();
		/// <summary>
		/// SaveEvents writes only this string, so a change to eventList reaches the file only after
		/// CacheEventListData has run.
		/// </summary>
		private string eventListData = string.Empty;
		private const float MIN_DELAY = 2f;
		private const float MAX_DELAY = 120f;

        //Ugly but we need a circular reference here so that we can use the latest session to build our message.
        private Session session;

		/// <summary>
		/// MinValue means no backoff is pending; ClearRetryDelay uses it to tell whether there is
		/// anything to reset.
		/// </summary>
		private DateTime nextRetry = DateTime.MinValue;
		/// <summary>
		/// Length in seconds of the next backoff, reset to MIN_DELAY after a successful send.
		/// </summary>
		private float delayCount = 2f;

		public bool Waiting {
			get {
                API.Log("now = " + DateTime.Now + " nextRetry = " + nextRetry);
                return DateTime.Now < nextRetry;
            }
		}

		public int NumOfflineEvents {
			get { return eventList.Count;}
		}

		/// <summary>
		/// Create an EventManager wih a backup in the given directory.
		/// </summary>
		/// <param name="dataRoot">Directory to save backup data</param>
		public EventManager (string dataRoot, string uid, Session api)
		{
			session = api;
			log_filepath = dataRoot + "/eventlog.txt";
			// Writes the cached JSON once more when the process exits.
			AppDomain.CurrentDomain.ProcessExit += new EventHandler (EnsureWriteCompleted);
			LoadEvents ();
		}

		/// <summary>
		///  Sets the retry delay for trying to connect to the server
		/// </summary>
		public void SetRetryDelay ()
		{
			API.Log ("Next retry in " + delayCount + " seconds");
			nextRetry = DateTime.Now.AddSeconds (delayCount);
			// The delay doubles and is capped: 2, 4, 8, 16, 32, 64, then 128 is cut to 120, and it
			// stays at 120 until cleared.
			delayCount *= 2f;
			if (delayCount > MAX_DELAY)
				delayCount = MAX_DELAY;
		}

		public void ClearRetryDelay ()
		{
			// Returns early when no backoff is pending, so repeated successes neither reset nor
			// log anything.
			if (nextRetry == DateTime.MinValue)
				return;
			nextRetry = DateTime.MinValue;
			delayCount = MIN_DELAY;
			API.Log ("Clearing retry delay");
		}

		private void EnsureWriteCompleted (object sender, EventArgs e)
		{
			SaveEvents ();
		}

		public void PurgeOfflineEvents ()
		{
			eventList = new List<General> ();
			CacheEventListData ();
			SaveEvents ();
		}

		public bool HasBatch (int batchSize)
		{
			return eventList.Count >= batchSize;
		}

		public Error ProcessEventBatch (int batchSize, string sessionKey)
		{
			List<General> batch = null;
			int end = 0;
			end = Math.Min (batchSize, eventList.Count);
			// An empty queue counts as success and sends nothing.
			if (end == 0)
				return Error.OK;
			batch = eventList.GetRange (0, end);
			if (batch == null)
				return Error.OK;
			// The request runs outside the lock. Events added meanwhile go to the end of the list,
			// so removing the first end items drops only the batch that was sent.
			string resultFromSend = _SendGeneralEvents (batch, sessionKey);
			switch (resultFromSend) {
			// Only an exact "{}" reply counts as success. Any other reply starts a backoff and
			// returns UNREACHABLE, which makes the caller mark the server unreachable.
			case "{}":
				lock (eventList) {
					try {
						// Guards against the list having shrunk while the request was out.
						if (end > eventList.Count) {
							API.LogError ("Warning: " + end + " events was greater than list length of " + eventList.Count);
							end = eventList.Count;
						}
						eventList.RemoveRange (0, end);
					} catch (ArgumentException e) {
						API.LogError ("Exception while removing events: " + e);
						eventList.Clear ();
					}
				}
				CacheEventListData ();
				ClearRetryDelay ();
				SaveEvents ();
				return Error.OK;
			default:
				SetRetryDelay ();
				break;
			}
			return Error.UNREACHABLE;
		}

		public void DumpEvents ()
		{
			foreach (KeyValuePair<string, MetricTracker> evt in event_log) {
				API.Log ("Event " + evt.Key + " " + evt.Value);
			}
		}

		private void LoadEvents ()
		{
			lock (eventList) {
				try {
					API.Log ("Loading events from " + log_filepath);
					using (StreamReader stream = new StreamReader (log_filepath)) {
						string json = stream.ReadToEnd ();
						stream.Close ();
						try {
							eventList = JsonMapper.ToObject<List<General>> (json);
							eventListData = json;
						} catch (JsonException e) {
							API.LogError ("Exception " + e + " while loading events, purging event file");
							// Replaces the unreadable file with the JSON of an empty list.
							PurgeOfflineEvents ();
						}
						// Makes sure later Count and Add calls always find a list.
						if (eventList == null)
							eventList = new List<General> ();
						API.Log ("Loaded " + eventList.Count + " events from previous run");
					}

				} catch (DirectoryNotFoundException) {
					API.Log ("Event list file not found, skipping load");
				} catch (FileNotFoundException) {
					API.Log ("Event list file not found, skipping load");
				} catch (System.IO.IsolatedStorage.IsolatedStorageException) {
					API.Log ("Event list file not found, skipping load");
				}
			}
		}

		private void SaveEvents ()
		{
			try {
				// Passing false overwrites the file instead of appending to it.
				using (StreamWriter writer = new StreamWriter (log_filepath, false)) {
					writer.Write (eventListData);
					writer.Flush ();
					writer.Close ();
				}
			} catch (UnauthorizedAccessException e) {
				API.LogError ("UnauthorizedAccessException while saving events " + e.Message);
			} catch (ArgumentException e) {
				API.LogError ("ArgumentException while saving events " + e.Message);
			} catch (DirectoryNotFoundException e) {
				API.LogError ("DirectoryNotFoundException while saving events " + e.Message);
			} catch (IOException e) {
				API.LogError ("IOException while saving events " + e.Message);
			} catch (System.Security.SecurityException e) {
				API.LogError ("SecurityException while saving events " + e.Message);
			} catch (ObjectDisposedException e) {
				API.LogError ("ObjectDisposedException while saving events " + e.Message);
			} catch (System.NotSupportedException e) {
				API.LogError ("NotSupportedException while saving events " + e.Message);
			}
		}

		/// <summary>
		/// Records an event and adds it to the internal list for upload as part of a batch.
		/// </summary>
		/// <param name="name">Name of the event</param>
		/// <param name="jsonMetaData">Meta-data to send with this event.</param>
		/// <param name="encodeTime">MS taken to encode this event to JSON.</param>
		public General RecordGeneralEvent (string name, string jsonMetaData, long encodeTime)
		{
			API.DEBUG_LAST_STRING_SENT = jsonMetaData;
			General gevent = new General (name, jsonMetaData, encodeTime);
			lock (eventList) {
				eventList.Add (gevent);
			}
			CacheEventListData ();
			SaveEvents ();
			return gevent;
		}

		private void CacheEventListData ()
		{
			int maxEventsToCache = session.ConfigManager.ActiveConfig.event_storage_limit;
			lock (eventList) {
				if (maxEventsToCache > eventList.Count)
					maxEventsToCache = eventList.Count;
				// Keeps the newest maxEventsToCache events. With a limit of 100 and 250 queued
				// events this is GetRange(150, 100); with 30 queued events the limit drops to 30
				// and this is GetRange(0, 30). Only the file is capped; eventList still holds
				// every event.
				eventListData = JsonMapper.ToJson (eventList.GetRange (eventList.Count - maxEventsToCache, maxEventsToCache));
			}
		}

		private void AddLoggingMetric (General evt)
		{
			if (!event_log.ContainsKey (evt.Name))
				event_log.Add (evt.Name, new MetricTracker ());
			// Records the length of the event's value string and its encode time in milliseconds.
			event_log [evt.Name].Track (evt.Value.Length, evt.EncodeTime);
		}

		private string _SendGeneralEvents (List<General> events, string session)
		{
			List<Dictionary<string, object>> collatedEvents = new List<Dictionary<string, object>> ();

			foreach (General evt in events) {
				Dictionary<string, object> gEvt = new Dictionary<string, object> () {
					{ "event_name", evt.Name },
					{ "params", evt.Value }
				};
				AddLoggingMetric (evt);
				collatedEvents.Add (gEvt);
			}
			Dictionary<string, object> info = new Dictionary<string, object> () {
				{ "events", collatedEvents },
				{ "session_id", session }
			};
			// The raw reply goes back to ProcessEventBatch, which compares it with "{}".
			string responseFromServer = Server.PostEvent ("/general_metrics", info);

			return responseFromServer;
		}
	}
}
