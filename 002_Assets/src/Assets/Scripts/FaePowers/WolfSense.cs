/*
 * Wolf Sense power button, offered only in dark-mode find-and-seek. Each successful use plays its
 * sound, notifies the FindSeekHUD, writes a debug log line and sets the cooldown from a named
 * effect script.
 */
using UnityEngine;


[AddComponentMenu("Scripts/FaePowers/WolfSense Script")]
public class WolfSense : FaePowerButton
{
	public WolfSense() : base() {}
	
	protected override void Start()
	{
		if(myItem == null)
		{
			InitializeItem( DefinitionLoader.Instance.GetItem("Wolf Sense", true) );
		}
		soundEffect = Resources.Load("Sounds/Effects/Fae Powers/Wolf Sense 2") as AudioClip;
		base.Start();
	}
	
	public override bool IsContextValid() {
		if(FindAndSeekGame.Instance == null || !FindAndSeekGame.Instance.IsDarkMode())
			return false;
		return true;
	}
	
	protected override void OnUsePower()
	{
		// A press after the round is complete does nothing at all.
		if(FindAndSeekGame.Instance != null && FindAndSeekGame.Instance.IsDarkMode() && !FindAndSeekGame.Instance.isFindAndSeekComplete())
		{
			base.OnUsePower();
			SoundManager.Instance.PlayEffect(soundEffect);		
			
			(GameHUD.Instance as FindSeekHUD).OnUseWolfSense();
	
			// Cooldown
			Debug.Log("Playing android wolfSense");
			SetCooldownByEffectDelayedDestroyScript("wolfSense_Android");
		}
	}
}
