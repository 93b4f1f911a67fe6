// Stand-in for Unity's Component and Behaviour: a part of a GameObject, with Unity 4's shortcut properties and messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum SendMessageOptions
	{
		RequireReceiver = 0,
		DontRequireReceiver = 1
	}

	public class Component : Object
	{
		internal GameObject m_gameObject;

		public GameObject gameObject { get { return m_gameObject; } }
		public Transform transform { get { return m_gameObject != null ? m_gameObject.transform : null; } }

		public string tag
		{
			get { return m_gameObject.tag; }
			set { m_gameObject.tag = value; }
		}

		internal override string GetName() { return m_gameObject != null ? m_gameObject.name : base.GetName(); }
		internal override void SetName(string value) { if (m_gameObject != null) m_gameObject.name = value; else base.SetName(value); }

		/// <summary>
		/// These are only six of Unity 4's shortcut properties; others such as rigidbody, light and
		/// guiText are absent here.
		/// </summary>
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }

		internal virtual void OnCloned(Component source)
		{
		}

		public bool CompareTag(string tag) { return m_gameObject.CompareTag(tag); }
		public Component GetComponent(Type type) { return m_gameObject.GetComponent(type); }
		public Component GetComponent(string type) { return m_gameObject.GetComponent(type); }
		public T GetComponent<T>() where T : Component { return m_gameObject.GetComponent<T>(); }
		public Component GetComponentInChildren(Type type) { return m_gameObject.GetComponentInChildren(type); }
		public T GetComponentInChildren<T>() where T : Component { return m_gameObject.GetComponentInChildren<T>(); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return m_gameObject.GetComponentsInChildren(type, includeInactive); }
		public T[] GetComponentsInChildren<T>() where T : Component { return m_gameObject.GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component { return m_gameObject.GetComponentsInChildren<T>(includeInactive); }

		public void SendMessage(string methodName) { m_gameObject.SendMessage(methodName); }
		public void SendMessage(string methodName, object value) { m_gameObject.SendMessage(methodName, value); }
		public void SendMessage(string methodName, SendMessageOptions options) { m_gameObject.SendMessage(methodName, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { m_gameObject.SendMessage(methodName, value, options); }
		public void SendMessageUpwards(string methodName) { m_gameObject.SendMessageUpwards(methodName); }
		public void SendMessageUpwards(string methodName, object value) { m_gameObject.SendMessageUpwards(methodName, value); }
		public void SendMessageUpwards(string methodName, SendMessageOptions options) { m_gameObject.SendMessageUpwards(methodName, options); }
		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options) { m_gameObject.SendMessageUpwards(methodName, value, options); }
		public void BroadcastMessage(string methodName) { m_gameObject.BroadcastMessage(methodName); }
		public void BroadcastMessage(string methodName, object parameter) { m_gameObject.BroadcastMessage(methodName, parameter); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { m_gameObject.BroadcastMessage(methodName, options); }
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) { m_gameObject.BroadcastMessage(methodName, parameter, options); }
	}

	public class Behaviour : Component
	{
		internal bool m_enabled = true;

		public bool enabled
		{
			get { return m_enabled; }
			set
			{
				if (m_enabled == value)
					return;
				m_enabled = value;
				Engine.EnabledChanged(this);
			}
		}
	}
}
