/*
 * A find-and-seek power that is valid only while a find-and-seek game exists. On use it spends the
 * item, plays its sound, tells the HUD, and matches the cooldown to the "bansheeHowl" effect's
 * lifetime.
 */
using UnityEngine;

public class BansheeHowl : FaePowerButton {

    protected override void Start() {
        if (myItem == null) {
            InitializeItem(DefinitionLoader.Instance.GetItem("Banshee Howl", true));
        }
        soundEffect = Resources.Load("Sounds/Effects/Fae Powers/Banshee's Howl") as AudioClip;
        base.Start();
    }

    protected override void OnUsePower() {
       // Unlike the other find-and-seek powers, this also requires IsValidHere, which adds
       // CharacterManager's purchase check.
       if(!FindAndSeekGame.Instance.isFindAndSeekComplete() && IsValidHere()) {
            base.OnUsePower();
			SoundManager.Instance.PlayEffect(soundEffect);
			
            (HUDBase.Instance as FindSeekHUD).OnUseBansheeHowl();

            //get the exact banshee effect
            SetCooldownByEffectDelayedDestroyScript("bansheeHowl");
        }
    }

    public override bool IsContextValid() {
        if(FindAndSeekGame.Instance == null) {
            return false;
        }

        return true;
    }
}
