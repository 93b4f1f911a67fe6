// Stand-in for Unity's Input, Touch, TouchPhase and KeyCode: state fed by the host (EngineHost), read per frame.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase
	{
		Began = 0,
		Moved = 1,
		Stationary = 2,
		Ended = 3,
		Canceled = 4
	}

	public struct Touch
	{
		internal Vector2 m_Position;
		internal TouchPhase m_Phase;

		/// <summary>
		/// Always 0 in this stub, unlike Unity, which gives each finger its own id.
		/// </summary>
		public int fingerId { get { return 0; } }
		public Vector2 position { get { return m_Position; } }
		public TouchPhase phase { get { return m_Phase; } }
	}

	public enum KeyCode
	{
		None = 0,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276
	}

	public sealed class Input
	{
		static readonly bool[] s_wanted = new bool[3];
		static readonly bool[] s_now = new bool[3];
		static readonly bool[] s_prev = new bool[3];
		static Vector3 s_wantedPos;
		static Vector3 s_pos;
		static Vector3 s_prevPos;
		static readonly HashSet<KeyCode> s_keysWanted = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_keys = new HashSet<KeyCode>();
		internal static GameObject s_pressTarget;
		internal static GameObject s_downTarget;
		internal static GameObject s_upTarget;

		public static Vector3 mousePosition { get { return s_pos; } }
		public static bool GetMouseButton(int button) { return button >= 0 && button < 3 && s_now[button]; }
		public static bool GetMouseButtonDown(int button) { return button >= 0 && button < 3 && s_now[button] && !s_prev[button]; }
		public static bool GetMouseButtonUp(int button) { return button >= 0 && button < 3 && !s_now[button] && s_prev[button]; }
		public static bool GetKey(KeyCode key) { return s_keys.Contains(key); }

		public static int touchCount { get { return s_now[0] || s_prev[0] ? 1 : 0; } }

		public static Touch GetTouch(int index)
		{
			if (index != 0 || touchCount == 0)
				throw new System.ArgumentException("Index out of bounds.");
			Touch t = new Touch();
			t.m_Position = s_pos;
			if (s_now[0] && !s_prev[0])
				t.m_Phase = TouchPhase.Began;
			else if (!s_now[0])
				t.m_Phase = TouchPhase.Ended;
			else
				t.m_Phase = s_pos == s_prevPos ? TouchPhase.Stationary : TouchPhase.Moved;
			return t;
		}

		public static Touch[] touches
		{
			get { return touchCount == 0 ? new Touch[0] : new Touch[] { GetTouch(0) }; }
		}

		internal static void Feed(Vector3 position, bool pressed)
		{
			s_wantedPos = position;
			s_wanted[0] = pressed;
		}

		internal static void FeedKey(KeyCode key, bool down)
		{
			if (down)
				s_keysWanted.Add(key);
			else
				s_keysWanted.Remove(key);
		}

		internal static void BeginFrame()
		{
			for (int i = 0; i < 3; i++)
			{
				s_prev[i] = s_now[i];
				s_now[i] = s_wanted[i];
			}
			s_prevPos = s_pos;
			s_pos = s_wantedPos;
			s_keys.Clear();
			s_keys.UnionWith(s_keysWanted);
		}

		/// <summary>
		/// Only OnMouseDown, OnMouseUp and OnMouseUpAsButton are sent, for button 0, unlike Unity,
		/// which also sends OnMouseEnter, OnMouseOver, OnMouseExit and OnMouseDrag.
		/// </summary>
		internal static void DeliverMouseEvents()
		{
			if (GetMouseButtonDown(0))
			{
				GameObject target = s_downTarget ?? EngineHost.PickAt(s_pos);
				s_downTarget = null;
				s_pressTarget = target;
				if (target != null)
					target.SendMessage("OnMouseDown", SendMessageOptions.DontRequireReceiver);
			}
			else if (GetMouseButtonUp(0))
			{
				GameObject pressed = s_pressTarget;
				GameObject over = s_upTarget ?? EngineHost.PickAt(s_pos);
				s_upTarget = null;
				s_pressTarget = null;
				if (pressed != null)
				{
					pressed.SendMessage("OnMouseUp", SendMessageOptions.DontRequireReceiver);
					if (over == pressed)
						pressed.SendMessage("OnMouseUpAsButton", SendMessageOptions.DontRequireReceiver);
				}
			}
		}

		internal static void Reset()
		{
			for (int i = 0; i < 3; i++)
				s_wanted[i] = s_now[i] = s_prev[i] = false;
			s_wantedPos = s_pos = s_prevPos = Vector3.zero;
			s_keysWanted.Clear();
			s_keys.Clear();
			s_pressTarget = s_downTarget = s_upTarget = null;
		}
	}
}
