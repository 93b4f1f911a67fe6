using System;

namespace VELTAVIK
{
	/// <summary>
	/// VELTAVIK Data attribute.
	/// This class is used to designate which fields or methods should be included in event reports. Events are identified by their name.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Field )]
	public class VELTAVIKDataAttribute : Attribute {
		/// <summary>
		/// The events this field applies to.
		/// </summary>
		public string[] events;

		/// <summary>
		/// The override name for the field if any exists. Specifying null for this prevents any overriden name from being used.
		/// </summary>
		public string nameOverride;

		/// <summary>
		/// Whether or not the override name is full : 
		/// false -> field names are .NameOverride
		/// true  -> field names are NameOverride
		/// </summary>
		public bool fullOverride;

		/// <summary>
		/// Initializes a new instance of the <see cref="VELTAVIK.VELTAVIKDataAttribute"/> class.
		/// </summary>
		/// <param name="defaultEvents">Default events. Default events are used during initialization and the static event when specifying the class type</param>
		/// <param name="nameOverride">Name override. When a value other than null is provided, this value will be used to specify the data name for this field instead of class.fieldname</param>
		/// <param name="fullOverride">If set to <c>true</c> full override. specifies whether the nameOverride is full or partial. If true, the field name becomes nameOverride with no namespacing. </param>
		public VELTAVIKDataAttribute (string[] defaultEvents, string nameOverride, bool fullOverride) {
			// The array is stored as given. Each name is matched exactly against the event name,
			// and "*" collects for every event. A null array makes registration throw
			// NullReferenceException when the attribute is processed.
			this.events = defaultEvents;
			this.nameOverride = nameOverride;
			this.fullOverride = fullOverride;
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="VELTAVIK.VELTAVIKDataAttribute"/> class.
		/// </summary>
		/// <param name="nameOverride">Name override.</param>
		/// <param name="fullOverride">If set to <c>true</c> full override.</param>
		/// <param name="evt">Evt. This string becomes the only event name in the self-assigned events array used for reporting to VELTAVIK. This is the same as specifying a string[] { "MyEventName" }. "*" captures all events, and is used by default.</param>
		public VELTAVIKDataAttribute (string nameOverride, bool fullOverride = false, string evt = "*")
			:this(new string[] { evt }, nameOverride, fullOverride) {

		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="VELTAVIK.VELTAVIKDataAttribute"/> class.
		/// </summary>
		public VELTAVIKDataAttribute ()
			: this ( new string[] { "*" }, null, false ) {
		}



	}
}
