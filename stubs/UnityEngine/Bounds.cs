// Stand-in for Unity's Bounds: an axis-aligned box.
using System;

namespace UnityEngine
{
	public struct Bounds
	{
		Vector3 m_Center;
		Vector3 m_Extents;

		public Bounds(Vector3 center, Vector3 size)
		{
			m_Center = center;
			m_Extents = size * 0.5f;
		}

		public Vector3 center { get { return m_Center; } set { m_Center = value; } }
		public Vector3 size { get { return m_Extents * 2f; } set { m_Extents = value * 0.5f; } }
		public Vector3 extents { get { return m_Extents; } set { m_Extents = value; } }
		public Vector3 min { get { return m_Center - m_Extents; } set { SetMinMax(value, max); } }
		public Vector3 max { get { return m_Center + m_Extents; } set { SetMinMax(min, value); } }

		public void SetMinMax(Vector3 min, Vector3 max)
		{
			m_Extents = (max - min) * 0.5f;
			m_Center = min + m_Extents;
		}

		public void Encapsulate(Vector3 point)
		{
			SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point));
		}

		public void Encapsulate(Bounds bounds)
		{
			Encapsulate(bounds.min);
			Encapsulate(bounds.max);
		}

		public bool Contains(Vector3 point)
		{
			Vector3 a = min, b = max;
			return point.x >= a.x && point.y >= a.y && point.z >= a.z && point.x <= b.x && point.y <= b.y && point.z <= b.z;
		}

		public bool IntersectRay(Ray ray, out float distance)
		{
			Vector3 o = ray.origin, dir = ray.direction, a = min, b = max;
			double tmin = double.NegativeInfinity, tmax = double.PositiveInfinity;
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(dir[i]) < 1e-9f)
				{
					if (o[i] < a[i] || o[i] > b[i]) { distance = 0f; return false; }
					continue;
				}
				double t1 = (a[i] - o[i]) / dir[i], t2 = (b[i] - o[i]) / dir[i];
				tmin = Math.Max(tmin, Math.Min(t1, t2));
				tmax = Math.Min(tmax, Math.Max(t1, t2));
			}
			if (tmax < Math.Max(tmin, 0.0)) { distance = 0f; return false; }
			distance = (float)Math.Max(tmin, 0.0);
			return true;
		}

		public override string ToString()
		{
			return "Center: " + m_Center + ", Extents: " + m_Extents;
		}
	}
}
