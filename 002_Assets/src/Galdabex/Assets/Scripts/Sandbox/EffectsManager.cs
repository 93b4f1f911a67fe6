using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Instance is whichever manager ran Awake last. The effects list holds every effect made through
/// createNewEffect; destroyed entries compare equal to null and are skipped.
/// </summary>
public class EffectsManager : MonoBehaviour {

    public static EffectsManager Instance = null;

    public List<GameObject> effects = new List<GameObject>();


    void Awake() {
        Instance = this;
    }

    /// <summary>
    /// The instance name gets a "(Clone)" suffix, which removeAllEffectsOfType and
    /// SetCooldownByEffectDelayedDestroyScript match against.
    /// </summary>
    public GameObject createNewEffect(string effectName) {
        GameObject newEffect;
        newEffect = Instantiate(Resources.Load("Effects/" + effectName) as GameObject) as GameObject;

        effects.Add(newEffect);

        return newEffect;
    }

    /// <summary>
    /// Matches by case-sensitive substring of the name. Survivors go into a new list because the
    /// list being enumerated cannot be changed; null entries are dropped too.
    /// </summary>
    public void removeAllEffectsOfType(string effectName) {
        List<GameObject> handledEffects = new List<GameObject>();

        foreach(GameObject effect in effects) {
            if(effect != null) {
                if(effect.name.Contains(effectName)) {
                    Destroy(effect);
                } else {
                    handledEffects.Add(effect);
                }
            }
        }

        effects = handledEffects;
    }

    //this function pauses all current effects so
    //nothing happens until the next wave comes
    public void pauseAllEffects() {
        foreach(GameObject effect in effects) {
            if(effect != null) {
                //find and pause all animations in effects
                Animation[] animations = effect.GetComponentsInChildren<Animation>();
                foreach(Animation effectAnimation in animations) {
                    AnimationPauser pauser = effectAnimation.gameObject.AddComponent<AnimationPauser>();
                    if(pauser != null) {
                        pauser.Pause();
                    }
                }

                //now pause the destructions loop because we may leave this state at
                //anytime
                effect.GetComponent<DelayedDestroy>().Paused = true;
            }
        }

        // The HUD timer is only paused when the current HUD is a FindSeekHUD.
        if(null != HUDBase.Instance as FindSeekHUD) {
            (HUDBase.Instance as FindSeekHUD).Pause();
        }
    }

    //this function plays all current effects in the scene
    public void resumeAllEffects() {
        foreach(GameObject effect in effects) {
            if(effect != null) {
                //play all animations attached to the effect
                Animation[] animations = effect.GetComponentsInChildren<Animation>();
                foreach(Animation effectAnimation in animations) {
                    AnimationPauser pauser = effectAnimation.GetComponent<AnimationPauser>();
                    if(pauser != null) {
                        pauser.Play();
                    }
                }

                //now resume the self destruct time because we're going back into 
                //the game
                effect.GetComponent<DelayedDestroy>().Paused = false;
            }
        }
        
        if(null != HUDBase.Instance as FindSeekHUD) {
            (HUDBase.Instance as FindSeekHUD).Play();
        }
    }
    
}               
