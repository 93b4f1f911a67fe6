using System;
using System.Collections.Generic;
using System.Reflection;
using LitJson;

namespace VELTAVIK
{
	/// <summary>
	/// Attribute manager.
	/// This class is used to extract all marked fields into a dictionary based on their attribute metadata. (see VELTAVIKDataAttribute)
	/// </summary>
    class AttributeManager
    {
		#region fields

        /// <summary>
        /// The members.
        /// </summary>
        private static LinkedList<AttributeManager> activeHelpers = new LinkedList<AttributeManager>();

		/// <summary>
		/// The type watcher.
		/// </summary>
		private static Dictionary<Type, AttributeManager> typeWatcher = new Dictionary<Type, AttributeManager>();

		/// <summary>
		/// The instance watcher.
		/// </summary>
		private static Dictionary<WeakReference, AttributeManager> instanceWatcher = new Dictionary<WeakReference, AttributeManager>();

		/// <summary>
		/// The purge list.
		/// </summary>
		private static LinkedList<AttributeManager> purgeList = new LinkedList<AttributeManager>();

		/// <summary>
		/// The owner.
		/// </summary>
        private WeakReference owner;

		/// <summary>
		/// The type of the owner.
		/// </summary>
		private Type ownerType;
		
		/// <summary>
		/// The field map.
		/// </summary>
		private Dictionary<string, List<FieldInfo>> fieldMap = new Dictionary<string, List<FieldInfo>>();

		/// <summary>
		/// Occurs when log general event.
		/// </summary>
		public static event LogGeneralEventHandler LogGeneralEvent;
		
		#endregion fields

		#region properties
		/// <summary>
		/// Gets the number objects registered for tracking.
		/// </summary>
		/// <value>The number objects.</value>
        public static int NumObjects
        {
            // Counts only helpers whose owner is still alive. Static-type helpers have no owner,
            // so Object is null for them and they are never counted.
            get
            {
                int j = 0;
                foreach (AttributeManager ai in activeHelpers)
                {
                    if (ai.Object != null)
                    {
                        j++;
                    }
                }
                return j;
            }
        }
		
		/// <summary>
		/// Gets the object.
		/// </summary>
		/// <value>The object. Weak reference. Could be null</value>
		private object Object {
			get {
				if (owner == null)
					return null;

				// Null both for static-type helpers and for instances already collected.
				// Reflection reads static members with a null target, but instance members then
				// throw TargetException.
				return (owner.IsAlive ? owner.Target : null);
			}
		}
		#endregion properties

		#region methods
        /// <summary>
        /// Initializes a new instance of the <see cref="VELTAVIK.AttributeManager"/> class.
        /// Initialize for static types only - to track singletons etc.
        /// </summary>
        /// <param name="staticType">Static type.</param>
        private AttributeManager(Type staticType)
        {
            this.owner = null;
            this.ownerType = staticType;
            // Only static members are registered here, because there is no instance to read
            // instance members from.
            RegisterStaticVELTAVIKDataAttributes();
            activeHelpers.AddLast(this);
        }
		
		/// <summary>
		/// Initializes a new instance of the <see cref="VELTAVIK.AttributeManager"/> class.
		/// Initialize with instance. 
		/// </summary>
		/// <param name="owner">Owner.</param>
        private AttributeManager(object owner)
        {
            this.owner = new WeakReference(owner);
            this.ownerType = owner.GetType();
            // An instance helper registers both instance and static members. If the same type is
            // also passed to ManageType, both helpers produce the same keys, and the helper that
            // runs first wins.
            RegisterNonStaticVELTAVIKDataAttributes();
            RegisterStaticVELTAVIKDataAttributes();
            activeHelpers.AddLast(this);
        }

		/// <summary>
		/// Gets the object dictionary.
		/// </summary>
		/// <returns>The object dictionary.</returns>
		/// <param name="obj">Object.</param>
        public static Dictionary<string, object> GetObjectDictionary(object obj)
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            if (obj != null)
            {	 
                // The constructor adds this temporary helper to activeHelpers, so RemoveSelf must
                // follow. Otherwise it would feed every later GetEventData call. Only members
                // tagged "*" are read here.
                AttributeManager temp = new AttributeManager(obj);
                temp.ProcessEvent("*", ref data);
                temp.RemoveSelf();
            }
            return data;
        }

