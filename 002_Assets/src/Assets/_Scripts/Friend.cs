// Written for the missing Friend from its callers: another player's character known to this one.
public class Friend
{
	public int characterId;
	public CharacterConfiguration characterConfig;
	public int XP;

	public Friend(int characterId)
	{
		this.characterId = characterId;
	}

	public Friend(CharacterResponse response)
	{
		characterId = response.id;
		XP = response.experience;
		if (!string.IsNullOrEmpty(response.config))
		{
			characterConfig = new CharacterConfiguration(response.config);
		}
	}

	public int GetLevel()
	{
		return CharacterManager.GetLevelForXP(XP);
	}
}
