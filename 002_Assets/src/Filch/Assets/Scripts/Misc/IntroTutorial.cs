using UnityEngine;

public class IntroTutorial : MonoBehaviour {
	/// <summary>
	/// Clearing advances the main tutorial step unless the popup carries a one-off type.
	/// </summary>
	void OnGUIButtonClicked( GUIButton b )
	{
		// hook up to the sound manager
		MenuButtonClickSound.playButtonSound();
		
		TutorialManager.Instance.OnClearTutorial();			
	}
}
