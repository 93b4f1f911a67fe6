// Stand-in for Unity's colliders, Ray, RaycastHit, LayerMask and Physics: raycasts test collider bounds.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct Ray
	{
		Vector3 m_Origin;
		Vector3 m_Direction;

		public Ray(Vector3 origin, Vector3 direction)
		{
			m_Origin = origin;
			m_Direction = direction.normalized;
		}

		public Vector3 origin { get { return m_Origin; } set { m_Origin = value; } }
		public Vector3 direction { get { return m_Direction; } set { m_Direction = value.normalized; } }
		public Vector3 GetPoint(float distance) { return m_Origin + m_Direction * distance; }

		public override string ToString()
		{
			return "Origin: " + m_Origin + ", Dir: " + m_Direction;
		}
	}

	public struct RaycastHit
	{
		internal Collider m_Collider;
		internal Vector3 m_Point;
		internal Vector3 m_Normal;
		internal float m_Distance;

		public Collider collider { get { return m_Collider; } }
		public Transform transform { get { return m_Collider != null ? m_Collider.transform : null; } }
		public Vector3 point { get { return m_Point; } set { m_Point = value; } }
		public Vector3 normal { get { return m_Normal; } set { m_Normal = value; } }
		public float distance { get { return m_Distance; } set { m_Distance = value; } }
	}

	public struct LayerMask
	{
		static readonly List<string> s_names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };
		int m_Mask;

		public int value { get { return m_Mask; } set { m_Mask = value; } }

		public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
		public static implicit operator LayerMask(int intVal) { LayerMask m; m.m_Mask = intVal; return m; }

		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName))
				return -1;
			lock (s_names)
			{
				int i = s_names.IndexOf(layerName);
				if (i >= 0)
					return i;
				if (s_names.Count >= 32)
					return -1;
				// An unknown name is added as a new layer here, unlike Unity, which returns -1.
				s_names.Add(layerName);
				return s_names.Count - 1;
			}
		}

	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }

		internal virtual Bounds LocalBounds { get { return new Bounds(Vector3.zero, Vector3.one); } }

		public Bounds bounds
		{
			get
			{
				if (gameObject == null)
					return new Bounds();
				Bounds lb = LocalBounds;
				Vector3 c = lb.center, e = lb.extents;
				Transform t = transform;
				Bounds b = new Bounds(t.TransformPoint(c), Vector3.zero);
				for (int i = 0; i < 8; i++)
					b.Encapsulate(t.TransformPoint(c + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
				return b;
			}
		}

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float distance)
		{
			hitInfo = new RaycastHit();
			float d;
			if (!enabled || !gameObject.activeInHierarchy || !bounds.IntersectRay(ray, out d) || d > distance)
				return false;
			hitInfo.m_Collider = this;
			hitInfo.m_Distance = d;
			hitInfo.m_Point = ray.GetPoint(d);
			// The normal always points back along the ray in this stub, unlike Unity, which gives
			// the surface normal at the hit point.
			hitInfo.m_Normal = -ray.direction;
			return true;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; } = Vector3.zero;
		public Vector3 size { get; set; } = Vector3.one;

		internal override Bounds LocalBounds { get { return new Bounds(center, size); } }
	}

	public class Mesh : Object
	{
	}

	public class MeshCollider : Collider
	{
		/// <summary>
		/// The mesh is stored but not used, so hits are tested against a unit box around the
		/// transform, unlike Unity, which tests the mesh.
		/// </summary>
		public Mesh sharedMesh { get; set; }
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = -5;

		public static bool Raycast(Ray ray) { RaycastHit h; return Raycast(ray, out h, float.PositiveInfinity, DefaultRaycastLayers); }
		public static bool Raycast(Ray ray, float distance) { RaycastHit h; return Raycast(ray, out h, distance, DefaultRaycastLayers); }
		public static bool Raycast(Ray ray, float distance, int layerMask) { RaycastHit h; return Raycast(ray, out h, distance, layerMask); }
		public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return Raycast(ray, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers); }
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance) { return Raycast(ray, out hitInfo, distance, DefaultRaycastLayers); }
		public static bool Raycast(Vector3 origin, Vector3 direction) { RaycastHit h; return Raycast(new Ray(origin, direction), out h, float.PositiveInfinity, DefaultRaycastLayers); }
		public static bool Raycast(Vector3 origin, Vector3 direction, float distance) { RaycastHit h; return Raycast(new Ray(origin, direction), out h, distance, DefaultRaycastLayers); }
		public static bool Raycast(Vector3 origin, Vector3 direction, float distance, int layerMask) { RaycastHit h; return Raycast(new Ray(origin, direction), out h, distance, layerMask); }
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo) { return Raycast(new Ray(origin, direction), out hitInfo, float.PositiveInfinity, DefaultRaycastLayers); }
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance) { return Raycast(new Ray(origin, direction), out hitInfo, distance, DefaultRaycastLayers); }
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask) { return Raycast(new Ray(origin, direction), out hitInfo, distance, layerMask); }

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance, int layerMask)
		{
			RaycastHit[] hits = RaycastAll(ray, distance, layerMask);
			hitInfo = hits.Length > 0 ? hits[0] : new RaycastHit();
			return hits.Length > 0;
		}

		public static RaycastHit[] RaycastAll(Ray ray, float distance) { return RaycastAll(ray, distance, DefaultRaycastLayers); }

		public static RaycastHit[] RaycastAll(Ray ray, float distance, int layerMask)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			foreach (Object o in Engine.FindObjects(typeof(Collider), false))
			{
				Collider c = (Collider)o;
				RaycastHit hit;
				if ((layerMask & (1 << c.gameObject.layer)) != 0 && c.Raycast(ray, out hit, distance))
					hits.Add(hit);
			}
			// Hits come back nearest first here, unlike Unity, where RaycastAll does not order its
			// results.
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits.ToArray();
		}

	}
}
