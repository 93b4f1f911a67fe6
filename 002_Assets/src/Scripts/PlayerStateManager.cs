// Written for the missing PlayerStateManager from its callers: the chosen character's key/value save, on the server (saves/) and in PlayerPrefs.
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using LitJson;

public class PlayerStateManager : MonoBehaviour
{
	private static PlayerStateManager instance;

	/// <summary>
	/// The whole save as a string map. Save writes it as JSON both to PlayerPrefs and to the
	/// server.
	/// </summary>
	private Dictionary<string, string> entries = new Dictionary<string, string>();
	private uint timestamp;
	/// <summary>
	/// Set by AddEntry calls that skip saving. A later AddEntry with saveNow true clears it, and
	/// its Save then writes every entry, the earlier ones included. Save itself does not clear it.
	/// </summary>
	private bool unsaved;

	public bool disableSaving = false;

	public static PlayerStateManager Instance
	{
		get { return instance; }
	}

	public uint Timestamp
	{
		get { return timestamp; }
		set
		{
			timestamp = value;
			// For character 7 the key is "PLAYER_STATE_7_TIMESTAMP". PlayerPrefs.Save is not
			// called here, and DoLoad sets the field directly without going through this setter.
			PlayerPrefs.SetString(LocalKey() + "_TIMESTAMP", timestamp.ToString());
		}
	}

	void Awake()
	{
		instance = this;
	}

	private string LocalKey()
	{
		// The key depends on the current CharacterID, so switching characters switches saves: id 7
		// gives "PLAYER_STATE_7".
		return "PLAYER_STATE_" + PlayerManager.Instance.CharacterID;
	}

	public string GetEntry(string key)
	{
		return GetEntry(key, null);
	}

	public string GetEntry(string key, string defaultValue)
	{
		string value;
		if (entries.TryGetValue(key, out value))
		{
			return value;
		}
		return defaultValue;
	}

	public bool ContainsEntry(string key)
	{
		return entries.ContainsKey(key);
	}

	public void AddEntry(string key, string value)
	{
		AddEntry(key, value, true);
	}

	public void AddEntry(string key, string value, bool saveNow)
	{
		entries[key] = value;
		unsaved = !saveNow;
		if (saveNow)
		{
			Save();
		}
	}

	// Unity sends this to every live script before the game quits: entries kept without saving are written now.
	void OnApplicationQuit()
	{
		if (unsaved)
		{
			Save();
		}
	}

	public void RemoveEntry(string key)
	{
		// A save happens only if the key was actually there.
		if (entries.Remove(key))
		{
			Save();
		}
	}

	public void Load()
	{
		// Loading runs as a coroutine. OnStateLoaded is sent to this GameObject's scripts when it
		// ends, whether the server answered or not.
		StartCoroutine(DoLoad());
	}

	private IEnumerator DoLoad()
	{
		Debug.Log("PlayerStateManager: loading state of character " + PlayerManager.Instance.CharacterID);
		// The local copy is read first, so it remains in use when the server returns nothing.
		entries = ReadEntries(PlayerPrefs.GetString(LocalKey(), "{}"));
		timestamp = uint.Parse(PlayerPrefs.GetString(LocalKey() + "_TIMESTAMP", "0"));

		byte[] serverData = null;
		bool failed = false;
		// The yield waits on whatever GetSaveData returns. The callbacks only set the two locals
		// that are checked below.
		yield return WebRequestManager.Instance.GetSaveData(
			(response) => { serverData = response as byte[]; },
			(error) => { failed = true; });

		// Non-empty server data replaces the local entries entirely; the timestamp is not compared
		// here.
		if (serverData != null && serverData.Length > 0)
		{
			entries = ReadEntries(Encoding.UTF8.GetString(serverData));
		}
		else if (failed)
		{
			Debug.LogWarning("PlayerStateManager: server save not reached, using the local copy");
		}
		Debug.Log("PlayerStateManager: " + entries.Count + " entries loaded");
		SendMessage("OnStateLoaded", SendMessageOptions.DontRequireReceiver);
	}

	private static Dictionary<string, string> ReadEntries(string json)
	{
		try
		{
			// Null JSON results and JsonException both end in an empty dictionary, so callers
			// never get null. Other exception types are not caught.
			Dictionary<string, string> read = JsonMapper.ToObject<Dictionary<string, string>>(json);
			if (read != null)
			{
				return read;
			}
		}
		catch (JsonException e)
		{
			Debug.LogError("PlayerStateManager: unreadable save: " + e.Message);
		}
		return new Dictionary<string, string>();
	}

	public void Save()
	{
		// Nothing is written while saving is disabled or before a character is chosen (CharacterID
		// below 0).
		if (disableSaving || PlayerManager.Instance.CharacterID < 0)
		{
			return;
		}
		string json = JsonMapper.ToJson(entries);
		// The local copy is written and flushed before the upload starts.
		PlayerPrefs.SetString(LocalKey(), json);
		PlayerPrefs.Save();
		WebRequestManager.Instance.UploadSaveData(Encoding.UTF8.GetBytes(json));
	}
}
