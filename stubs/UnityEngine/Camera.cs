// Stand-in for Unity's Camera: orthographic and perspective screen/world maths, main and all cameras; renders nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Unity's enum also has SolidColor and Nothing and numbers Skybox 1 and Depth 3, so these
	/// values, 0 and 1, differ from Unity's.
	/// </summary>
	public enum CameraClearFlags
	{
		Skybox,
		Depth
	}

	public sealed class Camera : Behaviour
	{
		float m_aspect = -1f;

		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public float depth { get; set; }
		public int cullingMask { get; set; } = -1;
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
		public CameraClearFlags clearFlags { get; set; }

		public float aspect
		{
			get { return m_aspect > 0f ? m_aspect : (pixelHeight > 0f ? pixelWidth / pixelHeight : 1f); }
			set { m_aspect = value; }
		}

		public Rect pixelRect
		{
			get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); }
			set { rect = new Rect(value.x / Screen.width, value.y / Screen.height, value.width / Screen.width, value.height / Screen.height); }
		}

		public float pixelWidth { get { return pixelRect.width; } }
		public float pixelHeight { get { return pixelRect.height; } }
		public float GetScreenWidth() { return Screen.width; }
		public float GetScreenHeight() { return Screen.height; }

		public static Camera main
		{
			get
			{
				foreach (Camera c in Enabled())
					if (c.gameObject.CompareTag("MainCamera"))
						return c;
				return null;
			}
		}

		public static Camera mainCamera { get { return main; } }

		public static Camera[] allCameras { get { return Enabled().ToArray(); } }


		static List<Camera> Enabled()
		{
			List<Camera> list = new List<Camera>();
			foreach (Object o in Engine.FindObjects(typeof(Camera), false))
				if (((Camera)o).enabled)
					list.Add((Camera)o);
			return list;
		}

		float HalfHeight(float distance)
		{
			return orthographic ? orthographicSize : distance * (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float h = HalfHeight(position.z);
			Vector3 local = new Vector3((position.x * 2f - 1f) * h * aspect, (position.y * 2f - 1f) * h, position.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float h = HalfHeight(local.z);
			if (h == 0f)
				return new Vector3(0.5f, 0.5f, local.z);
			return new Vector3(local.x / (h * aspect) * 0.5f + 0.5f, local.y / h * 0.5f + 0.5f, local.z);
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect r = pixelRect;
			return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
		}

		public Vector3 ViewportToScreenPoint(Vector3 position)
		{
			Rect r = pixelRect;
			return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return ViewportToWorldPoint(ScreenToViewportPoint(position));
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			return ViewportToScreenPoint(WorldToViewportPoint(position));
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 origin = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			Vector3 dir = orthographic ? transform.forward : origin - transform.position;
			return new Ray(origin, dir);
		}

	}
}
