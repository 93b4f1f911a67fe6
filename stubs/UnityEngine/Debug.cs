// Stand-in for Unity's Debug and Gizmos: log lines go to the Console with a prefix; drawing does nothing.
using System;

namespace UnityEngine
{
	public sealed class Debug
	{
		static readonly object s_lock = new object();

		static void Write(string prefix, object message)
		{
			lock (s_lock)
				Console.WriteLine(prefix + (message == null ? "Null" : message.ToString()));
		}

		public static void Log(object message) { Write("[Log] ", message); }
		/// <summary>
		/// The context argument is dropped; Unity uses it to highlight that object in the Editor.
		/// </summary>
		public static void Log(object message, Object context) { Write("[Log] ", message); }
		public static void LogWarning(object message) { Write("[Warning] ", message); }
		public static void LogWarning(object message, Object context) { Write("[Warning] ", message); }
		public static void LogError(object message) { Write("[Error] ", message); }
		public static void LogError(object message, Object context) { Write("[Error] ", message); }
		public static void LogException(Exception exception) { Write("[Exception] ", exception); }
		public static void LogException(Exception exception, Object context) { Write("[Exception] ", exception); }
		/// <summary>
		/// Drawing calls do nothing here; Unity draws these lines in the Scene view.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
		public static void DrawRay(Vector3 start, Vector3 dir) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
	}

	public sealed class Gizmos
	{
		public static Color color { get; set; }
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawRay(Vector3 from, Vector3 direction) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
	}
}
