/*
 * Protective Shell power button for combat outside find-and-seek: it sets the combat damage
 * reduction modifier from the player's level spec and starts the power's combat coroutine.
 */
using UnityEngine;


[AddComponentMenu("Scripts/FaePowers/ProtectiveShell Script")]
public class ProtectiveShell : FaePowerButton
{
	private string myName = "Protective Shell";
		
	public ProtectiveShell() : base() {}
	
	protected override void Start()
	{
		if(myItem == null)
		{
			InitializeItem( DefinitionLoader.Instance.GetItem(myName, true) );
		}
		soundEffect = Resources.Load("Sounds/Effects/Fae Powers/" + myName) as AudioClip;
		base.Start();
	}
	
	public override bool IsContextValid() {
		if(null == FindAndSeekGame.Instance && null != CombatManager.Instance)
			return true;
		return false;
	}
	
	protected override void OnUsePower()
	{
		if(null != CombatManager.Instance)
		{
			base.OnUsePower();
			SoundManager.Instance.PlayEffect(soundEffect);		
			
			// Get Level
		    int level = CharacterManager.Instance.GetFaePowerLevel(myName);
            // A level of 0 reads the level 1 spec.
            if (level == 0) level = 1;
			
			FaePowerSpec faePowerSpec = DefinitionLoader.Instance.GetFaePowerSpec(myName, level);
			// The parameter is a percent cut: 30 gives 1 - 30/100 = 0.7.
			CombatManager.Instance.damageReductionModifier = 1.0f-((float)faePowerSpec.parameter)/100.0f;
			CombatManager.Instance.StartCoroutine(CombatManager.Instance.PlayerUsePower("ProtectiveShell"));
			// The cooldown is a fixed value here, not taken from an effect script.
			TotalCooldownTime = 2.5f;
		}
	}
}
