// Stand-in for Unity's Screen and SystemInfo: a 960x640 Android device unless the host says otherwise.
namespace UnityEngine
{
	public sealed class Screen
	{
		internal static int s_width = 960;
		internal static int s_height = 640;

		public static int width { get { return s_width; } }
		public static int height { get { return s_height; } }
		/// <summary>
		/// Fixed at 160 here, while Unity reports the device's DPI.
		/// </summary>
		public static float dpi { get { return 160f; } }
	}

	public sealed class SystemInfo
	{
		internal static string s_id;

		public static string deviceUniqueIdentifier
		{
			get
			{
				if (s_id == null)
				{
					string file = System.IO.Path.Combine(Application.persistentDataPath, "device_id");
					if (!System.IO.File.Exists(file))
						System.IO.File.WriteAllText(file, System.Guid.NewGuid().ToString("N"));
					s_id = System.IO.File.ReadAllText(file).Trim();
				}
				return s_id;
			}
		}

	}
}
