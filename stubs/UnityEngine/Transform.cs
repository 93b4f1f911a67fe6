// Stand-in for Unity's Transform: the hierarchy and local/world position, rotation and scale maths.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform m_parent;
		internal readonly List<Transform> m_children = new List<Transform>();
		Vector3 m_localPosition = Vector3.zero;
		Quaternion m_localRotation = Quaternion.identity;
		Vector3 m_localScale = Vector3.one;

		internal Transform()
		{
		}

		public Transform parent
		{
			get { return m_parent; }
			set { SetParent(value, true); }
		}

		internal void SetParent(Transform newParent, bool worldPositionStays)
		{
			if (newParent == m_parent)
				return;
			for (Transform t = newParent; t != null; t = t.m_parent)
				if (t == this)
				{
					Debug.LogError("Cannot make a transform a child of itself: " + name);
					return;
				}
			Vector3 pos = position;
			Quaternion rot = rotation;
			Vector3 scale = lossyScale;
			List<KeyValuePair<GameObject, bool>> before = Engine.Snapshot(gameObject);
			if (m_parent != null)
				Engine.RemoveRef(m_parent.m_children, this);
			m_parent = newParent;
			if (newParent != null)
				newParent.m_children.Add(this);
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
				Vector3 ps = newParent != null ? newParent.lossyScale : Vector3.one;
				m_localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			Engine.ApplyActivation(before);
		}

		static float Div(float a, float b)
		{
			return b == 0f ? 0f : a / b;
		}

		public Transform root
		{
			get
			{
				Transform t = this;
				while (t.m_parent != null)
					t = t.m_parent;
				return t;
			}
		}

		public int childCount { get { return m_children.Count; } }

		public Transform GetChild(int index)
		{
			// An out-of-range index throws ArgumentOutOfRangeException from the list here, whereas
			// Unity throws a UnityException saying the child is out of bounds.
			return m_children[index];
		}

		public IEnumerator GetEnumerator()
		{
			return new List<Transform>(m_children).GetEnumerator();
		}

		public Transform Find(string name)
		{
			Transform t = this;
			foreach (string part in name.Split('/'))
			{
				Transform next = null;
				foreach (Transform c in t.m_children)
					if (c.name == part && !c.m_destroyed)
					{
						next = c;
						break;
					}
				if (next == null)
					return null;
				t = next;
			}
			return t;
		}

		public Transform FindChild(string name)
		{
			return Find(name);
		}

		public Vector3 localPosition
		{
			get { return m_localPosition; }
			set { m_localPosition = value; }
		}

		public Quaternion localRotation
		{
			get { return m_localRotation; }
			set { m_localRotation = value; }
		}

		public Vector3 localScale
		{
			get { return m_localScale; }
			set { m_localScale = value; }
		}

		public Vector3 localEulerAngles
		{
			get { return m_localRotation.eulerAngles; }
			set { m_localRotation = Quaternion.Euler(value); }
		}

		public Vector3 position
		{
			get { return m_parent != null ? m_parent.TransformPoint(m_localPosition) : m_localPosition; }
			set { m_localPosition = m_parent != null ? m_parent.InverseTransformPoint(value) : value; }
		}

		public Quaternion rotation
		{
			get { return m_parent != null ? m_parent.rotation * m_localRotation : m_localRotation; }
			set { m_localRotation = m_parent != null ? Quaternion.Inverse(m_parent.rotation) * value : value; }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 lossyScale
		{
			get { return m_parent != null ? Vector3.Scale(m_parent.lossyScale, m_localScale) : m_localScale; }
		}

		public Vector3 right
		{
			get { return rotation * Vector3.right; }
			set { rotation = Quaternion.FromToRotation(Vector3.right, value) ; }
		}

		public Vector3 up
		{
			get { return rotation * Vector3.up; }
			set { rotation = Quaternion.FromToRotation(Vector3.up, value); }
		}

		public Vector3 forward
		{
			get { return rotation * Vector3.forward; }
			set { rotation = Quaternion.LookRotation(value); }
		}

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 local = m_localPosition + m_localRotation * Vector3.Scale(p, m_localScale);
			return m_parent != null ? m_parent.TransformPoint(local) : local;
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 q = m_parent != null ? m_parent.InverseTransformPoint(p) : p;
			q = Quaternion.Inverse(m_localRotation) * (q - m_localPosition);
			return new Vector3(Div(q.x, m_localScale.x), Div(q.y, m_localScale.y), Div(q.z, m_localScale.z));
		}

		public void Rotate(Vector3 eulerAngles)
		{
			m_localRotation = m_localRotation * Quaternion.Euler(eulerAngles);
		}

		public void Rotate(float xAngle, float yAngle, float zAngle)
		{
			Rotate(new Vector3(xAngle, yAngle, zAngle));
		}
	}
}
