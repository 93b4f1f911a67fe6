// Stand-in for Unity's GameObject: components, activation, tags, messages and lookups.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal bool m_activeSelf = true;
		internal bool m_inScene;
		internal bool m_dontDestroy;
		Transform m_transform;
		string m_tag = "Untagged";

		public int layer;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, true)
		{
		}

		public GameObject(string name, params Type[] components) : this(name, true)
		{
			foreach (Type t in components)
				AddComponent(t);
		}

		internal GameObject(string name, bool inScene)
		{
			this.name = name;
			m_inScene = inScene;
			m_transform = new Transform();
			m_transform.m_gameObject = this;
			m_components.Add(m_transform);
			if (inScene)
				Engine.Register(this);
		}

		public Transform transform { get { return m_transform; } }
		public GameObject gameObject { get { return this; } }

		/// <summary>
		/// The body is empty in this stub, so nothing is posed, unlike Unity, which samples the
		/// clip at the given time onto the object.
		/// </summary>
		public void SampleAnimation(AnimationClip animation, float time)
		{
		}

		public string tag
		{
			get { return m_tag; }
			// Any string is accepted here and null becomes Untagged, unlike Unity, which reports
			// an error for a tag that is not defined.
			set { m_tag = value ?? "Untagged"; }
		}

		public bool CompareTag(string tag) { return m_tag == tag; }

		public bool activeSelf { get { return m_activeSelf; } }

		public bool activeInHierarchy
		{
			get
			{
				Transform t = m_transform;
				for (; ; t = t.m_parent)
				{
					if (!t.m_gameObject.m_activeSelf)
						return false;
					if (t.m_parent == null)
						break;
				}
				// objects built under a prefab asset belong to the asset, not the scene
				return m_inScene && t.m_gameObject.m_inScene;
			}
		}

		public bool active
		{
			get { return activeInHierarchy; }
			set { SetActive(value); }
		}

		public void SetActive(bool value)
		{
			if (m_activeSelf == value)
				return;
			Engine.ChangeActive(this, false, value);
		}

		public void SetActiveRecursively(bool state)
		{
			Engine.ChangeActive(this, true, state);
		}

		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }

		public Component AddComponent(Type componentType)
		{
			return Engine.AddComponent(this, componentType);
		}

		public Component AddComponent(string className)
		{
			Type t = Engine.FindType(className);
			if (t == null)
			{
				Debug.LogError("AddComponent: no script named " + className);
				return null;
			}
			return AddComponent(t);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_components)
				if (type.IsInstanceOfType(c) && !c.m_destroyed)
					return c;
			return null;
		}

		public Component GetComponent(string type)
		{
			foreach (Component c in m_components)
				if (c.GetType().Name == type && !c.m_destroyed)
					return c;
			return null;
		}

		public T GetComponent<T>() where T : Component
		{
			return (T)GetComponent(typeof(T));
		}

		public Component GetComponentInChildren(Type type)
		{
			Array found = Engine.Collect(this, type, true, false);
			return found.Length > 0 ? (Component)found.GetValue(0) : null;
		}

		public T GetComponentInChildren<T>() where T : Component
		{
			return (T)GetComponentInChildren(typeof(T));
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			return (Component[])Engine.Collect(this, type, true, includeInactive);
		}

		public T[] GetComponentsInChildren<T>() where T : Component
		{
			return (T[])Engine.Collect(this, typeof(T), true, false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
		{
			return (T[])Engine.Collect(this, typeof(T), true, includeInactive);
		}

		public void SendMessage(string methodName) { Messages.Send(this, methodName, null, false, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { Messages.Send(this, methodName, value, true, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { Messages.Send(this, methodName, null, false, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { Messages.Send(this, methodName, value, true, options); }
		public void SendMessageUpwards(string methodName) { Messages.Upwards(this, methodName, null, false, SendMessageOptions.RequireReceiver); }
		public void SendMessageUpwards(string methodName, object value) { Messages.Upwards(this, methodName, value, true, SendMessageOptions.RequireReceiver); }
		public void SendMessageUpwards(string methodName, SendMessageOptions options) { Messages.Upwards(this, methodName, null, false, options); }
		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options) { Messages.Upwards(this, methodName, value, true, options); }
		public void BroadcastMessage(string methodName) { Messages.Broadcast(this, methodName, null, false, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, object parameter) { Messages.Broadcast(this, methodName, parameter, true, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { Messages.Broadcast(this, methodName, null, false, options); }
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) { Messages.Broadcast(this, methodName, parameter, true, options); }

		public static GameObject Find(string name)
		{
			return Engine.FindGameObject(name);
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			GameObject[] all = FindGameObjectsWithTag(tag);
			return all.Length > 0 ? all[0] : null;
		}

		/// <summary>
		/// A tag that is not defined gives an empty array in this stub, unlike Unity, which throws.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> found = new List<GameObject>();
			foreach (GameObject go in Engine.SceneObjects())
				if (go.m_tag == tag && go.activeInHierarchy)
					found.Add(go);
			return found.ToArray();
		}
	}
}
