/*
 * Lightning Speed power button, offered in any find-and-seek game. Use plays its sound, calls the
 * GameHUD handler and sets the cooldown from a named effect script.
 */
using UnityEngine;


[AddComponentMenu("Scripts/FaePowers/LightningSpeed Script")]
public class LightningSpeed : FaePowerButton
{
	public LightningSpeed() : base() {}
	
	protected override void Start()
	{
		if(myItem == null)
		{
			InitializeItem( DefinitionLoader.Instance.GetItem("Lightning Speed", true) );
		}
		soundEffect = Resources.Load("Sounds/Effects/Fae Powers/Lightning Speed") as AudioClip;
		base.Start();
	}
	
	public override bool IsContextValid() {
		if(FindAndSeekGame.Instance != null)
			return true;
		return false;
	}
	
	/// <summary>
	/// Unlike the dark-mode powers, use has no game-state check of its own.
	/// </summary>
	protected override void OnUsePower()
	{
		base.OnUsePower();
		SoundManager.Instance.PlayEffect(soundEffect);		
		
		(GameHUD.Instance as GameHUD).OnUseLightningSpeed();
		
		// Cooldown
		SetCooldownByEffectDelayedDestroyScript("lightningSpeed");
	}
}
