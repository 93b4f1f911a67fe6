/*
 * A find-and-seek power that spends the item, notifies the HUD, then matches the cooldown to the
 * "catsEye" effect's lifetime; it loads no sound.
 */
using UnityEngine;

public class CatsEyes : FaePowerButton {
    protected override void Start() {
        if (myItem == null) {
            InitializeItem(DefinitionLoader.Instance.GetItem("Cat's Eyes", true));
        }
        base.Start();
    }

    public override bool IsContextValid() {
        if(FindAndSeekGame.Instance == null) {
            return false;
        }

        return true;
    }


    /// <summary>
    /// With no game, or a completed one, nothing happens and no item is spent.
    /// </summary>
    protected override void OnUsePower() {
        if (FindAndSeekGame.Instance != null && !FindAndSeekGame.Instance.isFindAndSeekComplete()) {
            base.OnUsePower();
            (HUDBase.Instance as FindSeekHUD).OnUseCatsEye();

            //get the exact effect
            SetCooldownByEffectDelayedDestroyScript("catsEye");
        }
    }


}
