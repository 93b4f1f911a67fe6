// Written for the missing FlurryDictionaryCreator from its callers: the parameters every Flurry event carries.
using System.Collections.Generic;

public static class FlurryDictionaryCreator
{
	public static Dictionary<string, string> createFlurryDictionary()
	{
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		if (PlayerManager.Instance != null)
		{
			parameters.Add("user_id", PlayerManager.Instance.UserID);
			parameters.Add("character_id", PlayerManager.Instance.CharacterID.ToString());
		}
		return parameters;
	}
}
