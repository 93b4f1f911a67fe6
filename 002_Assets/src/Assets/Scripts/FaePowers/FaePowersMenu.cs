/*
 * Hosts fae power submenus. Tab buttons call OnSetMenu, which swaps in a fresh instance of the
 * chosen submenu prefab under menuRoot, sets the title, hides the tabs and shows the back button.
 * Back restores the tabs and destroys the submenu, and btn_close destroys the whole menu.
 * Initialize lets a caller open a submenu directly. Start shows the one-off tutorial only if it
 * hasn't been seen and hooks a ScreenPinner, when present, to the parent camera.
 */
using UnityEngine;
using System.Collections;

public class FaePowersMenu : MonoBehaviour 
{
	public enum FaeMenu
	{
		NONE,
		DAILY_POWERS,
		MY_POWERS,
		FAEPOWERS,
	}
	
	public GameObject dailyPowersSubmenu;
	public GameObject myPowersSubmenu;
	public GameObject faePowersSubmenu;
	
	public GameObject myPowersButton;
	public GameObject faePowersButton;
	
	public GameObject dailyPowersButton;
	
	private GameObject currentMenu;
	
	public Transform menuRoot;
	public GameObject tabRoot;
	
	public GameObject backBtn;
	public TextProcessor titleText;
	
	public void Initialize(FaeMenu initialMenu)
	{
		OnSetMenu( initialMenu );
	}
	
	void Start()
	{	
		// Started by name, so it can also be stopped by name.
		StartCoroutine("InitializeScreenPinner");
		
		backBtn.SetActive(false);
		if (TutorialManager.Instance.hasntSeenOneOffTutorial(OneOffTutorials.FaePowersMenuTutorial))
		{
			TutorialManager.Instance.OnSpawnTutorialNoSpotlight(new Vector3(0,0,0), "The Fae Powers menu lets you review your current Fae Powers.  You can also buy additional Fae Powers, and check on those provided by your Allies.", false, "Trick", OneOffTutorials.FaePowersMenuTutorial);
		}
	}
	
	protected IEnumerator InitializeScreenPinner()
	{
		ScreenPinner myPinner = GetComponent<ScreenPinner>();
		
		if( myPinner == null )
			yield break;
		
		// The menu can exist before it is parented under a camera, so this waits frame by frame
		// until its parent has a Camera, then hands that camera to the pinner.
		while( transform.parent == null || transform.parent.GetComponent<Camera>() == null )
		{
			yield return new WaitForEndOfFrame();
		}
				
		myPinner.myCamera = transform.parent.GetComponent<Camera>();
		myPinner.updateRightNow = true;
	}
	
	private void OnSetMenu( FaeMenu submenu )
	{
		// Only one submenu exists at a time; the old one is destroyed before the new one is
		// created.
		if( currentMenu != null )
			Destroy(currentMenu);
		
		switch( submenu )
		{
			case FaeMenu.FAEPOWERS : 
				currentMenu = Instantiate(faePowersSubmenu) as GameObject; 
				
				titleText.OnSetText("MY FAE POWERS");
				break;
			case FaeMenu.DAILY_POWERS : 
				currentMenu = Instantiate(dailyPowersSubmenu) as GameObject; 
				titleText.OnSetText("BUY FAE POWERS");
				break;
			case FaeMenu.MY_POWERS : 
				currentMenu = Instantiate(myPowersSubmenu) as GameObject; 
				
				titleText.OnSetText("DAILY FAE POWERS");
				break;
		}
		
		tabRoot.SetActive(false);
		backBtn.SetActive(true);
		currentMenu.transform.parent = menuRoot;
		currentMenu.transform.localPosition = Vector3.zero;
		currentMenu.transform.localEulerAngles = Vector3.zero;
		currentMenu.transform.localScale = Vector3.one;
	}
	
	public void OnGUIButtonClicked( GUIButton b )
	{
		if( b.name == myPowersButton.name )
		{
			MenuButtonClickSound.playButtonSound();
			OnSetMenu( FaeMenu.MY_POWERS );
		}
		else if( b.name == faePowersButton.name )
		{
			MenuButtonClickSound.playButtonSound();
			OnSetMenu( FaeMenu.FAEPOWERS );
		}
		else if( dailyPowersButton != null && b.name == dailyPowersButton.name )
		{
			MenuButtonClickSound.playButtonSound();
			OnSetMenu( FaeMenu.DAILY_POWERS );
		}
		else if( b.name == "btn_close" )
		{
			MenuButtonClickSound.playButtonSound();
			Destroy(gameObject);
		}
		else if( b.name == backBtn.name )
		{
			tabRoot.SetActive(true);
			if( currentMenu != null )
				Destroy(currentMenu);
			b.OnSetUpState();
			backBtn.SetActive(false);
			titleText.OnSetText("FAE POWERS");
		}
	}
}
