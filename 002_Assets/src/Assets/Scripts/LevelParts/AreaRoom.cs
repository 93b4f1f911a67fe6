// Written for the missing AreaRoom class from its callers: the lock over a room of an area map.
using UnityEngine;

public class AreaRoom : MonoBehaviour
{
	public Room myRoom;

	void Awake()
	{
		if (myRoom == null && DefinitionLoader.Instance != null)
		{
			myRoom = DefinitionLoader.Instance.GetRoom(Application.loadedLevelName + "-" + gameObject.name);
		}
	}

	// Tapping the lock opens the locked room menu, which unlocks the room and removes this lock.
	void OnGUIButtonClicked(GUIButton b)
	{
		if (CityLocation.disableCityButtons || FindObjectOfType(typeof(LockedLocationInfoFiller)) != null)
		{
			return;
		}
		MenuButtonClickSound.playButtonSound();
		GameObject menu = Instantiate(Resources.Load("Menus/LockedLocationMenu")) as GameObject;
		menu.GetComponentInChildren<LockedLocationInfoFiller>().SetCurrentRoom(myRoom, gameObject);
		TutorialManager.Instance.OnClearTutorial();
	}

	public void AnimateLock()
	{
		if (animation != null)
		{
			animation.Play();
		}
	}
}
