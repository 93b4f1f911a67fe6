/*
 * Accepts a dropped word only on an exact, case-sensitive text match, then shows the answer, hides
 * the underline and sends SlotFilled to its ancestors.
 */
using UnityEngine;

public class WordSlot : MonoBehaviour 
{
	public TextMesh textMesh;
		
	public bool OnDragOver(WordBlock wordBlock)
	{
		Debug.Log("WordBlock text: " + wordBlock.Text + "\nWordSlot text: " + textMesh.text);
		if(wordBlock.Text.Equals(textMesh.text))
		{
			transform.Find("value").gameObject.SetActiveRecursively(true);
			transform.Find("Underline").gameObject.SetActiveRecursively(false);
			SendMessageUpwards("SlotFilled", this);
			return true;
		}
		return false;
	}
}
