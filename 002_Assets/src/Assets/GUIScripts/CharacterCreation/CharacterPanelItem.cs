// Written for the missing CharacterPanelItem class from its callers: one option tile of a character creator panel.
using UnityEngine;

public class CharacterPanelItem : MonoBehaviour
{
	public Renderer ownerOfMaterialToSet;
	public GameObject activeIndicator;
	public string optionTag;
}
