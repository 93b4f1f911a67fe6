// Stand-in for Unity's Resources: no assets ship, so Load hands back a blank placeholder of the asked (or guessed) kind.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Resources
	{
		static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>();
		internal static readonly HashSet<string> s_missing = new HashSet<string>();
		static readonly string[] s_textureFolders = { "Icons/", "RewardIcons/", "AchievementIcons/", "Items/", "FaeType/", "BonusIcons/", "AssignmentTypes/", "Locations/", "HUD/AreaTitles/", "CutScenes/", "ConceptArt/", "Textures/", "LensPictures/" };

		public static Object Load(string path)
		{
			// Unlike Unity, which returns null when no asset sits at the path, this stub returns a
			// blank placeholder of a type guessed from the path text.
			return Load(path, GuessType(path));
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			if (path == null || s_missing.Contains(path))
				return null;
			Type type = systemTypeInstance ?? typeof(Object);
			string key = type.FullName + ":" + path;
			Object cached;
			if (s_cache.TryGetValue(key, out cached) && cached != null)
				return cached;
			Object asset = Make(path, type);
			s_cache[key] = asset;
			return asset;
		}

		static Type GuessType(string path)
		{
			string p = path.Replace('\\', '/');
			string lower = p.ToLowerInvariant();
			if (lower.Contains("sound") || lower.Contains("music"))
				return typeof(AudioClip);
			if (lower.Contains("icons/haircolor/") || lower.Contains("icons/skin/") || lower.Contains("material"))
				return typeof(Material);
			if (lower.Contains("prefab"))
				return typeof(GameObject);
			foreach (string folder in s_textureFolders)
				if (p.StartsWith(folder, StringComparison.OrdinalIgnoreCase) || p.IndexOf("/" + folder, StringComparison.OrdinalIgnoreCase) >= 0)
					return typeof(Texture2D);
			return typeof(GameObject);
		}

		static Object Make(string path, Type type)
		{
			string name = path.Substring(path.LastIndexOf('/') + 1);
			Object asset;
			if (type == typeof(GameObject) || type == typeof(Object) || typeof(Component).IsAssignableFrom(type))
			{
				GameObject go = new GameObject(name, false);
				if (typeof(Component).IsAssignableFrom(type) && type != typeof(Transform) && !type.IsAbstract)
					return go.AddComponent(type);
				if (typeof(Component).IsAssignableFrom(type))
					return go.GetComponent(type);
				return go;
			}
			if (type == typeof(Texture))
				type = typeof(Texture2D);
			if (type.IsAbstract || !typeof(Object).IsAssignableFrom(type))
				return null;
			if (type == typeof(Texture2D))
				asset = new Texture2D(2, 2);
			else if (type == typeof(Material))
				asset = new Material((Shader)null);
			else if (type == typeof(TextAsset))
				asset = new TextAsset { text = ReadText(path) };
			else
				asset = (Object)Activator.CreateInstance(type, true);
			asset.name = name;
			return asset;
		}

		// Text assets ship beside the build in Resources/ (the project's Assets/Resources text files); art does not.
		static string ReadText(string path)
		{
			string file = System.IO.Path.Combine(AppContext.BaseDirectory, "Resources", path + ".txt");
			return System.IO.File.Exists(file) ? System.IO.File.ReadAllText(file) : "";
		}

		public static Object[] LoadAll(string path)
		{
			// Always empty here, while Unity returns every asset in the folder.
			return new Object[0];
		}

		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			return (Object[])Array.CreateInstance(systemTypeInstance, 0);
		}

		/// <summary>
		/// Does nothing here, while Unity frees the asset.
		/// </summary>
		public static void UnloadAsset(Object assetToUnload)
		{
		}

		/// <summary>
		/// Frees nothing and returns an operation already done, while Unity unloads over time.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets()
		{
			AsyncOperation op = new AsyncOperation();
			op.m_done = true;
			return op;
		}

		internal static void Reset()
		{
			s_cache.Clear();
			s_missing.Clear();
		}
	}
}
