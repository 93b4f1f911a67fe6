namespace VELTAVIK.Events {
	
	/// <summary>
	/// General event.
	/// This is the "base" event for variable data
	/// </summary>
	class General
	{
		public string Value;
		public long EncodeTime;
		public string Name;
		

		/// <summary>
		/// Initializes a new instance of the <see cref="VELTAVIK.Events.General"/> class.
		/// </summary>
		public General ()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="VELTAVIK.Events.General"/> class.
		/// </summary>
		/// <param name="name">Name. Sets the <see cref="VELTAVIK.Events.General.Name"/> field</param>
		/// <param name="value">Value. Sets the <see cref="VELTAVIK.Events.General.Value"/> field</param>
		public General ( string name, string value, long time)
		{
			// The parameterless constructor leaves Name and Value null and EncodeTime 0. Session's
			// static constructor creates one instance through it.
			Name = name;
			Value = value;
			EncodeTime = time;
		}
		

	}

}
