using LitJson;
using System.Collections.Generic;
using UnityEngine;

#region Rest Responses
/// <summary>
/// LitJson maps these fields by name, so each must match the server's JSON key exactly. A renamed
/// field silently keeps its default.
/// </summary>
public class SignInResponse
{
    public PlayerResponse player;
    public string auth_token;
    public string email_update;
}
public class PlayerResponse
{
    public int id;
    public int coins;
    public int gems;
    public bool guest;
    public int sign_in_count;
    public string last_sign_in_at;
    public int[] characterIds;
    public CharacterResponse[] characters;
}
/// <summary>
/// This class must include all the fields we need that will be passed down via REST
/// Fields here must match the fields on the server character
/// </summary>
public class CharacterResponse
{
    public string config;           // this includes all of the CharacterConfig and will be nil if not set
    /// <summary>
    /// The default survives when the key is absent from the JSON, which is how "not set" is
    /// detected.
    /// </summary>
    public int player_id = -1;      // -1 if not set
    public string display_name;
    public int slot = -1;           // -1 if not set
    public int id;
    public int experience;
    public string created_at;
    public string updated_at;       // updated when saved serverside
    public string facebook_id;      // returned as nil if no facebook is connected
}
/// <summary>
/// Response to the FriendsRequest that is sent to the server
/// </summary>
public class CharacterListResponse
{
    public int[] friends;
    public int[] friend_requests;
    public int[] pending_friends;
    public CharacterResponse[] characters;
    public string error;
}
public class NameChangeResponse
{
    public bool approved; // true if subject to approval
    public string name;
    public string reason;
}
public class MultipleCharacterResponse
{
    public List<CharacterResponse> characters;
    public string error = null;
}
public class SingleCharacterResponse
{
    public CharacterResponse character;
}
public class WebMessageResponse
{
    public int from;
    public int to;
    /// <summary>
    /// Converted to a string and stored as lastSeenMessageId by WebMessenger.
    /// </summary>
    public int id;

    public string type;
    /// <summary>
    /// Parsed with JsonMapper.ToObject&lt;Dictionary&lt;string, string&gt;&gt;, so every value in
    /// it must be a string.
    /// </summary>
    public string contents; // JSON dictionary in string format
}
public class GiftRequestResponse
{
    public string item_name;
    public int character_id;
}
#endregion
