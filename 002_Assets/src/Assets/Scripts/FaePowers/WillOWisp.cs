/*
 * Will o' Wisp power button, gated like the other dark-mode powers: it is offered only in
 * dark-mode find-and-seek and can be used only while that round is incomplete.
 */
using UnityEngine;


[AddComponentMenu("Scripts/FaePowers/WillOWisp Script")]
public class WillOWisp : FaePowerButton
{
	public WillOWisp() : base() {}
	
	protected override void Start()
	{
		if(myItem == null)
		{
			InitializeItem( DefinitionLoader.Instance.GetItem("Will o' Wisp", true) );
		}
		soundEffect = Resources.Load("Sounds/Effects/Fae Powers/Will o' Wisps") as AudioClip;
		base.Start();
	}
	
	public override bool IsContextValid() {
		if(FindAndSeekGame.Instance == null || !FindAndSeekGame.Instance.IsDarkMode())
			return false;
		return true;
	}
	
	protected override void OnUsePower()
	{
		// Failing this check skips base.OnUsePower, the FindSeekHUD call and the cooldown
		// together.
		if(FindAndSeekGame.Instance != null && FindAndSeekGame.Instance.IsDarkMode() && !FindAndSeekGame.Instance.isFindAndSeekComplete())
		{
			base.OnUsePower();
			SoundManager.Instance.PlayEffect(soundEffect);		
			
			(GameHUD.Instance as FindSeekHUD).OnUseWillOWisp();
			
			// Cooldown
			SetCooldownByEffectDelayedDestroyScript("willoWisps_Android");
		}
	}
}
