/*
 * A find-and-seek power that spends the item, notifies the HUD and matches the cooldown to the
 * "clairvoyance" effect; it is valid whenever a game exists.
 */
using UnityEngine;

public class Clairvoyance : FaePowerButton {
    protected override void Start() {
        if (myItem == null) {
            InitializeItem(DefinitionLoader.Instance.GetItem("Clairvoyance", true));
        }
        base.Start();
    }

    /// <summary>
    /// The effect lookup follows the HUD call; if no such clone is found, the cooldown keeps its
    /// spec value.
    /// </summary>
    protected override void OnUsePower() {
        if (FindAndSeekGame.Instance != null && !FindAndSeekGame.Instance.isFindAndSeekComplete()) {
            base.OnUsePower();
            (HUDBase.Instance as FindSeekHUD).OnUseClairvoyance();
            //get the exact effect
            SetCooldownByEffectDelayedDestroyScript("clairvoyance");
        }
    }

    public override bool IsContextValid() {
        return FindAndSeekGame.Instance != null;
    }
}
