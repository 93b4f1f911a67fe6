/*
 * Owl's Vision power button, offered only in dark-mode find-and-seek. Use also requires the round
 * to be unfinished and is routed to the FindSeekHUD.
 */
using UnityEngine;


[AddComponentMenu("Scripts/FaePowers/OwlVision Script")]
public class OwlVision : FaePowerButton
{
	public OwlVision() : base() {}
	
	protected override void Start()
	{
		if(myItem == null)
		{
			InitializeItem( DefinitionLoader.Instance.GetItem("Owl's Vision", true) );
		}
		soundEffect = Resources.Load("Sounds/Effects/Fae Powers/Owl Vision") as AudioClip;
		base.Start();
	}
	
	public override bool IsContextValid() {
		if(FindAndSeekGame.Instance == null || !FindAndSeekGame.Instance.IsDarkMode())
			return false;
		return true;
	}
	
	protected override void OnUsePower()
	{
		// This repeats the IsContextValid test and adds the completion check, so a press after the
		// round ends gives no effect, sound or cooldown.
		if(FindAndSeekGame.Instance != null && FindAndSeekGame.Instance.IsDarkMode() && !FindAndSeekGame.Instance.isFindAndSeekComplete())
		{
			base.OnUsePower();
			SoundManager.Instance.PlayEffect(soundEffect);		
			
			(GameHUD.Instance as FindSeekHUD).OnUseOwlVision();
			
			// Cooldown
			SetCooldownByEffectDelayedDestroyScript("owlVision_Android");
		}
	}
}
