/*
 * Flash of Light power button, usable only in a dark-mode find-and-seek game. On use it tells the
 * FindSeekHUD to run the effect and takes its cooldown from a named effect script.
 */
using UnityEngine;

[AddComponentMenu("Scripts/FaePowers/FlashOfLight Script")]
public class FlashOfLight : FaePowerButton
{
	public FlashOfLight() : base() {}
	
	protected override void Start()
	{
		// The item is looked up by name only when the listing has not already set it.
		if(myItem == null)
		{
			InitializeItem( DefinitionLoader.Instance.GetItem("Flash of Light", true) );
		}
		soundEffect = Resources.Load("Sounds/Effects/Fae Powers/Flash Of Light") as AudioClip;
		base.Start();
	}
	
	protected override void OnUsePower()
	{
		if(FindAndSeekGame.Instance != null && FindAndSeekGame.Instance.IsDarkMode() && !FindAndSeekGame.Instance.isFindAndSeekComplete())
		{
			base.OnUsePower();
			SoundManager.Instance.PlayEffect(soundEffect);
			(GameHUD.Instance as FindSeekHUD).OnUseFlashOfLight();
			
			// Cooldown
			SetCooldownByEffectDelayedDestroyScript("flashofLight_Android");
		}
	}

	public override bool IsContextValid() {
		if(FindAndSeekGame.Instance == null || !FindAndSeekGame.Instance.IsDarkMode())
			return false;
		return true;
	}
}
