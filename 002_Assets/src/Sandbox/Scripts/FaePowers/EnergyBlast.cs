/*
 * A combat power that deals damage, valid only when a combat manager exists without a
 * find-and-seek game. On use it spends the item, applies the spec parameter as an attack, plays
 * its sound and animation, and fixes the cooldown at 2 s.
 */
using UnityEngine;

public class EnergyBlast : FaePowerButton {
    /// <summary>
    /// The sound is kept in its own field rather than the inherited soundEffect.
    /// </summary>
    private AudioClip energyBlastSound;
    private string myName = "Energy Blast";
 
    protected override void Start()
    {
        if (myItem == null)
        {
            InitializeItem(DefinitionLoader.Instance.GetItem(myName, true));
        }
        energyBlastSound = Resources.Load("Sounds/Effects/Fae Powers/" + myName) as AudioClip;
        base.Start();
    }

    public override bool IsContextValid()
    {
        if (null == FindAndSeekGame.Instance && null != CombatManager.Instance)
        {
            return true;
        }
        return false;
    }

    protected override void OnUsePower()
    {
        if (null != CombatManager.Instance)
        {
            // At this tutorial step the tutorial is cleared before the item is spent.
            if(TutorialManager.Instance.CurrentTutorialStep == TutorialStep.FifteenApprehensionFifth) {
                TutorialManager.Instance.OnClearTutorial();
            }
            base.OnUsePower();
            // Level 0 is treated as level 1 for the spec lookup.
            var myLevel = CharacterManager.Instance.GetFaePowerLevel(myName);
            if (myLevel == 0)
            {
                myLevel = 1;
            }
            var myParam = (int)DefinitionLoader.Instance.GetFaePowerSpec(myName, myLevel).parameter;
            CombatManager.Instance.PlayerAttackSuccessful(myParam, string.Empty);
            // Here the sound plays after the attack is applied, whereas CryofFury plays it first.
            SoundManager.Instance.PlayEffect(energyBlastSound);
            CombatManager.Instance.StartCoroutine(CombatManager.Instance.PlayerUsePower("EnergyBlast"));
            //Get the duration.
            TotalCooldownTime = 2.0f;
        }
    }
}
