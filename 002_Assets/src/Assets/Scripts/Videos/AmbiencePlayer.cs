/*
 * Holds one scene's ambient clips and, on Start when playAutomatically is set or on a call to
 * Play, hands itself to SoundManager as the active ambient set.
 */
using UnityEngine;

public class AmbiencePlayer : MonoBehaviour 
{
    public AudioClip[] ambientSounds;

    public AudioClip[] ambientSweeteners;

    public AudioClip backgroundMusic;

    public AudioClip instantLooper;

    public bool playAutomatically = true;

    public float instantLooperVolumeMod = 1;

	public void Start () 
    {
        if (playAutomatically)        
            Play();
        
	}

    public void Play()
    {
        SoundManager.Instance.SetAmbientSoundSet(this);
    }
}
