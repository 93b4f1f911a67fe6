/*
 * Sixth Sense power button, offered whenever a find-and-seek game exists. A press after the round
 * is complete does nothing; otherwise it plays the sound, notifies the FindSeekHUD and sets the
 * cooldown from a named effect script.
 */
using UnityEngine;


[AddComponentMenu("Scripts/FaePowers/SixthSense Script")]
public class SixthSense : FaePowerButton
{
	public SixthSense() : base() {}
	
	protected override void Start()
	{
		if(myItem == null)
		{
			InitializeItem( DefinitionLoader.Instance.GetItem("Sixth Sense", true) );
		}
		soundEffect = Resources.Load("Sounds/Effects/Fae Powers/Sixth Sense") as AudioClip;
		base.Start();
	}
	
	public override bool IsContextValid() {
		if(FindAndSeekGame.Instance == null)
			return false;
		return true;
	}
	
	protected override void OnUsePower()
	{
		if(FindAndSeekGame.Instance != null && !FindAndSeekGame.Instance.isFindAndSeekComplete())
		{
			base.OnUsePower();
			SoundManager.Instance.PlayEffect(soundEffect);		
			
			(GameHUD.Instance as FindSeekHUD).OnUseSixthSense();
			
			// Cooldown
			SetCooldownByEffectDelayedDestroyScript("sixthSense");
		}
	}
}
