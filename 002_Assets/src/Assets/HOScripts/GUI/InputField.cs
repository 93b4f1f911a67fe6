// Written for the missing InputField class from its callers: a tappable text field fed by the on-screen keyboard.
using UnityEngine;
using System.Collections;

public class InputField : MonoBehaviour
{
	public TextMesh textMesh;
	public string placeholderString;
	public string actualString = string.Empty;
	public int maxLength = 30;
	private TouchScreenKeyboard keyboard;

	void Awake()
	{
		if (textMesh == null)
		{
			textMesh = GetComponentInChildren<TextMesh>();
		}
	}

	public void setText(string text)
	{
		actualString = text;
		if (textMesh != null)
		{
			textMesh.text = text;
		}
	}

	void OnGUIButtonClicked(GUIButton b)
	{
		// Accepts clicks from its own button or a direct child's, since click messages travel
		// upward. The keyboard check stops a second tap from opening another keyboard.
		if ((b.gameObject == gameObject || b.transform.parent == transform) && keyboard == null)
		{
			StartCoroutine(grabInput());
		}
	}

	IEnumerator grabInput()
	{
		keyboard = TouchScreenKeyboard.Open(actualString, TouchScreenKeyboardType.Default, false, false, false, false, placeholderString);
		while (keyboard != null && !keyboard.done)
		{
			// Each frame the text is cut to maxLength. A change message goes out only when the cut
			// text differs from the current one.
			string text = keyboard.text.Length > maxLength ? keyboard.text.Substring(0, maxLength) : keyboard.text;
			if (text != actualString)
			{
				setText(text);
				SendMessageUpwards("OnInputFieldChanged", this, SendMessageOptions.DontRequireReceiver);
			}
			yield return null;
		}
		// After the keyboard closes, the final cut text is applied and the field is freed for the
		// next tap. Listeners then get one last change message and the completion message, even
		// when nothing changed.
		if (keyboard != null)
		{
			setText(keyboard.text.Length > maxLength ? keyboard.text.Substring(0, maxLength) : keyboard.text);
		}
		keyboard = null;
		SendMessageUpwards("OnInputFieldChanged", this, SendMessageOptions.DontRequireReceiver);
		SendMessageUpwards("OnInputFieldComplete", this, SendMessageOptions.DontRequireReceiver);
	}
}
