// Stand-in engine core (not Unity API): calls script methods by name, as Unity's messages and lifecycle do.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Messages
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Dictionary<Type, Dictionary<string, MethodInfo[]>> s_cache = new Dictionary<Type, Dictionary<string, MethodInfo[]>>();

		static MethodInfo[] Find(Type type, string name)
		{
			Dictionary<string, MethodInfo[]> byName;
			lock (s_cache)
			{
				if (!s_cache.TryGetValue(type, out byName))
					s_cache[type] = byName = new Dictionary<string, MethodInfo[]>();
				MethodInfo[] found;
				if (byName.TryGetValue(name, out found))
					return found;
				List<MethodInfo> list = new List<MethodInfo>();
				for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
					foreach (MethodInfo m in t.GetMethods(Flags))
						if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1)
							list.Add(m);
				byName[name] = found = list.ToArray();
				return found;
			}
		}

		internal static void Lifecycle(MonoBehaviour mb, string name)
		{
			Call(mb, name, null, false);
		}

		internal static bool Call(MonoBehaviour mb, string name, object value, bool hasValue)
		{
			MethodInfo[] methods = Find(mb.GetType(), name);
			if (methods.Length == 0)
				return false;
			MethodInfo chosen = null;
			object[] args = null;
			foreach (MethodInfo m in methods)
			{
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length == 0 && chosen == null)
				{
					chosen = m;
					args = null;
				}
				else if (ps.Length == 1 && hasValue && Fits(ps[0].ParameterType, value))
				{
					chosen = m;
					args = new object[] { value };
					break;
				}
			}
			if (chosen == null)
			{
				if (!hasValue)
					Debug.LogError("Failed to call function " + name + " of class " + mb.GetType().Name + "\nCalling function " + name + " with no parameters but the function requires 1.");
				return false;
			}
			try
			{
				object result = chosen.Invoke(mb, args);
				IEnumerator routine = result as IEnumerator;
				if (routine != null && !mb.m_destroyed)
					Coroutines.Start(mb, routine, null);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
			return true;
		}

		static bool Fits(Type t, object value)
		{
			if (value == null)
				return !t.IsValueType || Nullable.GetUnderlyingType(t) != null;
			return t.IsInstanceOfType(value);
		}

		static bool Deliver(GameObject go, string name, object value, bool hasValue)
		{
			bool received = false;
			if (go == null || !go.activeInHierarchy)
				return false;
			foreach (Component c in go.m_components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && !mb.m_destroyed && Call(mb, name, value, hasValue))
					received = true;
			}
			return received;
		}

		static void Require(bool received, string name, SendMessageOptions options)
		{
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + name + " has no receiver!");
		}

		internal static void Send(GameObject go, string name, object value, bool hasValue, SendMessageOptions options)
		{
			Require(Deliver(go, name, value, hasValue), name, options);
		}

		internal static void Upwards(GameObject go, string name, object value, bool hasValue, SendMessageOptions options)
		{
			bool received = false;
			for (Transform t = go.transform; t != null; t = t.m_parent)
				received |= Deliver(t.gameObject, name, value, hasValue);
			Require(received, name, options);
		}

		internal static void Broadcast(GameObject go, string name, object value, bool hasValue, SendMessageOptions options)
		{
			List<KeyValuePair<GameObject, bool>> tree = Engine.Snapshot(go);
			bool received = false;
			foreach (KeyValuePair<GameObject, bool> e in tree)
				received |= Deliver(e.Key, name, value, hasValue);
			Require(received, name, options);
		}
	}
}
