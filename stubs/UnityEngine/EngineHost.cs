// Stand-in engine host API (not Unity's): lets the Player program and the tests run frames, feed input and watch the engine.
using System;
using System.Threading;

namespace UnityEngine
{
	public static class EngineHost
	{
		public static bool QuitRequested { get; set; }
		public static event Action<Component> ComponentAdded;
		public static event Action<string> SceneLoaded;

		internal static void RaiseComponentAdded(Component c)
		{
			Action<Component> handler = ComponentAdded;
			if (handler != null)
				handler(c);
		}

		internal static void RaiseSceneLoaded(string name)
		{
			Action<string> handler = SceneLoaded;
			if (handler != null)
				handler(name);
		}

		public static void Step()
		{
			Engine.Step();
		}

		public static void RunFrames(int n)
		{
			for (int i = 0; i < n; i++)
				Engine.Step();
		}

		public static bool RunUntil(Func<bool> done, int maxFrames)
		{
			for (int i = 0; i < maxFrames && !done(); i++)
			{
				if (Coroutines.InFlight())
					Thread.Sleep(1);
				Engine.Step();
			}
			return done();
		}

		public static void SetMouse(Vector3 screenPosition, bool pressed)
		{
			Input.Feed(screenPosition, pressed);
		}

		public static void SetKey(KeyCode key, bool pressed)
		{
			Input.FeedKey(key, pressed);
		}

		// The player types into the open on-screen keyboard and presses Done.
		public static void Type(string text)
		{
			TouchScreenKeyboard k = TouchScreenKeyboard.s_open;
			if (k == null)
				throw new InvalidOperationException("no on-screen keyboard is open");
			k.text = text;
			k.done = true;
			TouchScreenKeyboard.s_open = null;
		}

		public static void Click(GameObject go)
		{
			Vector3 pos = ScreenPositionOf(go);
			Input.s_downTarget = go;
			Input.Feed(pos, true);
			Engine.Step();
			Input.s_upTarget = go;
			Input.Feed(pos, false);
			Engine.Step();
		}

		public static GameObject ClickAt(Vector3 screenPos)
		{
			GameObject hit = PickAt(screenPos);
			Input.Feed(screenPos, true);
			Engine.Step();
			Input.Feed(screenPos, false);
			Engine.Step();
			return hit;
		}

		internal static GameObject PickAt(Vector3 screenPos)
		{
			Camera[] cams = Camera.allCameras;
			Array.Sort(cams, (a, b) => b.depth.CompareTo(a.depth));
			Camera main = Camera.main;
			if (main != null)
			{
				int i = Array.IndexOf(cams, main);
				if (i > 0)
				{
					Array.Copy(cams, 0, cams, 1, i);
					cams[0] = main;
				}
			}
			foreach (Camera cam in cams)
			{
				if (!cam.pixelRect.Contains(screenPos))
					continue;
				RaycastHit hit;
				if (Physics.Raycast(cam.ScreenPointToRay(screenPos), out hit, cam.farClipPlane, cam.cullingMask & ~(1 << 2)))
					return hit.collider.gameObject;
			}
			return null;
		}

		static Vector3 ScreenPositionOf(GameObject go)
		{
			foreach (Camera cam in Camera.allCameras)
				if ((cam.cullingMask & (1 << go.layer)) != 0)
				{
					Vector3 p = cam.WorldToScreenPoint(go.transform.position);
					return new Vector3(p.x, p.y, 0f);
				}
			return new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
		}

		// Resources.Load(path) answers null, as for an asset the build does not hold.
		public static void MissingAsset(string path)
		{
			Resources.s_missing.Add(path);
		}

		public static void Reset()
		{
			Engine.Reset();
			PlayerPrefs.Reset();
			Resources.Reset();
			Time.Reset();
			Input.Reset();
			Application.Reset();
			SystemInfo.s_id = null;
			TouchScreenKeyboard.s_open = null;
			QuitRequested = false;
		}
	}
}
