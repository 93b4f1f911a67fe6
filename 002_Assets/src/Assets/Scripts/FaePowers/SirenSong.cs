/*
 * Siren's Song power button, valid in any find-and-seek game whether or not it is in dark mode.
 * While the round is unfinished, use plays its sound, calls the FindSeekHUD handler and sets the
 * cooldown from a named effect script.
 */
using UnityEngine;


[AddComponentMenu("Scripts/FaePowers/SirenSong Script")]
public class SirenSong : FaePowerButton
{
	public SirenSong() : base() {}
	
	protected override void Start()
	{
		if(myItem == null)
		{
			InitializeItem( DefinitionLoader.Instance.GetItem("Siren's Song", true) );
		}
		soundEffect = Resources.Load("Sounds/Effects/Fae Powers/Siren Song 2") as AudioClip;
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
			
			(GameHUD.Instance as FindSeekHUD).OnUseSirenSong();
			
			// Cooldown
			SetCooldownByEffectDelayedDestroyScript("sirenSong");
		}
	}
}
