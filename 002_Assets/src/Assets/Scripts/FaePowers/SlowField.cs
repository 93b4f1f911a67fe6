/*
 * Slow Field power button, offered only while a combat manager exists; it loads no sound of its
 * own.
 */
using UnityEngine;


[AddComponentMenu("Scripts/FaePowers/SlowField Script")]
public class SlowField : FaePowerButton
{
	public SlowField() : base() {}
	
	protected override void Start()
	{
		if(myItem == null)
		{
			InitializeItem( DefinitionLoader.Instance.GetItem("Slow Field", true) );
		}
		base.Start();
	}
	
	public override bool IsContextValid() {
		if(CombatManager.Instance != null)
			return true;
		return false;
	}
	
	protected override void OnUsePower()
	{
		base.OnUsePower();		
		
		// In combat, the effect runs as a coroutine on the combat manager; the cooldown call sits
		// only in the other branch.
		if(CombatManager.Instance != null)
		{	
			CombatManager.Instance.StartCoroutine(CombatManager.Instance.PlayerUsePower("SlowField"));
		}
		else 
		{
			// Cooldown
			SetCooldownByEffectDelayedDestroyScript("slowField");
		}
	}
}