		/// <summary>
		/// Gets the registered fields.
		/// </summary>
		/// <returns>The registered fields. Should be a JSON string of an array of strings</returns>
        public static string GetRegisteredFields()
        {
            List<string> l = new List<string>();
            foreach (AttributeManager ai in activeHelpers)
            {
                // Only "*" members are listed, so members tagged for specific event names are left
                // out. Names can repeat across helpers.
                ai.GetRegisteredFields(ref l, "*");
            }

            return LitJson.JsonMapper.ToJson (l);
        }

		/// <summary>
		/// Gets the event data.
		/// </summary>
		/// <returns>A JSON object that represents the data payload from values contained in VELTAVIKDataAttribute tagged data fields</returns>
		/// <param name="evtName">Evt name.</param>
		/// <param name="data">Data. (optional) Existing entries are kept; tagged values are only added for keys not yet present.</param>
		public static string GetEventData(string evtName, Dictionary<string, object> data)
		{
			API.Log("Encoding data for " + evtName);
			if (data == null) {
				data = new Dictionary<string, object>();		
			}
			
			// build data off of events
			foreach (AttributeManager ai in activeHelpers)
			{
				// Keys already present are never replaced. Caller-supplied entries and helpers
				// earlier in activeHelpers therefore win on name collisions.
				ai.GetEventData(evtName, ref data);
			}
			// Purging waits until after the loop over activeHelpers. RemoveSelf removes from that
			// list, and changing it during enumeration would throw InvalidOperationException.
			foreach (AttributeManager ai in purgeList)
			{
				ai.RemoveSelf();
			}
			purgeList.Clear();

			try {
				// Serialization fails when a collected value cannot be exported by LitJson.
				// LogGeneralEvent fires only after serialization succeeds.
				string output = LitJson.JsonMapper.ToJson (data);
				if(LogGeneralEvent != null)
				{
					LogGeneralEvent(evtName, data);
				}
				return output;
			}
			catch(JsonException e) {
				API.LogError(e.ToString());
				// On failure, every entry is logged with its runtime type so the offending value
				// can be found, and "{}" is returned.
				string dataString = string.Empty;
				foreach(var x in data)
				{
					dataString += "  " + x.Key + " = " + x.Value + " type(" + (x.Value == null ? "null" : x.Value.GetType().ToString()) + ")\n";
				}
				API.LogError("Data object was " + dataString);
				return "{}";
			}
			catch(System.InvalidCastException e) {
				API.LogError(e.ToString());
				string dataString = string.Empty;
				foreach(var x in data)
				{
					dataString += "  " + x.Key + " = " + x.Value + " type(" + (x.Value == null ? "null" : x.Value.GetType().ToString()) + ")\n";
				}
				API.LogError("Data object was " + dataString);
				return "{}";
			}
		}

		/// <summary>
		/// Registers a type for auto-event added data 
		/// </summary>
		/// <param name="t">The type to manage.</param>
		public static void ManageType(Type t)
		{
			// Each Type gets at most one static helper, so repeat calls do nothing.
			if(!typeWatcher.ContainsKey(t))
			{
				typeWatcher.Add(t, new AttributeManager(t));
			}
		}
		
