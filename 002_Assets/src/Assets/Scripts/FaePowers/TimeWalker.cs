/*
 * Time Walker power button, offered only when neither combat nor find-and-seek is running. Use
 * calls the GameHUD handler and takes its cooldown from a named effect script, with no sound.
 */
using UnityEngine;


[AddComponentMenu("Scripts/FaePowers/TimeWalker Script")]
public class TimeWalker : FaePowerButton
{
	public TimeWalker() : base() {}
	
	protected override void Start()
	{
		if(myItem == null)
		{
			InitializeItem( DefinitionLoader.Instance.GetItem("Time Walker", true) );
		}
		base.Start();
	}
	
	public override bool IsContextValid() {
		if(null == CombatManager.Instance && null == FindAndSeekGame.Instance)
			return true;
		return false;
	}
	
	protected override void OnUsePower()
	{
		base.OnUsePower();
		(GameHUD.Instance as GameHUD).OnUseTimeWalker();
		
		// Cooldown
		SetCooldownByEffectDelayedDestroyScript("timeWalker");
	}
}
