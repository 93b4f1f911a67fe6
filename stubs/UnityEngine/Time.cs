// Stand-in for Unity's Time: a fixed step of 1/30 s a frame, scaled by timeScale.
using System.Diagnostics;

namespace UnityEngine
{
	public sealed class Time
	{
		internal const float Step = 1f / 30f;
		static float s_time;
		static float s_unscaled;
		static int s_frame;
		static float s_timeScale = 1f;
		static Stopwatch s_clock = Stopwatch.StartNew();

		public static float time { get { return s_time; } }
		/// <summary>
		/// A constant 1/30 s times timeScale here, whereas Unity measures the real time since the
		/// last frame.
		/// </summary>
		public static float deltaTime { get { return Step * s_timeScale; } }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static int frameCount { get { return s_frame; } }

		public static float timeScale
		{
			get { return s_timeScale; }
			set { s_timeScale = value < 0f ? 0f : value; }
		}

		public static float realtimeSinceStartup
		{
			get { return System.Math.Max(s_unscaled, (float)s_clock.Elapsed.TotalSeconds); }
		}

		internal static void BeginFrame()
		{
			s_frame++;
		}

		internal static void EndFrame()
		{
			s_time += deltaTime;
			s_unscaled += Step;
		}

		internal static void Reset()
		{
			s_time = 0f;
			s_unscaled = 0f;
			s_frame = 0;
			s_timeScale = 1f;
			fixedDeltaTime = 0.02f;
			s_clock = Stopwatch.StartNew();
		}
	}
}
