// Written for the missing CharacterModel class from its callers: the dressed 3D character that shows a CharacterConfiguration.
using UnityEngine;

public class CharacterModel : MonoBehaviour
{
	public static bool ForceUseOwnCharacterModel = false;

	public string defaultAnimationName = "idle";
	private CharacterConfiguration configuration;

	void Start()
	{
		if (configuration == null && !ForceUseOwnCharacterModel && CharacterManager.Instance != null && CharacterManager.Instance.PlayerConfiguration != null)
		{
			SetConfiguration(CharacterManager.Instance.PlayerConfiguration);
		}
	}

	public void SetConfiguration(CharacterConfiguration config)
	{
		configuration = config;
		Animation anim = GetAnimation();
		if (anim != null && anim[defaultAnimationName] != null)
		{
			anim.Play(defaultAnimationName);
		}
	}

	public Animation GetAnimation()
	{
		return GetComponentInChildren<Animation>();
	}
}
