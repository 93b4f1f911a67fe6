// Written for the missing AccountStateManager from its callers: the signed-in account's key/value save, on the server (accounts/) and in PlayerPrefs.
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using LitJson;

/// <summary>
/// Keeps a string-to-string map for the signed-in user. Load reads PlayerPrefs first and then takes
/// the server copy when one arrives, and every save writes to both.
/// </summary>
public class AccountStateManager : MonoBehaviour
{
	private static AccountStateManager instance;

	private Dictionary<string, string> entries = new Dictionary<string, string>();
	private uint timestamp;
	/// <summary>
	/// Set by an AddEntry call without saveNow, so OnApplicationQuit knows to write the map before
	/// the game quits.
	/// </summary>
	private bool unsaved;

	public CharacterResponse[] selectableCharacters = new CharacterResponse[0];
	public int charSlotPrice;

	public static AccountStateManager Instance
	{
		get { return instance; }
	}

	public uint Timestamp
	{
		get { return timestamp; }
		set
		{
			timestamp = value;
			// The timestamp is also stored in PlayerPrefs under LocalKey plus "_TIMESTAMP", which
			// DoLoad reads back.
			PlayerPrefs.SetString(LocalKey() + "_TIMESTAMP", timestamp.ToString());
		}
	}

	void Awake()
	{
		instance = this;
	}

	private string LocalKey()
	{
		// Keyed by PlayerManager's UserID, so each user has a separate local copy, and UserID has
		// to be set before Load or Save runs.
		return "ACCOUNT_STATE_" + PlayerManager.Instance.UserID;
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

	public void AddEntry(string key, string value, bool saveNow)
	{
		entries[key] = value;
		// Only the last call sets the flag. A saveNow call after some unsaved ones still writes
		// them all, because Save sends the whole map.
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

	public void Load()
	{
		StartCoroutine(DoLoad());
	}

	private IEnumerator DoLoad()
	{
		Debug.Log("AccountStateManager: loading account " + PlayerManager.Instance.UserID);
		// The local copy is read first, with "{}" when there is none, so a map exists even if the
		// server is never reached.
		entries = ReadEntries(PlayerPrefs.GetString(LocalKey(), "{}"));
		timestamp = uint.Parse(PlayerPrefs.GetString(LocalKey() + "_TIMESTAMP", "0"));

		byte[] serverData = null;
		bool failed = false;
		// The coroutine waits on whatever GetAccountData returns, and the success callback keeps
		// the response only if it is a byte array.
		yield return WebRequestManager.Instance.GetAccountData(
			(response) => { serverData = response as byte[]; },
			(error) => { failed = true; });

		// A non-empty server answer replaces the local entries outright, with no merging. An empty
		// or failed answer keeps the local copy.
		if (serverData != null && serverData.Length > 0)
		{
			entries = ReadEntries(Encoding.UTF8.GetString(serverData));
		}
		else if (failed)
		{
			Debug.LogWarning("AccountStateManager: server account not reached, using the local copy");
		}
		Debug.Log("AccountStateManager: " + entries.Count + " entries, " + selectableCharacters.Length + " characters");
		// SendMessage reaches the components on this game object, which include Bootloader's
		// OnAccountStateLoaded.
		SendMessage("OnAccountStateLoaded", SendMessageOptions.DontRequireReceiver);
	}

	private static Dictionary<string, string> ReadEntries(string json)
	{
		try
		{
			// Unreadable JSON is logged, and both that case and a null result give an empty map.
			Dictionary<string, string> read = JsonMapper.ToObject<Dictionary<string, string>>(json);
			if (read != null)
			{
				return read;
			}
		}
		catch (JsonException e)
		{
			Debug.LogError("AccountStateManager: unreadable account save: " + e.Message);
		}
		return new Dictionary<string, string>();
	}

	private void Save()
	{
		string json = JsonMapper.ToJson(entries);
		PlayerPrefs.SetString(LocalKey(), json);
		PlayerPrefs.Save();
		// The same JSON text that was stored locally is uploaded as UTF-8 bytes.
		WebRequestManager.Instance.UploadAccountData(Encoding.UTF8.GetBytes(json));
	}
}
