namespace VELTAVIK
{
	/// <summary>
	/// Configuration manager.
	/// Manages Wifi and Cell based configuration settings
	/// </summary>
	class ConfigurationManager
	{
		/// <summary>
		/// While null, UseWifi is false and ActiveConfig always returns cell_config.
		/// </summary>
		WifiDelegate m_IsWifiAvailable = null;

		/// <summary>
		/// Wifi configuration.
		/// </summary>
		public Configuration wifi_config = new Configuration();

		/// <summary>
		/// Cell configuration.
		/// </summary>
		public Configuration cell_config = new Configuration();

		/// <summary>
		/// List of event names that will not be sent.
		/// </summary>
		public string[] blacklist;

		/// <summary>
		/// The current session id.
		/// </summary>
		public string session_id;

		/// <summary>
		/// The session count.
		/// </summary>
		public int session_count;

		/// <summary>
		/// Initializes a new instance of the <see cref="VELTAVIK.ConfigurationManager"/> class.
		/// </summary>
		public ConfigurationManager()
		{
			m_IsWifiAvailable = null;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="VELTAVIK.ConfigurationManager"/> class.
		/// Specifies a function to call to determine the behavior of the Active Manager
		/// </summary>
		/// <param name="wifiHandler">Wifi handler.</param>
		public ConfigurationManager(WifiDelegate wifiHandler) : this()
		{

			m_IsWifiAvailable = wifiHandler;
		}

		/// <summary>
		/// Gets the active config based on the success of m_IsWifiAvailable
		/// </summary>
		/// <value>The active config.</value>
		public Configuration ActiveConfig {
			get {
				if (UseWifi) {
					return wifi_config;
				} else {
					return cell_config;
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether we are using wifi. 
		/// </summary>
		/// <value><c>true</c> if use wifi; otherwise, <c>false</c>.</value>
		bool UseWifi {
			get {
				// The delegate is called on every ActiveConfig read, so consecutive reads can
				// return different configurations.
				return m_IsWifiAvailable != null && m_IsWifiAvailable();
			}
		}

		/// <summary>
		/// Gets or sets the active is wifi availability function.
		/// </summary>
		/// <value>The is wifi available.</value>
		WifiDelegate IsWifiAvailable {
			get {
				return m_IsWifiAvailable;
			}
			set {
				 m_IsWifiAvailable = value;
			}
		}

		/// <summary>
		/// Updates the configuration parameters with an incoming JSON object.
		/// </summary>
		/// <param name="json">Json.</param>
		public void UpdateConfiguration(string json) {
			if (string.IsNullOrEmpty(json)) {
				return;
			}
			try {
				// LitJson builds a fresh instance and sets only the members present in the JSON.
				// Omitted members keep that instance's defaults and then replace the current
				// values, so a partial document resets the settings it leaves out.
				ConfigurationManager parsed = LitJson.JsonMapper.ToObject<ConfigurationManager>(json);
				
				wifi_config = parsed.wifi_config;
				cell_config = parsed.cell_config;
				blacklist = parsed.blacklist;
				session_id = parsed.session_id;
				session_count = parsed.session_count;
			}
			catch(LitJson.JsonException e) {
				// The assignments above happen only after a successful parse, so a parse failure
				// leaves every current setting unchanged.
				API.LogError("Couldn't parse configuration string " + json + " default manager returned : " + e.Message);
			}

		}

	}
}
