/*
 * Holds the layout of one tutorial popup. TutorialManager instantiates the prefab that carries
 * this component, then places the spotlight, arrow and text box, sets the text and character
 * picture, and records the one-off tutorial id. A button click hands control back to
 * TutorialManager, which clears the popup.
 */
using UnityEngine;

public class TutorialBlocker : MonoBehaviour {
	public Transform spotlight;
	public GameObject tutorialArrowPrefab;
	public Transform box;
	public TextProcessor tutorialTitle;
	public TextProcessor tutorialText;
	public bool isMenuTutorial;
	public OneOffTutorials oneOffTutorial = OneOffTutorials.NoOneOffTutorial;
	public Renderer characterPlateRenderer;
	
	public void SetSpotlight( Vector3 pos, Vector3 size )
	{
		// The spotlight sits 500 units further along z than the requested point.
		spotlight.position = new Vector3(pos.x, pos.y, pos.z + 500f);
		spotlight.localScale = size;
	}
	
	public void SpawnArrow( float rot = 0, float distance = 0 )
	{
		SpawnArrow(spotlight.position, rot, distance);
	}
	
	public void SpawnArrow( Vector3 target, float rot = 0, float distance = 0 )
	{
		GameObject arrow = Instantiate(tutorialArrowPrefab) as GameObject;
		arrow.transform.parent = transform;
		
		//position it behind the arrow target by 50 units
		arrow.transform.position = target + new Vector3(distance, 0, 50);
		arrow.transform.eulerAngles = new Vector3(0, 0, rot);
	}
	
	public void SpawnArrowFree( Vector3 pos, float rot = 0)
	{
		GameObject arrow = Instantiate(tutorialArrowPrefab) as GameObject;
		arrow.transform.parent = transform;
		
		// Unlike SpawnArrow, this offset is local to the blocker, so pos is relative to the popup
		// rather than to world space.
		arrow.transform.localPosition = new Vector3(0, 0, 50) + pos;
		arrow.transform.eulerAngles = new Vector3(0, 0, rot);
	}
	
	public void SetBoxPosition( Vector3 boxPos ) {
		// Keeps the box at depth 750 or more: a requested z of 100 becomes 750, while 900 stays
		// 900.
		boxPos.z = Mathf.Max(750f, boxPos.z);
		box.position = boxPos;
	}
	
	public void SetTutorialText( string title, string text )
	{
		tutorialTitle.OnSetText(title);
		tutorialText.OnSetText(text);
	}
	
	public void setCharacter( string tutorialCharacterName) {
		BaseCharacter tutorialCharacter = DefinitionLoader.Instance.GetCharacter( tutorialCharacterName, false);
		if (tutorialCharacter != null) {
			characterPlateRenderer.material.mainTexture = tutorialCharacter.GetLensImage();
		} 
	}
	
	void OnDestroy() {
	}
	
	void OnGUIButtonClicked( )
	{
		// hook up to the sound manager
		MenuButtonClickSound.playButtonSound();

		// Blockers left at NoOneOffTutorial advance the main tutorial step; the others close and
		// record their one-off entry.
		if (oneOffTutorial == OneOffTutorials.NoOneOffTutorial) {
			TutorialManager.Instance.OnClearTutorial();
		} else {
			TutorialManager.Instance.OnClearOneOffTutorial(oneOffTutorial);
		}
	}
}
