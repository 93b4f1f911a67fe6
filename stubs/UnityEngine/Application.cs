// Stand-in for Unity's Application, RuntimePlatform and AsyncOperation: an Android player whose data folder comes from LOSTGIRL_DATA.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11
	}

	public class AsyncOperation : YieldInstruction
	{
		internal bool m_done;

		public bool isDone { get { return m_done; } }
	}

	public sealed class Application
	{
		static string s_level = "";
		static int s_levelIndex = -1;
		static readonly List<string> s_levels = new List<string>();

		public static bool isEditor { get { return false; } }
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static string loadedLevelName { get { return s_level; } }
		public static int loadedLevel { get { return s_levelIndex; } }

		public static string persistentDataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("LOSTGIRL_DATA");
				if (string.IsNullOrEmpty(path))
					path = Path.Combine(Path.GetTempPath(), "LostGirl");
				Directory.CreateDirectory(path);
				return path;
			}
		}


		public static void LoadLevel(string name)
		{
			Engine.LoadLevel(name);
		}

		public static void LoadLevel(int index)
		{
			// An index not seen before becomes the name "Level" plus the index, where Unity looks
			// the scene up in the build list.
			LoadLevel(index >= 0 && index < s_levels.Count ? s_levels[index] : "Level" + index);
		}

		internal static void SetLevel(string name)
		{
			s_level = name;
			s_levelIndex = s_levels.IndexOf(name);
			if (s_levelIndex < 0)
			{
				s_levels.Add(name);
				s_levelIndex = s_levels.Count - 1;
			}
		}

		public static void Quit()
		{
			Engine.CallAll("OnApplicationQuit");
			PlayerPrefs.Save();
			EngineHost.QuitRequested = true;
		}

		public static void OpenURL(string url)
		{
			// Only logs; Unity opens the URL.
			Debug.Log("Application.OpenURL: " + url);
		}

		internal static void Reset()
		{
			s_level = "";
			s_levelIndex = -1;
		}
	}
}
