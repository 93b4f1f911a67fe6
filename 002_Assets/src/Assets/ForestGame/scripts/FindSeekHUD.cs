/*
 * Runs the heads-up display for the find-and-seek scenes. It manages two slide-out menus, a find
 * list and a fae powers list, whose state is kept in the inherited menuState and busy fields. It
 * also handles a magnifier toggle, an optional dark-mode flashlight, and the handlers that apply
 * each fae power. On scene load it instantiates the find menu if a game already exists; a polling
 * coroutine then waits for FindAndSeekGame to finish loading, creates the flashlight and plays
 * whichever scripted tutorial matches the current TutorialManager step. Tab and magnifier clicks
 * come through OnGUIButtonClicked and are ignored while busy is set. Each OnUse handler reads the
 * power's level, looks up its spec and uses spec.parameter as a count, a duration or a highlight
 * value.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

/// <summary>
/// HUD subclass for find-and-seek levels, adding a find tab and a magnifier beside the fae powers
/// tab that GameHUD already provides through faePowersHUD.
/// </summary>
public class FindSeekHUD : GameHUD
{
    //begin external pointers
    public GameHUDComponent findAndSeekMenu;
    //end external pointers

    private GameHUDComponent currentHUDComponent;
    /// <summary>
    /// Created only in dark mode by SetupFlashlight. While it is null, the light-based powers and
    /// DelayedTutorialTwelve do nothing, and Pause and Play skip their work.
    /// </summary>
    private Flashlight myFlashlight;
    /// <summary>
    /// Menu root that plays the findSeek_in and findSeek_out clips. The tutorial code and the power
    /// handlers also pose it directly with SampleAnimation.
    /// </summary>
    public GameObject findAndSeekHUD;

    /// <summary>
    /// Non-null exactly while the magnifier is switched on; the btn_magnifier click creates it and
    /// destroys it.
    /// </summary>
    private GameObject magnifier;
    public GameObject magnifierPrefab;
    /// <summary>
    /// These two indicators are hidden while the magnifier exists and shown again when it is
    /// destroyed. Which one is toggled depends on which tab is open at that moment.
    /// </summary>
    public GameObject redLightFae;
    public GameObject redLightFind;


    /// <summary>
    /// True when the find menu is the open tab. It is false both when the powers tab is open and
    /// when the menu is down.
    /// </summary>
    public bool IsFindTab()
    {
        return menuState == MenuState.FindAndSeek;
    }

    /// <summary>
    /// Always hides the powers menu. The slide-in clip only plays when the menu was fully down; if
    /// the powers tab was open, the state simply switches with no animation.
    /// </summary>
    public void SwitchToFindTab()
    {
        if (faePowersHUD != null)
        {
            faePowersHUD.SetActiveRecursively(false);
        }
        if (menuState == MenuState.Down)
        {
            // busy blocks tab and magnifier clicks in OnGUIButtonClicked for as long as it stays
            // set, and WaitForMenuAnim is started with the clip's length.
            busy = true;
            findAndSeekHUD.animation.Play("findSeek_in");
            StartCoroutine("WaitForMenuAnim", findAndSeekHUD.animation["findSeek_in"].length);
        }
        menuState = MenuState.FindAndSeek;
    }

    /// <summary>
    /// Chooses the starting tab: the find tab when a game object already exists, and the powers tab
    /// otherwise. It then starts the setup poll, which runs no matter which branch was taken.
    /// </summary>
    public override void OnSceneLoaded()
    {
        
        if (FindAndSeekGame.Instance != null)
        {
            menuState = MenuState.FindAndSeek;
            // Instantiates the find menu prefab and records it as currentHUDComponent. The Dream
            // Visions and Clairvoyance handlers cast that field, so they rely on this call having
            // run.
            AddFindAndSeekHUDComponent();
        }
        else
        {
            menuState = MenuState.Powers;
        }
        if (TutorialManager.Instance.CurrentTutorialStep == TutorialStep.NinthFlashlightBlocker)
        {
            // For this tutorial step, a second coroutine runs alongside the poll and takes over
            // once the step moves on to NinthWolfSenseBlocker.
            StartCoroutine("DelayedTutorialTwelve");
        }
        StartCoroutine(PollForGameSetup());
    }

    /// <summary>
    /// Waits in 0.1 s steps until a game exists and reports that it has finished loading. After
    /// that it sets up the flashlight and runs, in order, each tutorial block whose step matches
    /// TutorialManager.CurrentTutorialStep. Many blocks wait for a popup to appear and then for all
    /// popups to close, so one block can advance the step before the next block checks it.
    /// </summary>
    private IEnumerator PollForGameSetup()
    {
        while (FindAndSeekGame.Instance == null)
        {
            yield return new WaitForSeconds(0.1f);
        }
        while (!FindAndSeekGame.Instance.IsFinishedLoading())
        {
            yield return new WaitForSeconds(0.1f);
        }
        
        SetupFlashlight();
        //Set the popup menu to the room in the game that is open
        //but don't activate any of the buttons or hide anything;
        //this is so that the reset button will get the right number
        //but everything is still off
        if (faePowersHUD != null)
        {
            // Gives the powers listing its game-loaded call while it is still hidden. When a game
            // exists, the listing is switched off right afterwards.
            faePowersHUD.GetComponent<FaePowerListing>().OnGameLoaded();
            if (FindAndSeekGame.Instance != null)
            {
                faePowersHUD.SetActiveRecursively(false);
            }
        }
        
        yield return null; // wait another frame for animations to work
        
        
        // Clock tutorial, only in the fireplace scene. It points at the timer, then asks for a
        // zoom-in gesture, then a zoom-out gesture, and finally points at the magnifier button,
        // waiting for each popup to be dismissed before the next one.
        if (TutorialManager.Instance.CurrentTutorialStep == TutorialStep.SecondClock && 
            FindAndSeekGame.Instance.GetLocationName() == "Dal Riata-Fireplace")
        {
            // The GUI is switched off, and the camera is reset to its default view so that the
            // timer position used for the pointer matches what is on screen.
            GUIController.Instance.IsActive = false;
            if (CameraZoomer.Instance != null)
            {
                CameraZoomer.Instance.InstantReset();
            }
            TutorialManager.Instance.OnSpawnTutorial(
                GameObject.Find("timerBG").transform.position,
                new Vector3(1.5f, 0.5f, 1f),
                0f,
                20f,
                new Vector3(0f, 0f, 0f),
                "You have 5:00 minutes to find all of the objects in this location.  This timer keeps track of your time remaining.",
                true, true, false, OneOffTutorials.NoOneOffTutorial, "Trick");
            
            // The short pause gives the tutorial popup time to register before the loop below
            // starts waiting for it to appear.
            yield return new WaitForSeconds(0.2f);
            
            while (!PopupManager.Instance.HasPopups())
            {
                yield return new WaitForEndOfFrame();    
            }
            while(PopupManager.Instance.HasPopups())
            {
                yield return new WaitForEndOfFrame();
            }
            
            TutorialManager.Instance.OnSpawnTutorialZoomIn(
                Vector3.zero,
                "Use a spread gesture to zoom in.",
                true, "Trick");
            // The GUI is kept off while the zoom popup is up, and the scrolling override is set so
            // the pinch and spread gestures still reach the camera.
            GUIController.Instance.IsActive = false;
            CameraZoomer.Instance.allowScrollingOverride = true;
            yield return new WaitForSeconds(0.2f);
            
            while (!PopupManager.Instance.HasPopups())
            {
                yield return new WaitForEndOfFrame();    
            }
            while (PopupManager.Instance.HasPopups())
            {
                yield return new WaitForEndOfFrame();
            }
            
            TutorialManager.Instance.OnSpawnTutorialZoomOut(
                Vector3.zero,
                "Use a pinch gesture to zoom out again.",
                true);
            GUIController.Instance.IsActive = false;
            CameraZoomer.Instance.allowScrollingOverride = true;
            
            yield return new WaitForSeconds(0.2f);

            while (!PopupManager.Instance.HasPopups())
            {
                yield return new WaitForEndOfFrame();
            }
            while (PopupManager.Instance.HasPopups())
            {
                yield return new WaitForEndOfFrame();
            }
            
            
            
            // Restores input and shows the find menu posed at the first frame of its out clip with
            // no animation playing, so the magnifier button is in place for the last pointer.
            GUIController.Instance.IsActive = true;
            CameraZoomer.Instance.allowScrollingOverride = false;
            findAndSeekHUD.SetActiveRecursively(true);
            findAndSeekHUD.animation.Stop();
            findAndSeekHUD.SampleAnimation(findAndSeekHUD.animation["findSeek_out"].clip, 0.0f);
            menuState = MenuState.FindAndSeek;
            
            TutorialManager.Instance.OnSpawnTutorial(
                GameObject.Find("btn_magnifier").transform.position,
                Vector3.one,
                0f,
                30f,
                new Vector3(0f, 0f, 0f),
                "As an alternative to zooming, you can use the Magnifier.  Tap here to activate it, and tap again to turn it off.",
                true, false, false, OneOffTutorials.NoOneOffTutorial, "Trick");
        }
        
        // Tab tutorial: it points at the powers tab's collider centre, rotated 180 degrees with
        // the box raised 100 units, then waits until all popups close.
        if (TutorialManager.Instance.CurrentTutorialStep == TutorialStep.ThirdChangeTabs)
        {
            if (CameraZoomer.Instance != null)
            {
                CameraZoomer.Instance.InstantReset();
            }

            TutorialManager.Instance.OnSpawnTutorial(
                GameObject.Find("tab_faePowers").collider.bounds.center,
                new Vector3(1.5f, 0.5f, 1f),
                180f,
                0f,
                new Vector3(0f, 100f, 0f),
                "It's time to show off your Fae Powers.  Tap on this tab to switch to the Fae Powers menu.",
                true, false, false, OneOffTutorials.NoOneOffTutorial, "Trick"
            );
            yield return new WaitForSeconds(0.1f);
            while(PopupManager.Instance.HasPopups())
            {
                yield return new WaitForEndOfFrame();
            }
        }
        yield return new WaitForEndOfFrame();
        // Dream Visions tutorial. If the powers menu is not open, it is opened instantly without
        // animation so that the button positions are valid.
        if (TutorialManager.Instance.CurrentTutorialStep == TutorialStep.ThirdUsePower)
        {
            Debug.Log("Showing Fae Power Tutorial");
            if (menuState != MenuState.Powers)
            {
                faePowersHUD.SetActiveRecursively(true);
                faePowersHUD.SampleAnimation(faePowersHUD.animation["faePowers_out"].clip, 0.0f);
                menuState = MenuState.Powers;
            }

            if (faePowersHUD != null)
            {

                // Each button is polled frame by frame until it has an item. The matching button's
                // position is recorded, its scroll indicator is hidden and its buy collider is
                // disabled. If no button matches, the pointer goes to Vector3.zero.
                FaePowerButton[] powerButtons = faePowersHUD.GetComponentsInChildren<FaePowerButton>();
                Vector3 buttonPosition = Vector3.zero; 
                foreach (FaePowerButton button in powerButtons)
                {
                    while (button.myItem == null)
                    {
                        yield return null;
                    }
                    if (button.myItem.name == "Dream Visions")
                    {
                        buttonPosition = button.transform.position;
                        button.transform.parent.parent.GetComponent<Scroller>().scrollIndicator.gameObject.SetActive(false);
                        button.transform.Find("buy").collider.enabled = false;
                        break;
                    }
                }
                TutorialManager.Instance.OnSpawnTutorial(
                    buttonPosition,
                    Vector3.one,
                    180f,
                    0f,
                    new Vector3(0f, 150f, 0f),
                    "When you use your Dream Visions Fae Power, it will reveal the location of a random item or two in the current scene.  Use Dream Visions now to impress Kenzi",
                    true, false, false, OneOffTutorials.NoOneOffTutorial, "Trick");    
            }
            while (!PopupManager.Instance.HasPopups())
            {
                yield return new WaitForEndOfFrame();    
            }
            while (PopupManager.Instance.HasPopups())
            {
                yield return new WaitForEndOfFrame();
            }
        }
        yield return new WaitForSeconds(0.2f);
        // Recharge tutorial. It waits until Dream Visions has revealed its items, then points at
        // the same button again.
        if (TutorialManager.Instance.CurrentTutorialStep == TutorialStep.ThirdBuyButton)
        {
            // Waits for found items to reach the power level, capped at one less than the number
            // of items to find. For example, level 2 with 10 items gives min(2, 9) = 2. The wait
            // is limited to 50 checks of 0.1 s, so about 5 seconds at most.
            int cutoff = Mathf.Min(
                CharacterManager.Instance.GetFaePowerLevel("Dream Visions"),
                FindAndSeekGame.Instance.GetNumItemsToFind() - 1);
            
            //defensive programming
            int killSwitch = 50;
            while (FindAndSeekGame.Instance.GetNumFoundItems() < cutoff && killSwitch-- > 0)
            {
                yield return new WaitForSeconds(0.1f);
            }
            // The GUI is switched off and the coroutine waits a second before opening the powers
            // menu and spawning the pointer.
            GUIController.Instance.IsActive = false;
            yield return new WaitForSeconds(1f);
            if (menuState != MenuState.Powers)
            {
                faePowersHUD.SetActiveRecursively(true);
                faePowersHUD.SampleAnimation(faePowersHUD.animation["faePowers_out"].clip, 0.0f);
                menuState = MenuState.Powers;
            }

            if (faePowersHUD != null)
            {
                FaePowerButton[] powerButtons = faePowersHUD.GetComponentsInChildren<FaePowerButton>();
                Vector3 buttonPosition = Vector3.zero; 
                foreach (FaePowerButton button in powerButtons)
                {
                    while (button.myItem == null)
                    {
                        yield return null;
                    }
                    if (button.myItem.name == "Dream Visions")
                    {
                        buttonPosition = button.transform.position;
                        button.transform.parent.parent.GetComponent<Scroller>().scrollIndicator.gameObject.SetActive(false);
                        button.transform.Find("buy").collider.enabled = false;
                        break;
                    }
                }
                TutorialManager.Instance.OnSpawnTutorial(
                    buttonPosition,
                    Vector3.one,
                    180f,
                    0f,
                    new Vector3(0f, 150f, 0f),
                    "If you run out of Fae Powers, you can simply tap on the button again if you want to recharge them.",
                    true, false, false, OneOffTutorials.NoOneOffTutorial, "Trick");    
            }
            yield return new WaitForSeconds(0.1f);
            while (PopupManager.Instance.HasPopups())
            {
                yield return new WaitForEndOfFrame();
            }
            
        }
        yield return new WaitForEndOfFrame();
        // Buy-window tutorial. It waits for a popup to open, then searches the scene for a
        // BuyItemPopup; if there is none, the coroutine ends here.
        if (TutorialManager.Instance.CurrentTutorialStep == TutorialStep.ThirdBuyWindow)
        {
            while (!PopupManager.Instance.HasPopups())
            {
                yield return new WaitForEndOfFrame();
            }
            GUIController.Instance.IsActive = false;
            yield return new WaitForSeconds(0.5f);
            BuyItemPopup bip = FindObjectOfType(typeof(BuyItemPopup)) as BuyItemPopup;
            if (bip ==  null)
            {
                yield break;
            }
            
            GameObject popup = bip.gameObject;
            Transform trans = popup.transform.Find("PowerItemBuy_root/btn_buy");
            // The buy button is drawn by the popup's camera, so its position is converted to
            // screen space through that camera and then back into HUD-camera world space, where
            // the tutorial pointer is placed.
            Vector3 pos = HUDBase.Instance.HUDCamera.ScreenToWorldPoint(PopupManager.Instance.GetActivePopupCamera().WorldToScreenPoint(trans.position));
            
            TutorialManager.Instance.OnSpawnTutorial(
                pos,
                new Vector3(1.5f, 0.5f, 1f),
                0f,
                0f,
                new Vector3(200f, -125f, 0f),
                "Your Fae Powers will recharge slowly on their own, or you can regain them right now for a small fee.  Tap here to recharge your Dream Visions power.",
                true, false, false, OneOffTutorials.NoOneOffTutorial, "Trick");    
            
            yield return new WaitForSeconds(0.1f);
            
            while (PopupManager.Instance.HasPopups())
            {
                yield return new WaitForEndOfFrame();
            }
            
            
        }
        
        // Dark-mode tutorial, only in the lounge scene. It places the flashlight on a random
        // target object, lowers the menu and points at that object.
        if (TutorialManager.Instance.CurrentTutorialStep == TutorialStep.NinthFlashlightBlocker &&
        Application.loadedLevelName == "Dal Riata-Lounge")
        {

            if (CameraZoomer.Instance != null)
            {
                CameraZoomer.Instance.InstantReset();
            }
            
            
            
            Vector3 tutorialPos = FindAndSeekGame.Instance.FindAndSeekHUDComponent.GetRandomFindAndSeekObject().transform.position;
            
            
            Camera cam = Camera.main;
            Vector3 scrnPos = cam.WorldToScreenPoint(tutorialPos);
            // The tutorial box sits on the half of the screen away from the item, and the arrow
            // faces the item. For example, on a 1024x768 screen an item at (300, 500) is in the
            // top half (500 > 384), giving box y = -100, and in the left half (300 < 512), giving
            // an arrow rotation of 180.
            Vector3 boxPos = new Vector3(0,0,1500);
            Vector3 flashlightPos = scrnPos;
            float width = cam.GetScreenWidth();
            float height = cam.GetScreenHeight();
            if (scrnPos.y > (height/2f))
            {
                //item is in top half of screen, so put tutorial box in the bottom
                boxPos.y = -100f;
                flashlightPos.y = cam.ScreenToWorldPoint(new Vector3(0, height/4f, 0)).y;
            }
            else
            {
                //item is in bottom half of screen, so put tutorial box in the top
                boxPos.y = 300f;
                flashlightPos.y =cam.ScreenToWorldPoint(new Vector3(0, (6f * height)/4f, 0)).y;
            }
            float arrowRot;
            if (scrnPos.x < (width/2))
            {
                //item is on left half of screen, so put flashlight on right side
                flashlightPos.x = cam.ScreenToWorldPoint(new Vector3((6f * width)/4f, 0, 0)).x;
                arrowRot = 180;
            }
            else
            {
                //item is on right half of screen, so put flashlight on left side
                flashlightPos.x = cam.ScreenToWorldPoint(new Vector3(width/4f, 0, 0)).x;
                arrowRot = 0;
            }
            // Moving the light onto the item makes it visible before the pointer asks the player
            // to tap it.
            myFlashlight.transform.position = tutorialPos;
            HideMenu();
            TutorialManager.Instance.OnSpawnTutorial(
                tutorialPos,
                1.5f * Vector3.one,
                arrowRot,
                0f,
                boxPos,
                "In dark mode, you will have to drag your spotlight around to find objects.  Tap here to find an object",
                true, false, false, OneOffTutorials.NoOneOffTutorial, "Trick");
            
        }
        
    }

    /// <summary>
    /// Only in dark mode, it loads the Flashlight prefab from Resources and binds it to the HUD
    /// camera at a depth of -300.
    /// </summary>
    private void SetupFlashlight()
    {
        if (FindAndSeekGame.Instance.IsDarkMode())
        {
            myFlashlight = Instantiate(Resources.Load("Prefabs/Flashlight", typeof(Flashlight))) as Flashlight;
            myFlashlight.myCamera = HUDCamera;
            myFlashlight.depthFromCamera = -300f;
        }
    }

    /// <summary>
    /// First gives the player at least one Wolf Sense by adding one unit at a time until the
    /// quantity reaches 1. It then polls every 0.2 s until the tutorial reaches
    /// NinthWolfSenseBlocker.
    /// </summary>
    private IEnumerator DelayedTutorialTwelve()
    {
        Item wolfSense = DefinitionLoader.Instance.GetItem("Wolf Sense", true);
        while (InventoryManager.Instance.GetQuantityOfItem(wolfSense) < 1)
        {
            InventoryManager.Instance.AddItem(wolfSense, 1, false);
        }
        
        while (TutorialManager.Instance.CurrentTutorialStep != TutorialStep.NinthWolfSenseBlocker)
        {
            yield return new WaitForSeconds(0.2f);
        }
        // When the level has no flashlight, the rest of the Wolf Sense tutorial is skipped.
        if (myFlashlight == null)
        {
            yield break;
        }
        myFlashlight.blocker.enabled = true;
            
        if (CameraZoomer.Instance != null)
        {
            CameraZoomer.Instance.InstantReset();
        }
            
        // The powers menu is switched on and marked open with no animation, so the button
        // positions read below are its current ones.
        faePowersHUD.SetActiveRecursively(true);
        menuState = MenuState.Powers;
            
        FaePowerButton[] powerButtons = faePowersHUD.GetComponentsInChildren<FaePowerButton>();
        Vector3 buttonPosition = Vector3.zero; 
        foreach (FaePowerButton button in powerButtons)
        {
            while (button.myItem == null)
            {
                yield return null;
            }
            if (button.myItem.name == "Wolf Sense")
            {
                buttonPosition = button.transform.position;
                button.transform.parent.parent.GetComponent<Scroller>().scrollIndicator.gameObject.SetActive(false);
                // Besides hiding the indicator, the whole Scroller is disabled here so the Wolf
                // Sense button cannot scroll out from under the pointer.
                button.transform.parent.parent.GetComponent<Scroller>().enabled = false;
                break;
            }
        }
        // The light is moved onto the button so that the player can see it in the dark room.
        myFlashlight.transform.position = buttonPosition;
        TutorialManager.Instance.OnSpawnTutorial(
            buttonPosition,
            Vector3.one,
            180f,
            0f,
            new Vector3(0f, 150f, 0f),
            "Dyson's fae power will help you search in this dark room.",
            true, false, false, OneOffTutorials.NoOneOffTutorial, "Trick"); 
    }

    /// <summary>
    /// Handles clicks by name. The three cheat buttons forward to the game only when a game exists.
    /// The two tabs and the magnifier do nothing while busy is set. Any other name goes to the base
    /// handler.
    /// </summary>
    public override void OnGUIButtonClicked(GUIButton b)
    {
        if (b.name == "cheat_allItems")
        {
            MenuButtonClickSound.playButtonSound();
            if (FindAndSeekGame.Instance != null)
            {
                FindAndSeekGame.Instance.ToggleAllItems();
            }
        }
        else if (b.name == "cheat_toggleBG")
        {
            MenuButtonClickSound.playButtonSound();
            if (FindAndSeekGame.Instance != null)
            {
                FindAndSeekGame.Instance.ToggleBGFade();
            }
                    
        }
        else if (b.name == "cheat_randomize")
        {
            MenuButtonClickSound.playButtonSound();
            if (FindAndSeekGame.Instance != null)
            {
                FindAndSeekGame.Instance.RandomizeItems();
            }
        }
        else if (b.name == "tab_faePowers")
        {
            if (busy)
            {
                return;
            }
            MenuButtonClickSound.playButtonSound();
            // Powers tab. When the menu is down it slides the powers menu in. When powers is
            // already open it lowers the menu. When the find tab is open it clears any tutorial
            // and swaps to the powers menu instantly.
            if (menuState == MenuState.Down)
            {
                busy = true;
                faePowersHUD.SetActiveRecursively(true);
                // While the magnifier is on, the powers menu's indicator is kept hidden to match
                // the menu being shown.
                if (magnifier != null)
                {
                    redLightFae.SetActive(false);
                }
                faePowersHUD.animation.Play("faePowers_in");
                StartCoroutine("WaitForMenuAnim", faePowersHUD.animation["faePowers_in"].length);
                menuState = MenuState.Powers;
            }
            else if (menuState == MenuState.Powers)
            {
                busy = true;
                HideMenu();
            }
            else if (menuState == MenuState.FindAndSeek)
            {
                TutorialManager.Instance.OnClearTutorial();
                faePowersHUD.SetActiveRecursively(true);
                if (magnifier != null)
                {
                    redLightFae.SetActive(false);
                }
                faePowersHUD.SampleAnimation(faePowersHUD.animation["faePowers_out"].clip, 0.0f);
                menuState = MenuState.Powers;
            }
        }
        else if (b.name == "tab_findSeek")
        {
            if (busy)
            {
                return;
            }
            MenuButtonClickSound.playButtonSound();
            // Find tab. It mirrors the powers tab: slide in from down, lower the menu if find is
            // already open, or swap instantly from powers by posing the find menu at the first
            // frame of its out clip.
            if (menuState == MenuState.Down)
            {
                busy = true;
                if (faePowersHUD != null)
                {
                    faePowersHUD.SetActiveRecursively(false);
                }
                if (magnifier != null)
                {
                    redLightFind.SetActive(false);
                }
                findAndSeekHUD.animation.Play("findSeek_in");
                StartCoroutine("WaitForMenuAnim", findAndSeekHUD.animation["findSeek_in"].length);
                menuState = MenuState.FindAndSeek;
            }
            else if (menuState == MenuState.FindAndSeek)
            {
                busy = true;
                HideMenu();
            }
            else if (menuState == MenuState.Powers)
            {
                faePowersHUD.SetActiveRecursively(false);
                if (magnifier != null)
                {
                    redLightFind.SetActive(false);
                }
                findAndSeekHUD.SampleAnimation(findAndSeekHUD.animation["findSeek_out"].clip, 0.0f);
                menuState = MenuState.FindAndSeek;
            }
        }
        else if (b.name == "btn_magnifier")
        {
            if (busy)
            {
                return;
            }
            MenuButtonClickSound.playButtonSound();
            TutorialManager.Instance.OnClearTutorial();
            // The first click resets and disables camera zooming and spawns the magnifier. The
            // next click destroys it and turns zooming back on. Each click toggles the red
            // indicator of whichever tab is open.
            if (magnifier == null)
            {
                CameraZoomer.Instance.InstantReset();
                CameraZoomer.Instance.enabled = false;
                magnifier = (GameObject)Instantiate( magnifierPrefab );
                if (menuState == MenuState.FindAndSeek)
                {
                    redLightFind.SetActive(false);
                }
                else
                {
                    redLightFae.SetActive(false);
                }
            }
            else
            {
                Destroy( magnifier );
                CameraZoomer.Instance.enabled = true;
                if (menuState == MenuState.FindAndSeek)
                {
                    redLightFind.SetActive(true);
                }
                else
                {
                    redLightFae.SetActive(true);
                }
            }
        }
        else
        {
            base.OnGUIButtonClicked(b);
        }
        
    }

    /// <summary>
    /// Plays the out clip for whatever is open and always leaves menuState Down, even if it was
    /// already Down. From powers, both menus play their out clips, and the wait uses the powers
    /// clip length.
    /// </summary>
    protected override void HideMenu()
    {
        if (menuState == MenuState.Powers)
        {
            if (null != faePowersHUD)
            {
                faePowersHUD.animation.Play("faePowers_out");
            }
            if (null != findAndSeekHUD)
            {
                findAndSeekHUD.animation.Play("findSeek_out");
            }
            StartCoroutine("WaitForMenuAnim", faePowersHUD.animation["faePowers_out"].length);
        }
        else if (menuState == MenuState.FindAndSeek)
        {
            if (null != findAndSeekHUD)
            {
                findAndSeekHUD.animation.Play("findSeek_out");
                StartCoroutine("WaitForMenuAnim", findAndSeekHUD.animation["findSeek_out"].length);
            }
        }
        menuState = MenuState.Down;
    }

    /// <summary>
    /// Forwards straight to the game's WinByPower with no further check.
    /// </summary>
    public void OnUseManipulationsOfTheMind()
    {
        FindAndSeekGame.Instance.WinByPower();
    }

    /// <summary>
    /// Clears any tutorial, removes earlier Dream Visions halos and places one new halo on each
    /// random target object. The count comes from spec.parameter truncated to an int, so a
    /// parameter of 2.0 marks two objects. The cast requires currentHUDComponent to be set by
    /// AddFindAndSeekHUDComponent.
    /// </summary>
    public void OnUseDreamVisions()
    {
        TutorialManager.Instance.OnClearTutorial();
        
            int beautyLevel = CharacterManager.Instance.GetFaePowerLevel("Dream Visions");
            FaePowerSpec spec = DefinitionLoader.Instance.GetFaePowerSpec("Dream Visions", beautyLevel);
            //remove any previous visions if they exist
            EffectsManager.Instance.removeAllEffectsOfType("dreamVisions");
            List<SceneObject> list = ((FindAndSeekHUDComponent)currentHUDComponent).GetRandomFindAndSeekObjectList((int)spec.parameter);
            
            foreach (SceneObject item in list)
            {
                GameObject halo = EffectsManager.Instance.createNewEffect("dreamVisions");
                halo.transform.position = item.gameObject.transform.position;
            }
    }
    /// <summary>
    /// Works like Dream Visions but with Clairvoyance's level, spec and effect type, and without
    /// clearing the tutorial.
    /// </summary>
    public void OnUseClairvoyance()
    {
        int beautyLevel = CharacterManager.Instance.GetFaePowerLevel("Clairvoyance");
        FaePowerSpec spec = DefinitionLoader.Instance.GetFaePowerSpec("Clairvoyance", beautyLevel);
        //remove any previous visions if they exist
        EffectsManager.Instance.removeAllEffectsOfType("clairvoyance");
        List<SceneObject> list = ((FindAndSeekHUDComponent)currentHUDComponent).GetRandomFindAndSeekObjectList((int)spec.parameter);
            
        foreach (SceneObject item in list)
        {
            GameObject halo = EffectsManager.Instance.createNewEffect("clairvoyance");
            halo.transform.position = item.gameObject.transform.position;
        }
    }

    /// <summary>
    /// Closes the powers menu and shows the find menu without animation. It then places a halo on
    /// spec.parameter random objects and calls grabObject on each one. The objects come from the
    /// game's own HUD component, not from currentHUDComponent.
    /// </summary>
    public void OnUseBansheeHowl()
    {
        int bansheeHowlLevel = CharacterManager.Instance.GetFaePowerLevel("Banshee Howl");
        FaePowerSpec spec = DefinitionLoader.Instance.GetFaePowerSpec("Banshee Howl", bansheeHowlLevel);
        
        faePowersHUD.SetActiveRecursively(false);
        findAndSeekHUD.SampleAnimation(findAndSeekHUD.animation["findSeek_out"].clip, 0.0f);
        menuState = MenuState.FindAndSeek;
        
        EffectsManager.Instance.removeAllEffectsOfType("bansheeHowl");
        
        List<SceneObject> list = FindAndSeekGame.Instance.FindAndSeekHUDComponent.GetRandomFindAndSeekObjectList((int)spec.parameter);
        
        foreach (SceneObject item in list)
        {
            GameObject halo = EffectsManager.Instance.createNewEffect("bansheeHowl");
            halo.transform.position = item.transform.position;
            item.grabObject();
        }
        
    }
    
    /// <summary>
    /// Same flow as Banshee Howl but with the Siren's Song level, spec and effect name.
    /// </summary>
    public void OnUseSirenSong()
    {
        int lvl = CharacterManager.Instance.GetFaePowerLevel("Siren's Song");
        FaePowerSpec spec = DefinitionLoader.Instance.GetFaePowerSpec("Siren's Song", lvl);
        
        faePowersHUD.SetActiveRecursively(false);
        findAndSeekHUD.SampleAnimation(findAndSeekHUD.animation["findSeek_out"].clip, 0.0f);
        menuState = MenuState.FindAndSeek;
        
        EffectsManager.Instance.removeAllEffectsOfType("sirenSong");
        
        List<SceneObject> list = FindAndSeekGame.Instance.FindAndSeekHUDComponent.GetRandomFindAndSeekObjectList((int)spec.parameter);
        
        foreach (SceneObject item in list)
        {
            GameObject halo = EffectsManager.Instance.createNewEffect("sirenSong");
            halo.transform.position = item.transform.position;
            item.grabObject();
        }
        
    }
    
    /// <summary>
    /// Passes the spec parameter as a float to the game's HighlightItems, tagged with the
    /// sixthSense effect name.
    /// </summary>
    public void OnUseSixthSense()
    {
        int sixthSenseLevel = CharacterManager.Instance.GetFaePowerLevel("Sixth Sense");
        FaePowerSpec spec = DefinitionLoader.Instance.GetFaePowerSpec("Sixth Sense", sixthSenseLevel);
        FindAndSeekGame.Instance.HighlightItems((float)spec.parameter, "sixthSense");
    }
    
    /// <summary>
    /// Same as Sixth Sense but with the Cat's Eyes spec and the catsEye effect name.
    /// </summary>
    public void OnUseCatsEye()
    {
        int catsEyeLevel = CharacterManager.Instance.GetFaePowerLevel("Cat's Eyes");
        FaePowerSpec spec = DefinitionLoader.Instance.GetFaePowerSpec("Cat's Eyes", catsEyeLevel);
        FindAndSeekGame.Instance.HighlightItems((float)spec.parameter, "catsEye");
    }

    /// <summary>
    /// Clears the tutorial, then, only when a flashlight exists, scales the light with a limit of 2
    /// for spec.parameter seconds.
    /// </summary>
    public void OnUseWolfSense()
    {
        float flashLimit = 2f;
        TutorialManager.Instance.OnClearTutorial();
        if (myFlashlight != null)
        {
            int wolfSenseLevel = CharacterManager.Instance.GetFaePowerLevel("Wolf Sense");
            FaePowerSpec spec = DefinitionLoader.Instance.GetFaePowerSpec("Wolf Sense", wolfSenseLevel);
            Debug.Log("Running wolf sense effect for " + spec.parameter + " seconds.");
            myFlashlight.FaePowerScaleLight(flashLimit, (float)spec.parameter, "wolfSense_Android");
        }
    }
    
    /// <summary>
    /// Works like Wolf Sense using Owl's Vision's spec, without clearing the tutorial.
    /// </summary>
    public void OnUseOwlVision()
    {
        float flashLimit = 2f;
        if (myFlashlight != null)
        {
            int owlVisionLevel = CharacterManager.Instance.GetFaePowerLevel("Owl's Vision");
            FaePowerSpec spec = DefinitionLoader.Instance.GetFaePowerSpec("Owl's Vision", owlVisionLevel);
            myFlashlight.FaePowerScaleLight(flashLimit, (float)spec.parameter, "owlVision_Android");
        }
    }
    
    /// <summary>
    /// With a flashlight present, it first removes all three variants of the light effect and then
    /// creates a fresh one. That effect is parented to this HUD, placed at the origin, and its
    /// DelayedDestroy delay is set to spec.parameter before it is handed to the flashlight.
    /// </summary>
    public void OnUseFlashOfLight()
    {
        if (myFlashlight != null)
        {
            int flashOfLightLevel = CharacterManager.Instance.GetFaePowerLevel("Flash of Light");
            FaePowerSpec spec = DefinitionLoader.Instance.GetFaePowerSpec("Flash of Light", flashOfLightLevel);
            EffectsManager.Instance.removeAllEffectsOfType("flashofLight");
            EffectsManager.Instance.removeAllEffectsOfType("flashofLight_iPad1");
            EffectsManager.Instance.removeAllEffectsOfType("flashofLight_Android");
            GameObject go = EffectsManager.Instance.createNewEffect("flashofLight_Android");
            go.transform.parent = this.gameObject.transform;
            go.transform.position = Vector3.zero;
            go.GetComponent<DelayedDestroy>().Delay = (float)spec.parameter;
            myFlashlight.FaePowerLightRoom(go);
        }
    }
    /// <summary>
    /// Same flow as Flash of Light, using the Will o' Wisp spec and the willoWisps effect variants.
    /// </summary>
    public void OnUseWillOWisp()
    {
        if (myFlashlight != null)
        {
            int willOWispLevel = CharacterManager.Instance.GetFaePowerLevel("Will o' Wisp");
            {
                FaePowerSpec spec = DefinitionLoader.Instance.GetFaePowerSpec("Will o' Wisp", willOWispLevel);
                EffectsManager.Instance.removeAllEffectsOfType("willoWisps");
                EffectsManager.Instance.removeAllEffectsOfType("willoWisps_iPad1");
                EffectsManager.Instance.removeAllEffectsOfType("willoWisps_Android");
                GameObject go = EffectsManager.Instance.createNewEffect("willoWisps_Android");
                go.transform.parent = this.gameObject.transform;
                go.transform.position = Vector3.zero;
                go.GetComponent<DelayedDestroy>().Delay = (float)spec.parameter;
                myFlashlight.FaePowerLightRoom(go);
            }
        }
    }

    /// <summary>
    /// Returns null until AddFindAndSeekHUDComponent has run.
    /// </summary>
    public GameHUDComponent GetCurrentHUDComponent()
    {
        return currentHUDComponent;
    }

    /// <summary>
    /// Clones the findAndSeekMenu object and mounts the copy in the scene.
    /// </summary>
    public void AddFindAndSeekHUDComponent()
    {
        GameObject findAndSeekMenuInstance = (GameObject)Instantiate( findAndSeekMenu.gameObject );
        AddHUDComponent(findAndSeekMenuInstance);
    }

    /// <summary>
    /// Stores the clone's GameHUDComponent as the current one and parents it at the local origin
    /// under the scene object named gameMount, which must exist.
    /// </summary>
    private void AddHUDComponent(GameObject hudComponent)
    {
        currentHUDComponent= hudComponent.GetComponent<GameHUDComponent>();
        
        Transform tr = hudComponent.transform;
        GameObject gameMount = GameObject.Find("gameMount");
        tr.parent = gameMount.transform;
        tr.localPosition = Vector3.zero;
    }

    /// <summary>
    /// Sets Paused on every DelayedDestroy found under the flashlight's transform; Play clears the
    /// same flag again.
    /// </summary>
    public void Pause()
    {
        if (myFlashlight != null)
        {
            foreach (DelayedDestroy d in myFlashlight.transform.GetComponentsInChildren<DelayedDestroy>())
            {
                d.Paused = true;
            }
        }
    }

    public void Play()
    {
        if (myFlashlight != null)
        {
            foreach (DelayedDestroy d in myFlashlight.transform.GetComponentsInChildren<DelayedDestroy>())
            {
                d.Paused = false;
            }
        }
    }
}
