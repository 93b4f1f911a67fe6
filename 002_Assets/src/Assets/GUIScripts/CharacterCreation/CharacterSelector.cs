// Written for the missing CharacterSelector class from its callers: the character select scene's menu, refreshed when player info changes.
using UnityEngine;

public class CharacterSelector : MonoBehaviour
{
	public TextProcessor playerName;

	public void OnUpdatePlayerInfo()
	{
		if (playerName != null && CharacterManager.Instance != null && CharacterManager.Instance.PlayerConfiguration != null)
		{
			playerName.OnSetText(PlayerManager.Instance.Username);
		}
	}
}
