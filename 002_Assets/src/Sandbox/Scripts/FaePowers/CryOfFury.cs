/*
 * A combat power that deals damage. It is valid only when a combat manager exists and no
 * find-and-seek game does. On use it spends the item, plays its sound, sends the spec parameter
 * for the player's level to PlayerAttackSuccessful with an empty string, plays the animation and
 * fixes the cooldown at 2 s.
 */
using UnityEngine;

public class CryofFury : FaePowerButton {
    private string myName = "Cry of Fury";

    protected override void Start() {
        if (myItem == null) {
            InitializeItem(DefinitionLoader.Instance.GetItem(myName, true));
        }
        // The sound path is built from the same display name used for the item lookup.
        soundEffect = Resources.Load("Sounds/Effects/Fae Powers/" + myName) as AudioClip;
        base.Start();

    }

    public override bool IsContextValid() {
        if (null == FindAndSeekGame.Instance && null != CombatManager.Instance) {
            return true;
        }
        return false;
    }

    protected override void OnUsePower() {
        if (null != CombatManager.Instance) {
            base.OnUsePower();
            SoundManager.Instance.PlayEffect(soundEffect);
            var myLevel = CharacterManager.Instance.GetFaePowerLevel(myName);
            // Level 0 is looked up as level 1, so the spec for level 1 supplies the damage.
            if (myLevel == 0) {
                myLevel = 1;
            }
            var myParam = (int)DefinitionLoader.Instance.GetFaePowerSpec(myName, myLevel).parameter;
            CombatManager.Instance.PlayerAttackSuccessful(myParam, string.Empty);
            CombatManager.Instance.StartCoroutine(CombatManager.Instance.PlayerUsePower("CryOfFury"));
            //Get the duration.
            TotalCooldownTime = 2.0f;
        }
    }

}
