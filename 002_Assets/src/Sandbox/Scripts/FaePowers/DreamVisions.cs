using UnityEngine;

public class DreamVisions : FaePowerButton {
    protected override void Start() {
        if (myItem == null) {
            InitializeItem(DefinitionLoader.Instance.GetItem("Dream Visions", true));
        }
        soundEffect = Resources.Load("Sounds/Effects/Fae Powers/Dream Visions") as AudioClip;
        base.Start();
    }

    /// <summary>
    /// Only works while find-and-seek is running. If the dreamVisions clone is not found, the
    /// spec-based cooldown stays.
    /// </summary>
    protected override void OnUsePower() {
        if (FindAndSeekGame.Instance!= null && !FindAndSeekGame.Instance.isFindAndSeekComplete()) {
            base.OnUsePower();
			SoundManager.Instance.PlayEffect(soundEffect);
		    (HUDBase.Instance as FindSeekHUD).OnUseDreamVisions();

            //this function grabs the delayed destroy script and updates the timer to the correct time that
            //it should have. 
            SetCooldownByEffectDelayedDestroyScript("dreamVisions");
        }
    }

    public override bool IsContextValid() {
        return FindAndSeekGame.Instance != null;
    }
}
