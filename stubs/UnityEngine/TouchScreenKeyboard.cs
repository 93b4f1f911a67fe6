// Stand-in for Unity's TouchScreenKeyboard: an on-screen keyboard that only holds its text; it never shows.
namespace UnityEngine
{
	public enum TouchScreenKeyboardType
	{
		Default = 0,
		ASCIICapable = 1,
		NumbersAndPunctuation = 2,
		URL = 3,
		NumberPad = 4,
		PhonePad = 5,
		NamePhonePad = 6,
		EmailAddress = 7
	}

	public sealed class TouchScreenKeyboard
	{
		public string text { get; set; }
		public bool active { get; set; }
		public bool done { get; set; }

		internal static TouchScreenKeyboard s_open;

		/// <summary>
		/// Always false here, since nothing is shown, while Unity reports whether the keyboard is
		/// on screen.
		/// </summary>
		public static bool visible { get { return false; } }

		public static TouchScreenKeyboard Open(string text)
		{
			return Open(text, TouchScreenKeyboardType.Default);
		}

		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection = true, bool multiline = false, bool secure = false, bool alert = false, string textPlaceholder = "")
		{
			TouchScreenKeyboard k = new TouchScreenKeyboard();
			k.text = text ?? "";
			k.active = true;
			s_open = k;
			return k;
		}
	}
}
