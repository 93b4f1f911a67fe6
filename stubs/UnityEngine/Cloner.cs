// Stand-in engine core (not Unity API): Instantiate's copy of an object tree and its serialized field values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Cloner
	{
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			GameObject go = original as GameObject;
			Component comp = original as Component;
			if (go == null && comp == null)
				return original.CloneAsset();
			GameObject source = go ?? comp.gameObject;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceComparer.Instance);
			List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
			GameObject copy = Build(source, map, pairs);
			copy.name = source.name + "(Clone)";
			copy.transform.localPosition = position ?? source.transform.position;
			copy.transform.localRotation = rotation ?? source.transform.rotation;
			foreach (KeyValuePair<Component, Component> p in pairs)
			{
				CopyFields(p.Key, p.Value, map);
				p.Value.OnCloned(p.Key);
			}
			List<KeyValuePair<GameObject, bool>> states = Engine.Snapshot(copy);
			for (int i = 0; i < states.Count; i++)
				states[i] = new KeyValuePair<GameObject, bool>(states[i].Key, false);
			Engine.ApplyActivation(states);
			return go != null ? (Object)copy : map[comp];
		}

		static GameObject Build(GameObject source, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			GameObject copy = new GameObject(source.name, true);
			copy.m_activeSelf = source.m_activeSelf;
			copy.tag = source.tag;
			copy.layer = source.layer;
			map[source] = copy;
			map[source.transform] = copy.transform;
			copy.transform.localPosition = source.transform.localPosition;
			copy.transform.localRotation = source.transform.localRotation;
			copy.transform.localScale = source.transform.localScale;
			foreach (Component c in source.m_components)
			{
				if (c is Transform || c.m_destroyed)
					continue;
				Component nc = Engine.AddComponent(copy, c.GetType(), true);
				map[c] = nc;
				pairs.Add(new KeyValuePair<Component, Component>(c, nc));
			}
			foreach (Transform child in source.transform.m_children)
			{
				if (child.m_destroyed)
					continue;
				GameObject cc = Build(child.gameObject, map, pairs);
				cc.transform.m_parent = copy.transform;
				copy.transform.m_children.Add(cc.transform);
			}
			return copy;
		}

		static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
		{
			bool engineType = false;
			if (src is Behaviour)
				((Behaviour)dst).m_enabled = ((Behaviour)src).m_enabled;
			for (Type t = src.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
			{
				engineType = t.Assembly == typeof(Object).Assembly;
				foreach (FieldInfo f in t.GetFields(Fields))
				{
					if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType))
						continue;
					if (!engineType && !f.IsPublic && !f.IsDefined(typeof(SerializeField), true))
						continue;
					object value;
					if (Copy(f.FieldType, f.GetValue(src), map, 0, out value))
						f.SetValue(dst, value);
				}
			}
		}

		static bool Copy(Type type, object value, Dictionary<Object, Object> map, int depth, out object result)
		{
			result = value;
			// A null field stays null in the copy, whereas Unity's serializer gives a null field
			// of a serializable class a new instance when it instantiates.
			if (value == null || type.IsPrimitive || type.IsEnum || type == typeof(string) || type.IsValueType)
				return true;
			Object uo = value as Object;
			if (uo != null)
			{
				Object mapped;
				if (map.TryGetValue(uo, out mapped))
					result = mapped;
				return true;
			}
			if (depth > 7)
				return false;
			// Arrays and lists nested in arrays or lists are copied here, whereas Unity's
			// serializer skips jagged arrays and lists of lists.
			if (type.IsArray)
			{
				Type et = type.GetElementType();
				Array a = (Array)value;
				Array na = Array.CreateInstance(et, a.Length);
				for (int i = 0; i < a.Length; i++)
				{
					object e;
					if (!Copy(et, a.GetValue(i), map, depth + 1, out e))
						return false;
					na.SetValue(e, i);
				}
				result = na;
				return true;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				Type et = type.GetGenericArguments()[0];
				IList nl = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)value)
				{
					object e;
					if (!Copy(et, item, map, depth + 1, out e))
						return false;
					nl.Add(e);
				}
				result = nl;
				return true;
			}
			// The copy keeps the value's runtime type, whereas Unity's serializer stores a
			// serializable class by the field's declared type and drops a subclass's extra fields.
			Type vt = value.GetType();
			if (!vt.IsDefined(typeof(SerializableAttribute), false) || vt.Assembly == typeof(object).Assembly || typeof(IEnumerable).IsAssignableFrom(vt))
				return false;
			object copy = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(vt);
			for (Type t = vt; t != null && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(Fields))
				{
					object v;
					if (!f.IsDefined(typeof(NonSerializedAttribute), false) && Copy(f.FieldType, f.GetValue(value), map, depth + 1, out v))
						f.SetValue(copy, v);
				}
			result = copy;
			return true;
		}

		sealed class ReferenceComparer : IEqualityComparer<Object>
		{
			internal static readonly ReferenceComparer Instance = new ReferenceComparer();
			public bool Equals(Object x, Object y) { return ReferenceEquals(x, y); }
			public int GetHashCode(Object o) { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(o); }
		}
	}
}
