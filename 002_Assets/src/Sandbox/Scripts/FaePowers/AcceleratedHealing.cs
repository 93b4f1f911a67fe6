/*
 * A combat power that heals. It is valid only when a combat manager exists and no find-and-seek
 * game does. On use it spends the item, plays its sound, raises the player's health by the spec
 * parameter and plays the power animation.
 */
using UnityEngine;

public class AcceleratedHealing : FaePowerButton {
    private string myName = "Accelerated Healing";

    /// <summary>
    /// The item is resolved by the fixed name before base.Start runs, so the base name lookup is
    /// skipped.
    /// </summary>
    protected override  void Start()
    {
        if (myItem == null)
        {
            InitializeItem(DefinitionLoader.Instance.GetItem(myName, true));
        }
        soundEffect = Resources.Load("Sounds/Effects/Fae Powers/" + myName) as AudioClip;
        base.Start();
    }

    public override bool IsContextValid()
    {
            if (FindAndSeekGame.Instance == null && null != CombatManager.Instance)
            {
                return true;
            }
            return false;
    }

    protected override void OnUsePower()
    {
        // After a use, the total is fixed at 2 s, replacing the spec-based value from
        // InitializeItem.
        if (null != CombatManager.Instance)
        {
            base.OnUsePower();
            SoundManager.Instance.PlayEffect(soundEffect);
            var myLevel = CharacterManager.Instance.GetFaePowerLevel(myName);
            // Level 0 is looked up as level 1. With CurrentEnergy 40 and a parameter of 15, health
            // is set to 55.
            if (myLevel == 0)
            {
                myLevel = 1;
            }
            var myParam = (int)DefinitionLoader.Instance.GetFaePowerSpec(myName, myLevel).parameter;
            CombatManager.Instance.UpdatePlayerHealth(PlayerManager.Instance.CurrentEnergy + myParam);
            CombatManager.Instance.StartCoroutine(CombatManager.Instance.PlayerUsePower("AcceleratedHealing"));
            //Get the duration.
            TotalCooldownTime = 2.0f;
        }
    }

}
