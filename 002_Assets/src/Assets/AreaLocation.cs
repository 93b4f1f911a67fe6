/*
 * Turns a scene object into a clickable area. When its button is clicked and city buttons are not
 * disabled, it opens the location menu for its location, unless a location menu is already open.
 * It then clears the tutorial.
 */
using UnityEngine;

public class AreaLocation : ClickableLocation
{
	public Location myLocation;
    public Texture2D largeImage;

    protected override void Awake()
	{
		base.Awake();
        if (myLocation == null)
        {
            // With no location set in the inspector, the key is the loaded level name, a hyphen
            // and this object's name, e.g. level "Town" and object "Mill" give "Town-Mill". myArea
            // is only set in this case.
            myLocation = DefinitionLoader.Instance.GetLocation(Application.loadedLevelName + "-" + gameObject.name);
            myArea = myLocation;
        }
	}
	
	void OnGUIButtonClicked (GUIButton b)
	{
        if (CityLocation.disableCityButtons)
        {
            return;
        }

		// An existing LocationInfoFiller means a location menu is already open, so the click opens
		// nothing new but still clears the tutorial.
		Component existingLocInfoFiller = FindObjectOfType(typeof(LocationInfoFiller)) as Component;
		
		if(existingLocInfoFiller == null)
		{
			MenuButtonClickSound.playButtonSound();
			
			GameObject locationMenuPrefab = Instantiate(Resources.Load("Menus/LocationMenu")) as GameObject;
			locationMenuPrefab.transform.position = Vector3.zero;
			locationMenuPrefab.transform.localEulerAngles = Vector3.zero;
			LocationInfoFiller lif = locationMenuPrefab.GetComponentInChildren<LocationInfoFiller>();
			lif.SetCurrentLocation(myLocation, largeImage);
		}
        TutorialManager.Instance.OnClearTutorial();
	}
}
