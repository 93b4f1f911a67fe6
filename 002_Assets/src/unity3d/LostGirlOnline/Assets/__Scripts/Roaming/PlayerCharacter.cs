// Written for the missing PlayerCharacter class from its callers: marks the player's roaming character (the one with the Pathfinder).
using UnityEngine;

public class PlayerCharacter : MonoBehaviour
{
	public static PlayerCharacter Instance { get; private set; }

	void Awake()
	{
		Instance = this;
	}

	void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}
}
