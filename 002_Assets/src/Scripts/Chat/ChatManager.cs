// Written for the missing ChatManager from its callers: the current lobby and private chat, chatters' names and looks, and private chat invites.
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A scene singleton set in Awake. Names, looks and invites are kept per character id in the
/// collections below.
/// </summary>
public class ChatManager : MonoBehaviour
{
	public Material[] bubbleMaterials;
	/// <summary>
	/// ChatDisplay fills this with a copy of the room's chatters when a lobby is joined.
	/// </summary>
	public List<int> chattersOnJoin = new List<int>();
	public int privateChatRecipient = -1;

	private static ChatManager instance;
	private string currentLobby = string.Empty;
	private string currentPrivateChat = string.Empty;
	private Dictionary<int, string> names = new Dictionary<int, string>();
	private Dictionary<int, CharacterConfiguration> configurations = new Dictionary<int, CharacterConfiguration>();
	private List<int> privateChatInvites = new List<int>();

	public static ChatManager Instance
	{
		get { return instance; }
	}

	void Awake()
	{
		instance = this;
	}

	public string GetCurrentLobby()
	{
		return currentLobby;
	}

	public void SetCurrentLobby(string lobby)
	{
		// Null is stored as empty, so GetCurrentLobby never returns null. SetCurrentPrivateChat
		// does the same for the private chat.
		currentLobby = lobby ?? string.Empty;
	}

	public string GetCurrentPrivateChat()
	{
		return currentPrivateChat;
	}

	public void SetCurrentPrivateChat(string channelName)
	{
		currentPrivateChat = channelName ?? string.Empty;
	}

	public string GetMyPrivateChat()
	{
		return WebMessenger.NameOfPrivateChatChannel(PlayerManager.Instance.CharacterID);
	}

	public string GetNameForCharacter(int characterId)
	{
		string name;
		// An id with no stored name falls back to the id as text: 42 gives "42".
		return names.TryGetValue(characterId, out name) ? name : characterId.ToString();
	}

	public CharacterConfiguration GetConfigurationForCharacter(int characterId)
	{
		CharacterConfiguration config;
		// A stored configuration wins, even for the player's own id. Only when none is stored does
		// the player get CharacterManager's configuration. Any other unknown id gives null.
		if (configurations.TryGetValue(characterId, out config))
		{
			return config;
		}
		if (characterId == PlayerManager.Instance.CharacterID)
		{
			return CharacterManager.Instance.PlayerConfiguration;
		}
		return null;
	}

	public Material GetBubbleMaterialForCharacter(int characterId)
	{
		// With no materials assigned, one default is loaded from Resources on first use. If that
		// load fails, the array holds a single null.
		if (bubbleMaterials == null || bubbleMaterials.Length == 0)
		{
			bubbleMaterials = new Material[] { Resources.Load("Materials/ChatBubble") as Material };
		}
		if (characterId == PlayerManager.Instance.CharacterID)
		{
			return bubbleMaterials[0];
		}
		// The player always gets slot 0. Others pick by absolute id modulo the count: with 3
		// materials, id 7 gives 1 and id -5 gives 2, while id 6 also lands on slot 0.
		return bubbleMaterials[Mathf.Abs(characterId) % bubbleMaterials.Length];
	}

	public void UpdateCharacterConfig(int characterId, string name, string config)
	{
		// The name is always overwritten, but an empty config keeps any configuration stored
		// earlier.
		names[characterId] = name;
		if (!string.IsNullOrEmpty(config))
		{
			configurations[characterId] = new CharacterConfiguration(config);
		}
	}

	public void AddPrivateChatInvite(int characterId)
	{
		// An id is listed once at most, and in the order invites arrived.
		if (!privateChatInvites.Contains(characterId))
		{
			privateChatInvites.Add(characterId);
		}
	}

	public void RemovePrivateChatInvite(int characterId)
	{
		privateChatInvites.Remove(characterId);
	}

	public IEnumerable<int> GetPrivateChatInvites()
	{
		// A copy is returned, so callers can remove invites while looping over the result.
		return new List<int>(privateChatInvites);
	}
}
