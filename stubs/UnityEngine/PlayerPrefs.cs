// Stand-in for Unity's PlayerPrefs: key/value pairs kept in memory and saved as JSON under Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public sealed class PlayerPrefs
	{
		static Dictionary<string, object> s_values;
		static readonly object s_lock = new object();

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		static Dictionary<string, object> Values
		{
			get
			{
				if (s_values == null)
				{
					s_values = new Dictionary<string, object>();
					string file = FilePath;
					if (File.Exists(file))
					{
						try
						{
							using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file)))
								foreach (JsonProperty p in doc.RootElement.EnumerateObject())
								{
									JsonProperty v = default(JsonProperty);
									foreach (JsonProperty inner in p.Value.EnumerateObject())
										v = inner;
									if (v.Name == "int")
										s_values[p.Name] = v.Value.GetInt32();
									else if (v.Name == "float")
										s_values[p.Name] = v.Value.GetSingle();
									else if (v.Name == "string")
										s_values[p.Name] = v.Value.GetString();
								}
						}
						catch (Exception e)
						{
							Debug.LogWarning("PlayerPrefs: could not read " + file + ": " + e.Message);
						}
					}
				}
				return s_values;
			}
		}

		static T Get<T>(string key, T defaultValue)
		{
			lock (s_lock)
			{
				object v;
				return Values.TryGetValue(key, out v) && v is T ? (T)v : defaultValue;
			}
		}

		static void Set(string key, object value)
		{
			lock (s_lock)
				Values[key] = value;
		}

		public static int GetInt(string key) { return Get(key, 0); }
		public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }
		public static float GetFloat(string key) { return Get(key, 0f); }
		public static float GetFloat(string key, float defaultValue) { return Get(key, defaultValue); }
		public static string GetString(string key) { return Get(key, ""); }
		public static string GetString(string key, string defaultValue) { return Get(key, defaultValue); }
		public static void SetFloat(string key, float value) { Set(key, value); }
		public static void SetString(string key, string value) { Set(key, value ?? ""); }

		public static bool HasKey(string key)
		{
			lock (s_lock)
				return Values.ContainsKey(key);
		}

		public static void DeleteAll()
		{
			lock (s_lock)
				Values.Clear();
		}

		/// <summary>
		/// Only this method writes PlayerPrefs.json. Unity also writes its prefs when the
		/// application quits, but nothing here saves on quit, so values set after the last Save are
		/// lost when the process ends or when Reset drops s_values.
		/// </summary>
		public static void Save()
		{
			lock (s_lock)
			{
				using (MemoryStream ms = new MemoryStream())
				{
					using (Utf8JsonWriter w = new Utf8JsonWriter(ms, new JsonWriterOptions { Indented = true }))
					{
						w.WriteStartObject();
						foreach (KeyValuePair<string, object> kv in Values)
						{
							w.WriteStartObject(kv.Key);
							if (kv.Value is int)
								w.WriteNumber("int", (int)kv.Value);
							else if (kv.Value is float)
								w.WriteNumber("float", (float)kv.Value);
							else
								w.WriteString("string", (string)kv.Value);
							w.WriteEndObject();
						}
						w.WriteEndObject();
					}
					File.WriteAllBytes(FilePath, ms.ToArray());
				}
			}
		}

		internal static void Reset()
		{
			lock (s_lock)
				s_values = null;
		}
	}
}
