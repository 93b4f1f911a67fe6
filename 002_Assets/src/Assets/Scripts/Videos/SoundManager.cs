// Written for the missing SoundManager class from its callers: plays sound effects and the current ambient set.
using UnityEngine;

public class SoundManager : MonoBehaviour
{
	public static SoundManager Instance { get; private set; }

	private AudioSource effectSource;
	private AudioSource musicSource;
	private AmbiencePlayer currentAmbience;

	void Awake()
	{
		Instance = this;
		effectSource = gameObject.AddComponent<AudioSource>();
		musicSource = gameObject.AddComponent<AudioSource>();
	}

	public void PlayEffect(AudioClip clip)
	{
		if (clip != null)
		{
			effectSource.clip = clip;
			effectSource.Play();
		}
	}

	public void SetAmbientSoundSet(AmbiencePlayer ambience)
	{
		if (ambience == currentAmbience)
		{
			return;
		}
		currentAmbience = ambience;
		musicSource.Stop();
		if (ambience != null && ambience.backgroundMusic != null)
		{
			musicSource.clip = ambience.backgroundMusic;
			musicSource.Play();
		}
	}
}
