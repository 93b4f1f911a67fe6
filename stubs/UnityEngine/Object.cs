// Stand-in for Unity's Object: identity, destroyed-is-null equality, Destroy, Instantiate and Find.
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
	public class Object
	{
		static int s_nextId;
		internal int m_id = Interlocked.Increment(ref s_nextId);
		internal bool m_destroyed;
		string m_name = "";

		public string name
		{
			get { return GetName(); }
			set { SetName(value); }
		}

		internal virtual string GetName() { return m_name; }
		internal virtual void SetName(string value) { m_name = value; }

		public override int GetHashCode()
		{
			return m_id;
		}

		public override bool Equals(object other)
		{
			Object o = other as Object;
			if (o == null && other != null)
				return false;
			return Same(this, o);
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		static bool Same(Object x, Object y)
		{
			bool xNull = ReferenceEquals(x, null) || x.m_destroyed;
			bool yNull = ReferenceEquals(y, null) || y.m_destroyed;
			if (xNull || yNull)
				return xNull && yNull;
			return ReferenceEquals(x, y);
		}

		public static bool operator ==(Object x, Object y) { return Same(x, y); }
		public static bool operator !=(Object x, Object y) { return !Same(x, y); }
		public static implicit operator bool(Object exists) { return !Same(exists, null); }

		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void Destroy(Object obj, float t)
		{
			if (obj == null)
				return;
			Engine.ScheduleDestroy(obj, t);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if (go == null && target is Component)
				go = ((Component)target).gameObject;
			if (go != null)
				go.transform.root.gameObject.m_dontDestroy = true;
		}

		public static Object Instantiate(Object original)
		{
			if (original == null)
				throw new ArgumentException("The Object you want to instantiate is null.");
			return Cloner.Clone(original, null, null);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			if (original == null)
				throw new ArgumentException("The Object you want to instantiate is null.");
			return Cloner.Clone(original, position, rotation);
		}

		internal virtual Object CloneAsset()
		{
			Object copy = (Object)MemberwiseClone();
			copy.m_id = Interlocked.Increment(ref s_nextId);
			copy.m_name = m_name + "(Clone)";
			return copy;
		}

		public static Object FindObjectOfType(Type type)
		{
			foreach (Object o in Engine.FindObjects(type, true))
				return o;
			return null;
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = Engine.FindObjects(type, false);
			Array result = Array.CreateInstance(type.IsSubclassOf(typeof(Object)) || type == typeof(Object) ? type : typeof(Object), found.Count);
			for (int i = 0; i < found.Count; i++)
				result.SetValue(found[i], i);
			return (Object[])result;
		}
	}
}
