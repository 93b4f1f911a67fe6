/*
 * The in-game HUD built on HUDBase: it routes GUI button clicks by button name and slides the fae
 * powers tab in and out. It also drives GameTimer for starting, pausing and resuming, and plays
 * the timer-pausing power effects. menuState and busy work as a lock on the powers tab: a toggle
 * sets busy, and WaitForMenuAnim clears it after the slide animation's length. The getters at the
 * end expose timer values under VELTAVIKData attributes.
 */
using UnityEngine;
using System.Collections;
using VELTAVIK;

public class GameHUD : HUDBase
{
    public GameTimer myTimer;
    public GameObject faePowersHUD;

    /// <summary>
    /// FindAndSeek is never assigned here; while in that state, tab clicks change nothing.
    /// </summary>
    protected enum MenuState
    {
        Down,
        Powers,
        FindAndSeek
    };

    protected MenuState menuState;
    /// <summary>
    /// True while a powers-tab slide plays; tab clicks during that time are ignored.
    /// </summary>
    protected bool busy = false;
    /// <summary>
    /// Set by TimerEndGame; once set, the back button no longer opens the exit menu.
    /// </summary>
    protected bool gameOver = false;

    public GameObject[] cheatButtons;
    public Animation screenShakeAnim;

    public bool IsPowerTab()
    {
        return (menuState == MenuState.Powers);
    }

    public virtual void OnSceneLoaded()
    {
        // A loaded scene starts with the powers tab counted as shown, so the first tab click hides
        // it.
        menuState = MenuState.Powers;
        faePowersHUD.GetComponent<FaePowerListing>().OnGameLoaded();
    }

    protected override void Awake()
    {
        // base.Awake runs first so HUDBase.Instance and the HUD camera are set before the rest.
        base.Awake();
        gameObject.AddComponent<EffectsManager>();

        if (!CheatManager.Instance.findAndSeekCheatModes)
        {
            foreach (GameObject button in cheatButtons)
            {
                Destroy(button);
            }
        }


        if (screenShakeAnim != null)
        {
            // Poses the shake animation at its first frame so the HUD starts unshaken.
            screenShakeAnim.gameObject.SampleAnimation(screenShakeAnim.clip, 0);
        }
    }
  
    /// <summary>
    /// Registers this component with UnityVeltavikPlugin.TrackObject; the VELTAVIKData getters are
    /// at the end of the class.
    /// </summary>
    void OnVeltavikInit()
    {
        UnityVeltavikPlugin.TrackObject(this);
    }

    /// <summary>
    /// Each recognised button plays the click sound before acting, even when the action is then
    /// skipped; unknown names do nothing.
    /// </summary>
    public virtual void OnGUIButtonClicked(GUIButton b)
    {

        if (b.name == "btn_pause")
        {
            MenuButtonClickSound.playButtonSound();
            OnPauseButtonClicked();
        }
        else if (b.name == "btn_back")
        {
            MenuButtonClickSound.playButtonSound();
            if (!gameOver)
            {
                OnBackButtonClicked();
            }
        }
        else if (b.name == "btn_menu")
        {
            MenuButtonClickSound.playButtonSound();
            OnMenuButtonClicked();
        }
        else if (b.name == "cheat_win")
        {
            MenuButtonClickSound.playButtonSound();
            // Calls Win on every mini-game singleton that exists, so whichever game is running
            // ends.
            if (FindAndSeekGame.Instance != null)
            {
                FindAndSeekGame.Instance.CheatWin();
            }
            if (SlidingPuzzle.Instance != null)
            {
                SlidingPuzzle.Instance.Win();
            }
            if (SafeCracking.Instance != null)
            {
                SafeCracking.Instance.Win();
            }
            if (RiddleManager.Instance != null)
            {
                RiddleManager.Instance.Win();
            }
        }
        else if (b.name == "tab_faePowers")
        {
            MenuButtonClickSound.playButtonSound();
            if (!busy)
            {
                if (menuState == MenuState.Down)
                {
                    busy = true;
                    faePowersHUD.SetActiveRecursively(true);
                    faePowersHUD.animation.Play("faePowers_in");
                    // busy stays true for the in-animation's length; with a 0.5 s clip, clicks are
                    // locked for 0.5 s.
                    StartCoroutine("WaitForMenuAnim", faePowersHUD.animation["faePowers_in"].length);

                    menuState = MenuState.Powers;
                }
                else if (menuState == MenuState.Powers)
                {
                    busy = true;
                    HideMenu();
                }
            }
        }
    }