		/// <summary>
		/// Gets a value indicating whether the specified object is being watched/registered
		/// </summary>
		/// <value><c>true</c> if this instance is watching the specified o; otherwise, <c>false</c>.</value>
		/// <param name="o">The object to check.</param>
		public static bool IsWatching(object o)
		{
			foreach ( var x in instanceWatcher.Keys)
			{
				// Matching is by reference (object ==). Overridden Equals is not used, and
				// collected targets are skipped.
				if( x.IsAlive && x.Target == o )
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Registers a specific object for auto-event added data collection
		/// </summary>
		/// <param name="o">The object to manage.</param>
		public static void ManageObject(object o)
		{
			if(o == null)
			{
				API.LogError("Rejecting null object");
				return;
			}
			if( IsWatching(o) )
			{
				API.LogError("Object " + o.ToString() + " is already being watched");
				return;
			}
			// Duplicates are rejected by IsWatching above. WeakReference keys compare by
			// reference, so this key is always a new entry.
			WeakReference w = new WeakReference(o);
			if( !instanceWatcher.ContainsKey(w))
			{
				instanceWatcher.Add(w, new AttributeManager(o));
			}
		}

		/// <summary>
		/// Removes the object from auto-event added data collection
		/// </summary>
		/// <param name="o">The object to remove.</param>
		public static void RemoveObject(object o)
		{
			if(o == null)
				return;
			
			foreach ( var x in instanceWatcher.Keys)
			{
				if( x.IsAlive && x.Target == o )
				{
					// The return right after RemoveSelf leaves both enumerations before the next
					// MoveNext. RemoveSelf changes instanceWatcher and activeHelpers, which would
					// otherwise throw on the next step.
					foreach ( var a in activeHelpers )
					{
						if (a.Object == o)
						{
							a.RemoveSelf();
							return;
						}
					}
				}
			}
		}

		/// <summary>
		/// Removes a type from auto-event added data collection
		/// </summary>
		/// <param name="t">The type to remove.</param>
		public static void RemoveType(Type t) {
			if(typeWatcher.ContainsKey(t)) {
				foreach ( var a in activeHelpers )
				{
					// A null owner marks a static-type helper. The break is needed because
					// RemoveSelf removes from activeHelpers during this enumeration.
					if (a.owner == null && a.ownerType == t)
					{
						a.RemoveSelf();
						break;
					}
				}
				// RemoveSelf has normally removed this entry already; Remove on a missing key just
				// returns false.
				typeWatcher.Remove(t);
			}
		}

		/// <summary>
		/// Reset this instance.
		/// </summary>
        public static void Reset()
        {
			// Helpers are dropped without unregistering their members, and all LogGeneralEvent
			// subscribers are cleared too.
			activeHelpers.Clear();
			typeWatcher.Clear();
			instanceWatcher.Clear();
			purgeList.Clear();
			LogGeneralEvent = null;
        }

		/// <summary>
		/// Removes this helper from operations.
		/// </summary>
		void RemoveSelf() {
			// Removal order: fieldMap entries first, then the watcher maps, then activeHelpers.
			// Each dictionary loop breaks after one Remove, because changing a dictionary during
			// foreach throws on the next step.
			RemoveNonStaticVELTAVIKDataAttributes();
			RemoveStaticVELTAVIKDataAttributes();
			foreach( var x in instanceWatcher) {
				if(x.Value == this) {
					instanceWatcher.Remove(x.Key);
					break;
				}
			}
			foreach( var x in typeWatcher) {
				if(x.Value == this) {
					typeWatcher.Remove(x.Key);
					break;
				}
			}
			activeHelpers.Remove(this);
		}

        /// <summary>
        /// Processes a single event.
        /// </summary>
        /// <param name="evtName">Evt name.</param>
        /// <param name="dataPairs">Data pairs. This dictionary will be appended to with the FieldInfo name,value combinations based on the evtName passed.</param>
        void ProcessEvent(string evtName, ref Dictionary<string, object> dataPairs) {
			// Event names that have no tagged members add nothing.
			if (fieldMap.ContainsKey(evtName))
			{
				List<FieldInfo> l = fieldMap[evtName];
				bool removeMe =false;
				foreach(var y in l)
				{
					try{
						MemberInfo info = y.info;
						if (info is System.Reflection.FieldInfo)
						{
							// Only TargetException is caught. Any other exception from a field
							// read or a tagged method propagates to the caller.
							object val = ((System.Reflection.FieldInfo)info).GetValue(this.Object);
							if(!dataPairs.ContainsKey(y.translatedName))
								dataPairs.Add(y.translatedName, val);
						}
						if (info is MethodInfo)
						{
							// Tagged methods are invoked with no arguments, and the return value
							// is stored as the data value.
							object val = ((MethodInfo)info).Invoke(this.Object, null);
							if(!dataPairs.ContainsKey(y.translatedName))
								dataPairs.Add(y.translatedName, val);
						}
					}
					catch(TargetException)
					{
						// Not enough to go on here — this is a reconstruction from the code only:
						// a TargetException here comes from reading an instance member whose
						// weakly held owner has been collected.
						removeMe = true;
						// object no longer exists in weak retain
					}
				}
				if(removeMe)
				{
					// A helper may be queued twice, because GetEventData runs ProcessEvent twice.
					// The second RemoveSelf finds nothing left to remove.
					purgeList.AddLast(this);
				}
			}
		}

        /// <summary>
        /// Gets the registered fields.
        /// </summary>
        /// <param name="l">List. This list will be appended to with the registered field names</param>
        /// <param name="evtName">Evt name. specify an event to filter the field list for that event, or "*" for full list.</param>
        public void GetRegisteredFields(ref List<string> l, string evtName = "*")
        {
            // An unknown event name leaves the list unchanged.
            if (!this.fieldMap.ContainsKey(evtName))
                return;
            List<FieldInfo> l2 = this.fieldMap[evtName];
            foreach (FieldInfo fi in l2)
            {
                l.Add(fi.translatedName);
            }
        }

		/// <summary>
		/// Gets the event data.
		/// </summary>
		/// <param name="evtName">Evt name.</param>
		/// <param name="dataPairs">Data pairs.  This dictionary will be appended to with the FieldInfo name,value combinations based on the evtName passed.</param>
		void GetEventData (string evtName, ref Dictionary<string, object> dataPairs)
		{
			// Event-specific members run before "*" members, so their names take precedence. When
			// evtName is "*", the second pass adds nothing new.
			ProcessEvent(evtName, ref dataPairs);
			ProcessEvent("*", ref dataPairs);
		}

		/// <summary>
		/// Registers the static data attributes.
		/// </summary>
		private void RegisterStaticVELTAVIKDataAttributes()
		{
			RegisterVELTAVIKDataAttributes(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
		}

		/// <summary>
		/// Registers the non static data attributes.
		/// </summary>
		private void RegisterNonStaticVELTAVIKDataAttributes()
		{
			RegisterVELTAVIKDataAttributes(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		}

			
		/// <summary>
		/// Removes the static VELTAVIK data attributes.
		/// </summary>
		private void RemoveStaticVELTAVIKDataAttributes()
		{
			UnregisterVELTAVIKDataAttributes(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
		}
		
		/// <summary>
		/// Removes the non static VELTAVIK data attributes.
		/// </summary>
		private void RemoveNonStaticVELTAVIKDataAttributes()
		{
			UnregisterVELTAVIKDataAttributes(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		}

		/// <summary>
		/// Unregisters all VELTAVIK data attributes based.
		/// </summary>
		/// <param name="flags">Flags. Filter for the member types to get. BindingFlags.Static or BindingFlags.Instance with any mix of BindingFlags.Public and/or BindingFlags.NonPublic</param>
		private void UnregisterVELTAVIKDataAttributes(BindingFlags flags)
		{
			// Unregistering reflects over the type again with the same flags, so it mirrors what
			// registration found.
			System.Reflection.FieldInfo[] fInfo = ownerType.GetFields(flags);
			foreach (var f in fInfo)
			{
				object[] o = f.GetCustomAttributes(true);
				foreach( object obj in o)
				{
					if(obj is VELTAVIKDataAttribute)
					{
						VELTAVIKDataAttribute d = (VELTAVIKDataAttribute)obj;
						UnregisterAttributeData(d,f);
					}
				}
			}
			MethodInfo[] mInfo = ownerType.GetMethods(flags);
			foreach( MethodInfo f in mInfo)
			{
				object[] o = f.GetCustomAttributes(true);
				foreach( object obj in o)
				{
					if(obj is VELTAVIKDataAttribute)
					{
						VELTAVIKDataAttribute d = (VELTAVIKDataAttribute)obj;
						UnregisterAttributeData(d,f);
					}
				}
			}
		}

		/// <summary>
		/// Registers all VELTAVIK data attributes based on flags.
		/// </summary>
		/// <param name="flags">Flags. Filter for the member types to get. BindingFlags.Static or BindingFlags.Instance with any mix of BindingFlags.Public and/or BindingFlags.NonPublic</param>
        private void RegisterVELTAVIKDataAttributes(BindingFlags flags)
        {

			System.Reflection.FieldInfo[] fInfo = ownerType.GetFields(flags);
			foreach (var f in fInfo)
			{
				object[] o = f.GetCustomAttributes(true);
				foreach( object obj in o)
				{
					if(obj is VELTAVIKDataAttribute)
					{
						VELTAVIKDataAttribute d = (VELTAVIKDataAttribute)obj;
						RegisterAttributeData(d,f);
					}
				}
			}
			MethodInfo[] mInfo = ownerType.GetMethods(flags);
			foreach( MethodInfo f in mInfo)
			{
				object[] o = f.GetCustomAttributes(true);
				foreach( object obj in o)
				{
					if(obj is VELTAVIKDataAttribute)
					{
						VELTAVIKDataAttribute d = (VELTAVIKDataAttribute)obj;
						RegisterAttributeData(d,f);
					}
				}
			}
        }

        /// <summary>
        /// Registers the an attribute with a member.
        /// </summary>
        /// <param name="d">D. Attribute to register</param>
        /// <param name="fldInfo">Fld info. Member to register with attributes</param>
		private void RegisterAttributeData(VELTAVIKDataAttribute d, System.Reflection.MemberInfo fldInfo)
		{

			API.Log("Processing member info " + fldInfo.Name + " : " + fldInfo.DeclaringType + " : " + fldInfo.ReflectedType);

			// A member tagged twice for the same event gets two entries. Only the first one's
			// value lands in the data, because later duplicates of the key are skipped.
			foreach (string s in d.events)
			{

				if (!fieldMap.ContainsKey(s))
				{
					fieldMap.Add(s, new List<FieldInfo>());
				}
				// Example: nameOverride "Score" on a member declared in Game.Player gives
				// "Game.Player.Score". With fullOverride true it gives just "Score". A null
				// override defers to FieldInfo's default naming.
				string overrideName = d.nameOverride != null ? (d.fullOverride ? d.nameOverride : fldInfo.DeclaringType + "." + d.nameOverride) : null;
				FieldInfo fi = new FieldInfo(overrideName, fldInfo);
				fieldMap[s].Add(fi);
			}

		}

        /// <summary>
        /// Unregisters the attribute from a member.
        /// </summary>
        /// <param name="d">Attribute.</param>
        /// <param name="mInfo">a member.</param>
		private void UnregisterAttributeData(VELTAVIKDataAttribute d, MemberInfo mInfo)
		{
			foreach (string s in d.events)
			{
				if (fieldMap.ContainsKey(s))
				{
					// Matching is by member name and declaring type, so all overloads of a tagged
					// method name are removed together.
					fieldMap[s].RemoveAll(new RemoveIfMatches(mInfo).Match);
				}
			}
			
		}

		#endregion methods

		/// <summary>
		/// Predicate type used to determine if FieldInfo's meet certain criteria
		/// </summary>
		private class RemoveIfMatches
		{
			MemberInfo m;

			/// <summary>
			/// Initializes a new instance of the <see cref="VELTAVIK.AttributeManager.RemoveIfMatches"/> class.
			/// </summary>
			/// <param name="member">Member.</param>
			public RemoveIfMatches (MemberInfo member)
			{
				m = member;
			}

			/// <summary>
			/// Equals predicate method.
			/// </summary>
			/// <param name="f">The field to compare type.</param>
			public bool Equals(FieldInfo f)
			{
				return this.Match(f);
			}

			/// <summary>
			/// Matches predicate method.
			/// </summary>
			/// <param name="f">The field to compare type.</param>
			public bool Match(FieldInfo f)
			{
				// Members are compared by name and declaring type name, not by MemberInfo
				// identity, so a member reflected a second time still matches.
				return f.info.Name == m.Name && f.info.DeclaringType.FullName == m.DeclaringType.FullName;
			}

		}

		/// <summary>
		/// Field tracking structure : provides encapsulation between FieldInfo and MethodInfo, and alternate field naming during processing.
		/// </summary>
		private struct FieldInfo
		{
			/// <summary>
			/// This struct hides System.Reflection.FieldInfo inside AttributeManager, which is why
			/// the reflection type is always written fully qualified in this class.
			/// </summary>
			public string translatedName;
			public MemberInfo info;

			/// <summary>
			/// Initializes a new instance of the <see cref="VELTAVIK.AttributeManager+FieldInfo"/> struct.
			/// </summary>
			/// <param name="name">Name.</param>
			/// <param name="info">Info.</param>
			public FieldInfo(string name, MemberInfo info)
			{
				// Default name example: field "score" declared in Game.Player gives
				// "Game.Player.score".
				translatedName = (name == null ? info.DeclaringType.FullName + "." + info.Name : name);
				this.info = info;
			}

			/// <summary>
			/// Converts the value of the current <see cref="VELTAVIK.AttributeManager+FieldInfo"/> to a <see cref="System.String"/>.
			/// </summary>
			public override string ToString ()
			{
				return "FieldInfo( " + translatedName + ", " + info.Name + " )";
			}
		}
	}
}
