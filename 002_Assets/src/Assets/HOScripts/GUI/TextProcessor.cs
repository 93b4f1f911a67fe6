// Written for the missing TextProcessor class from its callers: sets the text of the TextMesh it sits on.
using UnityEngine;

public class TextProcessor : MonoBehaviour
{
	public Renderer MyTextRenderer
	{
		get { return renderer; }
	}

	public void OnSetText(string text)
	{
		TextMesh mesh = GetComponent<TextMesh>();
		if (mesh != null)
		{
			mesh.text = text;
		}
	}
}