    /// <summary>
    /// Stop then Play restarts the shake from its start even if it is already playing. The extra 5
    /// s of elapsed time take 5 s off the remaining countdown.
    /// </summary>
    private void OnSpamClickPenalty()
    {
        if (screenShakeAnim != null)
        {
            screenShakeAnim.Stop();
            screenShakeAnim.Play();
        }

        GameObject myPenaltyNotice = Instantiate(Resources.Load("Prefabs/penaltyNotice")) as GameObject;
        myPenaltyNotice.transform.position = myTimer.transform.position;
        myTimer.AdjustElapsedTime(5);
    }

    /// <summary>
    /// The out-animation plays only from Powers, but the state always ends as Down.
    /// </summary>
    protected virtual void HideMenu()
    {
        if (menuState == MenuState.Powers)
        {
            faePowersHUD.animation.Play("faePowers_out");
            StartCoroutine("WaitForMenuAnim", faePowersHUD.animation["faePowers_out"].length);
        }
        
        menuState = MenuState.Down;
    }

    protected IEnumerator WaitForMenuAnim(float duration)
    {
        yield return new WaitForSeconds(duration);
        busy = false;
    }

    public void OnUseLightningSpeed()
    {
        // The level is fixed at 1; power.parameter is the pause length in seconds.
        int level = 1;

        FaePowerSpec power = DefinitionLoader.Instance.GetFaePowerSpec("Lightning Speed", level);
        myTimer.FaePauseTimer((float)power.parameter);

        // Any earlier lightning effect is removed first, so only one is ever alive.
        EffectsManager.Instance.removeAllEffectsOfType("lightningSpeed");
        GameObject effect = EffectsManager.Instance.createNewEffect("lightningSpeed");
        effect.transform.parent = gameObject.transform;
        effect.transform.position = Vector3.zero;
        effect.GetComponent<DelayedDestroy>().Delay = (float)power.parameter;
        // Playback speed is 15/parameter: a parameter of 5 plays at 3x, so a 15-second clip would
        // end just as the pause and the DelayedDestroy delay run out.
        effect.animation[effect.animation.clip.name].speed = (float)(15.0 / power.parameter);
        
    }

    /// <summary>
    /// Same steps as OnUseLightningSpeed, with the "Time Walker" spec and effect.
    /// </summary>
    public void OnUseTimeWalker()
    {
        int level = 1;

        FaePowerSpec power = DefinitionLoader.Instance.GetFaePowerSpec("Time Walker", level);
        myTimer.FaePauseTimer((float)power.parameter);

        EffectsManager.Instance.removeAllEffectsOfType("timeWalker");
        GameObject effect = EffectsManager.Instance.createNewEffect("timeWalker");
        effect.transform.parent = gameObject.transform;
        effect.transform.position = Vector3.zero;
        effect.GetComponent<DelayedDestroy>().Delay = (float)power.parameter;
        effect.animation[effect.animation.clip.name].speed = (float)(15.0 / power.parameter);
    }

    protected void OnMenuButtonClicked()
    {
        // Stops the clock; nothing in this method restarts it.
        myTimer.StopClock();
        Instantiate(Resources.Load("Menus/OptionsMenu"));
    }
    
    protected void OnPauseButtonClicked()
    {
        // Opens the pause menu only when a find-and-seek game exists and is not complete;
        // otherwise the click does nothing.
        if (FindAndSeekGame.Instance != null && !FindAndSeekGame.Instance.isFindAndSeekComplete())
        {
            Instantiate(Resources.Load("Menus/PauseMenu"));
        }
    }

    protected void OnBackButtonClicked()
    {
        Instantiate(Resources.Load("Menus/ExitMenu"));
    }

    public void StartGameTimer(float time, GameObject sender)
    {
        // sender gets the OnTimeExpired message when the countdown runs out.
        myTimer.SetGameTime(time, sender);
        myTimer.StartClock();
    }

    /// <summary>
    /// The clock and effects are paused together, and UnpauseGameTimer resumes them together.
    /// </summary>
    public void PauseGameTimer()
    {
        myTimer.StopClock();
        EffectsManager.Instance.pauseAllEffects();
    }

    public void UnpauseGameTimer()
    {
        myTimer.StartClock();
        EffectsManager.Instance.resumeAllEffects();
    }

    /// <summary>
    /// Ends through GameTimer.OnTimeExpired, which stops and latches the timer but sends no message
    /// to the sender.
    /// </summary>
    public void TimerEndGame()
    {
        gameOver = true;
        myTimer.OnTimeExpired();
    }

    [VELTAVIKData("RemainingTime")]
    public float getRemainingTime()
    {
        // Remaining whole seconds, rounded up.
        return myTimer.GetRemainingTime();
    }

    [VELTAVIKData("ElapsedTime")]
    public float getElapsedTime()
    {
        return myTimer.GetElapsedTime();
    }

}
