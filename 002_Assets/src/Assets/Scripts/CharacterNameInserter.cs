/*
 * Personalises a TextMesh label at start-up by replacing each "*" in its text with the player's
 * username and pushing the result through the TextProcessor, looking up either missing component
 * on this object.
 */
using UnityEngine;

public class CharacterNameInserter : MonoBehaviour {
	
	public TextProcessor myTextProcessor;
	public TextMesh myTextMesh;
	
	// Use this for initialization
	void Start () {
		
		if(myTextProcessor == null)	{
			myTextProcessor = GetComponent<TextProcessor>();
		}
		
		if(myTextProcessor == null)	{
			Debug.LogError("Error:  No TextProcessor assigned, and none could be found on " + name);
			return;
		}
		
		if(myTextMesh == null)	{
			// The TextMesh is looked up on the TextProcessor's object, which may not be this one
			// if the processor was assigned by hand.
			myTextMesh = myTextProcessor.gameObject.GetComponent<TextMesh>();
		}
		
		if(myTextMesh == null)	{
			Debug.LogError("Error:  No TextMesh assigned, and none could be found on " + name);
			return;
		}
		
		string _text = myTextMesh.text;
		string _replace = _text.Replace("*", PlayerManager.Instance.Username);
		// Text is re-sent only if something was replaced, and then line breaks become spaces,
		// presumably so the processor can re-wrap the longer line.
		if(_replace != _text)	{
			_replace = _replace.Replace("\n", " ");
			myTextProcessor.OnSetText(_replace);
		}
	}
}
