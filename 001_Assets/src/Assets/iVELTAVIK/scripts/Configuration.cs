namespace VELTAVIK
{
	/// <summary>
	/// Configuration Base Class
	/// Manages an underlying configuration of parameters related to event batch processing and wait strategies
	/// </summary>
	class Configuration
	{
		/// <summary>
		/// The send_events toggle
		/// </summary>
		public bool send_events = true;

		/// <summary>
		/// The collect_events toggle
		/// </summary>
		public bool collect_events = true;

		/// <summary>
		/// The message_batch_size.
		/// </summary>
		public int message_batch_size = 1;

		/// <summary>
		/// The event_storage_limit.
		/// </summary>
		public int event_storage_limit = 100;

		/// <summary>
		/// The wait_for_completion_timeout_ms.
		/// </summary>
		public int wait_for_completion_timeout_ms = 2000;

		/// <summary>
		/// The min_retry_time_s.
		/// </summary>
		public float min_retry_time_s = 2;

		/// <summary>
		/// The max_retry_time_s.
		/// </summary>
		public float max_retry_time_s = 120;

		/// <summary>
		/// The session_window_s.
		/// </summary>
		public float session_window_s = 5 * 60;

		/// <summary>
		/// Initializes a new instance of the <see cref="VELTAVIK.Configuration"/> class.
		/// </summary>
		public Configuration ()
		{
		}
	}
}
