// Stand-in engine core (not Unity API): the object registry, lifecycle, destroy queue, scene loads and the frame loop.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	internal interface IEngineTick
	{
		void Tick(float deltaTime);
	}

	internal static class Engine
	{
		static readonly List<GameObject> s_objects = new List<GameObject>();
		static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
		static readonly List<Component> s_ticking = new List<Component>();
		static readonly List<Object> s_pendingDestroy = new List<Object>();
		static readonly List<KeyValuePair<Object, float>> s_delayedDestroy = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<string, Type> s_typeCache = new Dictionary<string, Type>();
		static string s_pendingLevel;
		static float s_fixedAccumulator;
		internal static bool InFrame;

		internal static void RemoveRef<T>(List<T> list, T item) where T : Object
		{
			int i = list.FindIndex(x => ReferenceEquals(x, item));
			if (i >= 0)
				list.RemoveAt(i);
		}

		internal static void Register(GameObject go)
		{
			s_objects.Add(go);
		}

		internal static List<GameObject> SceneObjects()
		{
			List<GameObject> list = new List<GameObject>(s_objects.Count);
			foreach (GameObject go in s_objects)
				if (!go.m_destroyed)
					list.Add(go);
			return list;
		}

		internal static Component AddComponent(GameObject go, Type type)
		{
			return AddComponent(go, type, false);
		}

		internal static Component AddComponent(GameObject go, Type type, bool silent)
		{
			if (go == null)
				throw new NullReferenceException("AddComponent on a destroyed GameObject");
			if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
			{
				Debug.LogError("AddComponent asking for invalid type " + type);
				return null;
			}
			if (type == typeof(Transform))
				return go.transform;
			Component c = (Component)Activator.CreateInstance(type, true);
			c.m_gameObject = go;
			go.m_components.Add(c);
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null)
				s_behaviours.Add(mb);
			if (c is IEngineTick)
				s_ticking.Add(c);
			if (silent)
				return c;
			if (mb != null)
				SerializeEmptyCollections(mb);
			EngineHost.RaiseComponentAdded(c);
			if (mb != null && !mb.m_destroyed && go.activeInHierarchy)
				Awaken(mb);
			return c;
		}

		static void Awaken(MonoBehaviour mb)
		{
			if (!mb.m_awoken)
			{
				mb.m_awoken = true;
				Messages.Lifecycle(mb, "Awake");
			}
			if (mb.m_enabled && !mb.m_enabledCalled && !mb.m_destroyed && mb.gameObject.activeInHierarchy)
			{
				mb.m_enabledCalled = true;
				Messages.Lifecycle(mb, "OnEnable");
			}
		}

		static void Disable(MonoBehaviour mb)
		{
			if (mb.m_enabledCalled)
			{
				mb.m_enabledCalled = false;
				Messages.Lifecycle(mb, "OnDisable");
			}
		}

		internal static void EnabledChanged(Behaviour b)
		{
			MonoBehaviour mb = b as MonoBehaviour;
			if (mb == null || mb.m_destroyed || !mb.m_awoken || !mb.gameObject.activeInHierarchy)
				return;
			if (mb.m_enabled)
				Awaken(mb);
			else
				Disable(mb);
		}

		internal static List<KeyValuePair<GameObject, bool>> Snapshot(GameObject root)
		{
			List<KeyValuePair<GameObject, bool>> list = new List<KeyValuePair<GameObject, bool>>();
			Walk(root.transform, list);
			return list;
		}

		static void Walk(Transform t, List<KeyValuePair<GameObject, bool>> list)
		{
			list.Add(new KeyValuePair<GameObject, bool>(t.gameObject, t.gameObject.activeInHierarchy));
			foreach (Transform c in t.m_children)
				Walk(c, list);
		}

		internal static void ApplyActivation(List<KeyValuePair<GameObject, bool>> before)
		{
			foreach (KeyValuePair<GameObject, bool> e in before)
			{
				GameObject g = e.Key;
				if (g.m_destroyed)
					continue;
				bool now = g.activeInHierarchy;
				if (now == e.Value)
					continue;
				foreach (Component c in g.m_components.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb == null || mb.m_destroyed)
						continue;
					if (now)
					{
						if (g.activeInHierarchy)
							Awaken(mb);
					}
					else
					{
						Disable(mb);
						Coroutines.Stop(mb, null);
					}
				}
			}
		}

		internal static void ChangeActive(GameObject go, bool recursive, bool value)
		{
			List<KeyValuePair<GameObject, bool>> before = Snapshot(go);
			if (recursive)
				foreach (KeyValuePair<GameObject, bool> e in before)
					e.Key.m_activeSelf = value;
			else
				go.m_activeSelf = value;
			ApplyActivation(before);
		}

		internal static Array Collect(GameObject go, Type type, bool children, bool includeInactive)
		{
			List<Component> found = new List<Component>();
			if (!children)
				Gather(go, type, found);
			else if (includeInactive || go.activeInHierarchy)
				GatherTree(go.transform, type, includeInactive, found);
			Array result = Array.CreateInstance(type, found.Count);
			for (int i = 0; i < found.Count; i++)
				result.SetValue(found[i], i);
			return result;
		}

		static void Gather(GameObject go, Type type, List<Component> found)
		{
			foreach (Component c in go.m_components)
				if (!c.m_destroyed && type.IsInstanceOfType(c))
					found.Add(c);
		}

		static void GatherTree(Transform t, Type type, bool includeInactive, List<Component> found)
		{
			Gather(t.gameObject, type, found);
			foreach (Transform c in t.m_children)
				if (!c.m_destroyed && (includeInactive || c.gameObject.m_activeSelf))
					GatherTree(c, type, includeInactive, found);
		}

		internal static List<Object> FindObjects(Type type, bool firstOnly)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in SceneObjects())
			{
				if (!go.activeInHierarchy)
					continue;
				if (type.IsInstanceOfType(go))
					found.Add(go);
				else
					foreach (Component c in go.m_components)
						if (!c.m_destroyed && type.IsInstanceOfType(c))
							found.Add(c);
				if (firstOnly && found.Count > 0)
					break;
			}
			return found;
		}

		internal static GameObject FindGameObject(string name)
		{
			if (name == null)
				return null;
			if (name.IndexOf('/') < 0)
			{
				foreach (GameObject go in SceneObjects())
					if (go.name == name && go.activeInHierarchy)
						return go;
				return null;
			}
			bool rooted = name.StartsWith("/");
			string path = name.TrimStart('/');
			int slash = path.IndexOf('/');
			string first = slash < 0 ? path : path.Substring(0, slash);
			foreach (GameObject go in SceneObjects())
			{
				if (go.name != first || (rooted && go.transform.m_parent != null))
					continue;
				Transform t = slash < 0 ? go.transform : go.transform.Find(path.Substring(slash + 1));
				if (t != null && t.gameObject.activeInHierarchy)
					return t.gameObject;
			}
			return null;
		}

		internal static Type FindType(string name)
		{
			Type t;
			if (s_typeCache.TryGetValue(name, out t))
				return t;
			foreach (System.Reflection.Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try { types = a.GetTypes(); }
				catch (System.Reflection.ReflectionTypeLoadException e) { types = e.Types; }
				foreach (Type candidate in types)
					if (candidate != null && (candidate.Name == name || candidate.FullName == name) && typeof(Component).IsAssignableFrom(candidate))
						t = candidate;
			}
			s_typeCache[name] = t;
			return t;
		}

		internal static void ScheduleDestroy(Object obj, float t)
		{
			if (t > 0f)
				s_delayedDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
			else if (!s_pendingDestroy.Contains(obj))
				s_pendingDestroy.Add(obj);
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj == null)
				return;
			GameObject go = obj as GameObject;
			if (go != null)
			{
				if (go.activeInHierarchy)
				{
					List<KeyValuePair<GameObject, bool>> before = Snapshot(go);
					foreach (KeyValuePair<GameObject, bool> e in before)
						foreach (Component c in e.Key.m_components.ToArray())
							if (c is MonoBehaviour)
							{
								Disable((MonoBehaviour)c);
								Coroutines.Stop((MonoBehaviour)c, null);
							}
				}
				if (go.transform.m_parent != null)
					RemoveRef(go.transform.m_parent.m_children, go.transform);
				go.transform.m_parent = null;
				DestroyTree(go, true);
				return;
			}
			if (obj is Transform)
			{
				Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
				return;
			}
			Component comp = obj as Component;
			if (comp != null)
			{
				MonoBehaviour mb = comp as MonoBehaviour;
				if (mb != null)
				{
					Disable(mb);
					Coroutines.Stop(mb, null);
					if (mb.m_awoken)
						Messages.Lifecycle(mb, "OnDestroy");
				}
				Forget(comp);
				if (comp.m_gameObject != null)
					RemoveRef(comp.m_gameObject.m_components, comp);
				return;
			}
			obj.m_destroyed = true;
		}

		static void DestroyTree(GameObject go, bool callbacks)
		{
			foreach (Transform child in go.transform.m_children.ToArray())
				DestroyTree(child.gameObject, callbacks);
			if (callbacks)
				foreach (Component c in go.m_components.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb != null && mb.m_awoken && !mb.m_destroyed)
						Messages.Lifecycle(mb, "OnDestroy");
				}
			foreach (Component c in go.m_components)
				Forget(c);
			go.m_destroyed = true;
			RemoveRef(s_objects, go);
		}

		static void Forget(Component c)
		{
			c.m_destroyed = true;
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null)
			{
				RemoveRef(s_behaviours, mb);
				Coroutines.Forget(mb);
			}
			if (c is IEngineTick)
				RemoveRef(s_ticking, c);
		}

		internal static void LoadLevel(string name)
		{
			if (InFrame)
				s_pendingLevel = name;
			else
				DoLoadLevel(name);
		}

		static void DoLoadLevel(string name)
		{
			s_pendingLevel = null;
			List<MonoBehaviour> survivors = new List<MonoBehaviour>();
			foreach (GameObject go in SceneObjects())
			{
				if (go.m_destroyed || go.transform.m_parent != null)
					continue;
				if (go.m_dontDestroy)
				{
					foreach (Component c in go.GetComponentsInChildren(typeof(MonoBehaviour), true))
						survivors.Add((MonoBehaviour)c);
				}
				else
					DestroyNow(go);
			}
			Application.SetLevel(name);
			EngineHost.RaiseSceneLoaded(name);
			foreach (MonoBehaviour mb in survivors)
				if (!mb.m_destroyed && mb.gameObject.activeInHierarchy)
					Messages.Call(mb, "OnLevelWasLoaded", Application.loadedLevel, true);
		}

		internal static void Step()
		{
			InFrame = true;
			try
			{
				Time.BeginFrame();
				Input.BeginFrame();
				RunStarts();
				Input.DeliverMouseEvents();
				// a behaviour enabled by a mouse event starts and updates in this frame, as in Unity
				RunStarts();
				s_fixedAccumulator += Time.deltaTime;
				int guard = 0;
				// At most ten FixedUpdate steps run per frame and any remainder stays in the
				// accumulator; Unity limits catch-up through Time.maximumDeltaTime instead.
				while (s_fixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0f && guard++ < 10)
				{
					s_fixedAccumulator -= Time.fixedDeltaTime;
					CallAll("FixedUpdate");
				}
				CallAll("Update");
				foreach (Component c in s_ticking.ToArray())
					if (!c.m_destroyed && ((Behaviour)c).m_enabled && c.gameObject.activeInHierarchy)
						((IEngineTick)c).Tick(Time.deltaTime);
				Coroutines.RunPhase(false);
				CallAll("LateUpdate");
				Coroutines.RunPhase(true);
				for (int i = s_delayedDestroy.Count - 1; i >= 0; i--)
					if (s_delayedDestroy[i].Value <= Time.time)
					{
						ScheduleDestroy(s_delayedDestroy[i].Key, 0f);
						s_delayedDestroy.RemoveAt(i);
					}
				FlushDestroys();
			}
			finally
			{
				InFrame = false;
			}
			if (s_pendingLevel != null)
				DoLoadLevel(s_pendingLevel);
			FlushDestroys();
			Time.EndFrame();
		}

		internal static void FlushDestroys()
		{
			while (s_pendingDestroy.Count > 0)
			{
				Object[] batch = s_pendingDestroy.ToArray();
				s_pendingDestroy.Clear();
				foreach (Object o in batch)
					DestroyNow(o);
			}
		}

		static void RunStarts()
		{
			for (int pass = 0; pass < 10; pass++)
			{
				bool any = false;
				foreach (MonoBehaviour mb in s_behaviours.ToArray())
				{
					if (mb.m_started || !mb.m_awoken || mb.m_destroyed || !mb.m_enabled || !mb.gameObject.activeInHierarchy)
						continue;
					mb.m_started = true;
					any = true;
					Messages.Lifecycle(mb, "Start");
				}
				if (!any)
					return;
			}
		}

		internal static void CallAll(string method)
		{
			foreach (MonoBehaviour mb in s_behaviours.ToArray())
				if (mb.m_started && !mb.m_destroyed && mb.m_enabled && mb.gameObject.activeInHierarchy)
					Messages.Lifecycle(mb, method);
		}

		internal static void Reset()
		{
			foreach (GameObject go in s_objects.ToArray())
				if (!go.m_destroyed && go.transform.m_parent == null)
					DestroyTree(go, false);
			s_objects.Clear();
			s_behaviours.Clear();
			s_ticking.Clear();
			s_pendingDestroy.Clear();
			s_delayedDestroy.Clear();
			s_pendingLevel = null;
			s_fixedAccumulator = 0f;
			Coroutines.Reset();
		}

		// Unity's serializer gives a new script's public (and [SerializeField]) arrays and lists an empty value.
		static void SerializeEmptyCollections(MonoBehaviour mb)
		{
			foreach (System.Reflection.FieldInfo f in mb.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
			{
				bool serialized = f.IsPublic || f.IsDefined(typeof(SerializeField), true);
				bool list = (f.FieldType.IsArray && f.FieldType.GetArrayRank() == 1) || (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>));
				if (serialized && list && !f.IsInitOnly && f.GetValue(mb) == null)
					f.SetValue(mb, f.FieldType.IsArray ? Array.CreateInstance(f.FieldType.GetElementType(), 0) : Activator.CreateInstance(f.FieldType));
			}
		}
	}
}
