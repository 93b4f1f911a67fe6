/*
 * Sends the game's calls to its HTTP API from a Unity component. Public methods fill a Hashtable
 * of parameters, wrap the caller's callbacks in delegates that parse the JSON reply with LitJson,
 * and start a coroutine. GET calls go through GetRequest, which waits for an auth token and puts
 * parameters, token and a time value in the query string. POST calls go through PostRequest, which
 * sends a form and refuses every command but sign_in without a token. Both make up to
 * maxErrorLimit attempts, then report the last error and show an offline error menu. SignIn stores
 * the token, so it must succeed first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using LitJson;
using Prime31;

public class WebRequestManager : MonoBehaviour
{
    /// <summary>
    /// Sent as the apiver query parameter on every GET request; POST forms do not carry it.
    /// </summary>
    private const string API_VERSION = "v2";

    /// <summary>
    /// Read-only view of the token stored by a successful SignIn; it stays null until then, which
    /// makes GetRequest wait and PostRequest fail for any command but sign_in.
    /// </summary>
    public string AuthToken
    {
        get
        {
            return authToken;
        }
    }

    /// <summary>
    /// Root of every API call except GetDefinition, built in Awake from the chosen host plus the
    /// api/ path; it stays empty until Awake runs.
    /// </summary>
    private string apiURL = string.Empty;

    public string baseURL = "https://api.game.example/";
    public string overrideURL = "https://staging.game.example/";
    /// <summary>
    /// Picks overrideURL over baseURL, but it is read only in Awake, so changing it later does not
    /// change apiURL.
    /// </summary>
    public bool userOverride = false;

    /// <summary>
    /// A count of attempts, not of retries: with 5, a request is sent at most five times before
    /// failure runs, and a value of 0 or less sends nothing and goes straight to the failure path
    /// with a null error.
    /// </summary>
    public int maxErrorLimit = 5;
    /// <summary>
    /// Seconds waited after each failed attempt, including the last one, before the next attempt or
    /// the final failure report.
    /// </summary>
    public float retryDelay = 1.0f;

    /// <summary>
    /// Holds the first instance to wake; later instances still build their own apiURL but never
    /// replace it.
    /// </summary>
    static WebRequestManager instance;
    string authToken;

    public static WebRequestManager Instance
    {
        get
        {
            return instance;
        }
    }

    /// <summary>
    /// Builds apiURL before claiming the singleton, so every instance has a usable URL even when it
    /// is not Instance; with userOverride false the result is baseURL followed by api/.
    /// </summary>
    void Awake()
    {
        apiURL = ((userOverride) ? overrideURL : baseURL) + "api/";

        if (instance == null)
        {
            instance = this;
        }
    }

    /// <summary>
    /// Logs the login and asks the Facebook manager to start its friend invite flow.
    /// </summary>
    private void OnLoginSuccess()
    {
        Debug.Log("Login completed, inviting friends");
        SocialNetworking.FacebookMgr.InviteFriends();
    }

    public void UpdateFacebookID(string id, Action successCallback, Action<string> failCallback)
    {
        // The reply body is ignored, so the caller's callback takes no arguments and only learns
        // that the post succeeded.
        Action<string> success = delegate(string response) {
            if (successCallback != null)
            {
                successCallback();
            }
        };

        Hashtable parameters = new Hashtable();
        parameters["id"] = id;

        Debug.Log("Sending ID: " + id);
        StartCoroutine(PostRequest("social/facebook/id", parameters, success, failCallback));
    }

    public void UpdateFacebookFriends(List<string> ids, Action successCallback, Action<string> failCallback)
    {
        Action<string> success = delegate(string response)
        {
            if (successCallback != null)
            {
                successCallback();
            }
        };

        Hashtable parameters = new Hashtable();
        // The whole list travels as one JSON array string in a single form field, so ["a","b"]
        // arrives as that literal text.
        parameters["ids"] = JsonMapper.ToJson(ids);

        Debug.Log("Sending friends list");
        StartCoroutine(PostRequest("social/facebook/friends", parameters, success, failCallback));
    }

    public void UpdateFacebookInvites(List<string> ids, Action<int> successCallback, Action<string> failCallback)
    {
        Action<string> success = delegate(string response)
        {
            if (successCallback != null)
            {
                int id = 0;
                // A reply that is not a plain integer leaves id at 0, so the callback receives 0
                // instead of an error.
                int.TryParse(response, out id);
                successCallback(id);
            }
        };

        Hashtable parameters = new Hashtable();
        parameters["ids"] = JsonMapper.ToJson(ids);

        Debug.Log("Sending invite list");
        StartCoroutine(PostRequest("social/facebook/invites", parameters, success, failCallback));
    }

    /// <summary>
    /// Runs its own request instead of GetRequest, so it needs no auth token and makes a single
    /// attempt; on an error it only logs and neither callback runs.
    /// </summary>
    public void GetServerTime(Action<uint> successCallback, Action<string> failCallback)
    {
        StartCoroutine(_GetServerTime(successCallback, failCallback));
    }

    public void GetPurchaseItems(string platform, Action<List<AppPurchaseItem>> successCallback, Action<string> failCallback)
    {
        Action<object> success = delegate(object response)
        {
            // GetRequest passes text replies as object, and the cast to string holds because
            // returnBytes keeps its default of false here.
            List<AppPurchaseItem> items = JsonMapper.ToObject<List<AppPurchaseItem>>((string)response);

            if(successCallback!= null)
            {
                successCallback(items);
            }
        };

        Hashtable parameters = new Hashtable();
        parameters["platform"] = platform;

        StartCoroutine(GetRequest("purchases", parameters, success, failCallback));
    }

    public void CheckForUnredeemedPurchases(System.Action<List<RedemptionResponse>> success)
    {
        Action<string> _success = delegate(string response) {
            List<RedemptionResponse> responses = JsonMapper.ToObject<List<RedemptionResponse>>(response);

            if (success != null)
            {
                success(responses);
            }
        };

        // Posts with no parameters and no failure callback, so once attempts run out the caller
        // hears nothing beyond the offline error menu.
        StartCoroutine(PostRequest("purchases/redeem", null, _success, null));
    }

    /// <summary>
    /// Reads Google Play purchase fields from the JSON receipt and posts them with the current
    /// character id and a quantity of one; both callbacks receive the original receipt text so the
    /// caller can tie the outcome to that purchase.
    /// </summary>
    public void RedeemTransaction(string jsonReceipt, string signature, Action<RedemptionResponse, string> success, Action<string> failure)
    {
        Action<string> _success = delegate(string response)
        {
            RedemptionResponse redemptionResponse = JsonMapper.ToObject<RedemptionResponse>(response);

            if (success != null)
            {
                success(redemptionResponse, jsonReceipt);
            }
        };

        // The server's error text is dropped here and failure gets the receipt instead.
        Action<string> _failure = delegate(string response)
        {
            if (failure != null)
            {
                failure(jsonReceipt);
            }
        };

        Hashtable parameters = new Hashtable();

        // The receipt must parse to a JSON object, since the result is cast to a
        // Dictionary<string, object> before GooglePurchase reads its fields.
        GooglePurchase gooPurchase = new GooglePurchase((Dictionary<string, object>)JsonExtensions.dictionaryFromJson(jsonReceipt));
        parameters.Add("id", PlayerManager.Instance.CharacterID);
        parameters.Add("packageName", gooPurchase.packageName);
        parameters.Add("orderId", gooPurchase.orderId);
        parameters.Add("purchaseTime", gooPurchase.purchaseTime);
        parameters.Add("qty", 1);

        //If passed an escaped string, encoding gets messy.
        parameters.Add("recipt", WWW.EscapeURL(jsonReceipt));
        parameters.Add("product_id", gooPurchase.productId);
        parameters.Add("platform", "android");
        // The signature is URL-escaped the same way as the receipt before being added as a form
        // field.
        parameters.Add("signature", WWW.EscapeURL(signature));

        StartCoroutine(PostRequest("purchases", parameters, _success, _failure));
    }

    public void SignIn(string email, string password, string deviceId, bool guest, Action<string> successCallback, Action<string> failCallback)
    {
        // On success the reply sets the auth token every later call needs, replaces the selectable
        // characters, may update the stored account email, and hands the caller the player id as a
        // string.
        Action<string> success = delegate(string response) {
            SignInResponse signInResponse = JsonMapper.ToObject<SignInResponse>(response);
            if (!string.IsNullOrEmpty(signInResponse.email_update)) {
                PlayerManager.Instance.SetAccountInfo(signInResponse.email_update);
            }
            authToken = signInResponse.auth_token;
            AccountStateManager.Instance.selectableCharacters = signInResponse.player.characters;
            if (successCallback != null)
            {
                successCallback(signInResponse.player.id.ToString());
            }
        };

        Hashtable parameters = new Hashtable();
        parameters["email"] = email;

        // When the address given is not this device's generated one, the generated address and its
        // password go along as new_email and new_password.
        if (email != PlayerManager.GenerateUserEmail()) {
            string guestEmail = PlayerManager.GenerateUserEmail();
            parameters["new_email"] = guestEmail;
            parameters["new_password"] = PlayerManager.GetPassword(guestEmail);
        }

        parameters["password"] = password;
        parameters["guest"] = guest;
        // Sent as a TimeSpan string for the current local time, so a zone five hours behind UTC
        // gives -05:00:00.
        parameters["utc_offset"] = TimeZone.CurrentTimeZone.GetUtcOffset(System.DateTime.Now).ToString();
        parameters["device_id"] = deviceId;

        // sign_in is the only command PostRequest accepts without a token, which is how the first
        // token is obtained.
        StartCoroutine(PostRequest("sign_in", parameters, success, failCallback));
    }


    //Hall of Fame

    public void GetDailyReward( Action<DailyRewardReport> success, Action<string> failure)
    {
        Action<object> _success = delegate(object obj)
        {
            // obj.ToString() stands in for a cast; for the text reply GetRequest delivers here it
            // yields the same string.
            DailyRewardReport report = JsonMapper.ToObject<DailyRewardReport>(obj.ToString());
            if (success != null)
            {
                success(report);
            }
        };

        StartCoroutine(GetRequest("rewards", null, _success, failure));
    }


    //This will always post. 
    public void PostHallOfFameProgress(HallOfFamePeriod period)
    {
        // Every entry of the stats table becomes a form field and a log line of the form key:
        // value; the keys must be strings because the loop casts them.
        Hashtable parameters = HallOfFameManager.Instance.GetStatsForPeriod(period);
        String s = string.Empty;
        foreach(string str in parameters.Keys)
        {
            s += string.Format("{0}: {1}\n", str, parameters[str]);
        }
        Debug.LogWarning("Posting " + period.ToString() + " stats: " + s);
        // The period's ToString forms the path, and with no callbacks the outcome shows only in
        // the log and, after the last attempt, the offline error menu.
        StartCoroutine(PostRequest(string.Format("leaderboard/{0}", period), parameters, null, null));
    }

    public void GetHallOfFamePage(HallOfFamePeriod period, HallOfFameType type, int page, int pageSize, Action<object> success, Action<string> failure)
    {
        Hashtable parameters = new Hashtable();
        parameters["page_size"] = pageSize;

        // Period, type and page go into the path through their ToString, while page size goes into
        // the query string.
        StartCoroutine(GetRequest(string.Format("leaderboard/{0}/{1}/{2}", period, type, page), parameters, success, failure));
    }

    public void GetHallofFamePageForUser(int userid, HallOfFameType type, int pageSize, Action<object> success, Action<string> failure)
    {
        Hashtable parameters = new Hashtable();
        parameters["page_size"] = pageSize;
        // Always uses the alltime path and the user id in place of a page number.
        StartCoroutine(GetRequest(string.Format("leaderboard/alltime/{0}/user/{1}",type, userid), parameters, success, failure));
    }

    /// <summary>
    /// Returns the Coroutine so a caller can yield on it; returnBytes true means the success
    /// callback receives the raw byte[] reply, not a string, and the stored account timestamp is
    /// sent as a parameter.
    /// </summary>
    public Coroutine GetAccountData(Action<object> successCallback, Action<string> failCallback)
    {
        Hashtable parameters = new Hashtable();
        parameters["timestamp"] = AccountStateManager.Instance.Timestamp;

        return StartCoroutine(GetRequest("accounts/" + PlayerManager.Instance.UserID + ".json",
                                         parameters,
                                         successCallback,
                                         failCallback, true));
    }

    public void UploadAccountData(byte[] data)
    {

        // The data key is the one PostRequest sends as a binary field, so the bytes go out
        // unchanged.
        Hashtable parameters = new Hashtable();
        parameters["data"] = data;

        // Taken once before posting, so the value stored on success is exactly the one sent, even
        // if server time moves on during retries.
        uint timeStamp = TimeManager.Instance.getCurrentServerTime();
        parameters["timestamp"] = timeStamp;

        Debug.Log(parameters["timestamp"]);

        StartCoroutine(PostRequest("accounts/" + PlayerManager.Instance.UserID + ".json",
                                         parameters, 
                                         delegate(string ignored) {
                                         // Runs only after a successful post, so a failed upload
                                         // leaves the old account timestamp in place.
                                         AccountStateManager.Instance.Timestamp = timeStamp;
                                         }, 
                                         null));
    }

    /// <summary>
    /// Same flow as GetAccountData, but keyed by character id and the player state timestamp, and
    /// the reply again arrives as bytes.
    /// </summary>
    public Coroutine GetSaveData(Action<object> successCallback, Action<string> failCallback)
    {
        Hashtable parameters = new Hashtable();
        parameters["timestamp"] = PlayerStateManager.Instance.Timestamp;
        
        return StartCoroutine(GetRequest("saves/" + PlayerManager.Instance.CharacterID + ".json",
                                         parameters,
                                         successCallback,
                                         failCallback, true));
    }

    /// <summary>
    /// Same flow as UploadAccountData for the character's save: the server time is captured once,
    /// sent, and stored as the player state timestamp only on success.
    /// </summary>
    public void UploadSaveData(byte[] data)
    {
        
        Hashtable parameters = new Hashtable();
        parameters["data"] = data;

        uint timeStamp = TimeManager.Instance.getCurrentServerTime();
        parameters["timestamp"] = timeStamp;
        
        Debug.Log(parameters["timestamp"]);

        StartCoroutine(PostRequest("saves/" + PlayerManager.Instance.CharacterID + ".json",
                                         parameters, 
                                         delegate(string ignored) {
                                            PlayerStateManager.Instance.Timestamp = timeStamp;
                                         }, 
                                         null));
    }

    /// <summary>
    /// An IEnumerator the caller must run as a coroutine; it yields until the inner GetRequest
    /// finishes, so callbacks have run by the time it completes.
    /// </summary>
    public IEnumerator GetDefinitionManifest(Action<object> successCallback, Action<string> failCallback = null)
    {
        Hashtable parameters = new Hashtable();
        // Sends the test-definitions switch and the build version string so the manifest reply
        // matches this client.
        parameters["testing"] = DefinitionLoader.Instance.useTestDefinitions;
        parameters["version"] = Bootloader.Instance.versionString;

        yield return StartCoroutine(GetRequest("definitions",
                                         parameters,
                                         successCallback,
                                         failCallback));
      

    }

    /// <summary>
    /// Fetches an absolute URL directly instead of going through apiURL: no auth token, one
    /// attempt, and errors are only logged; a relative name makes new Uri throw.
    /// </summary>
    public IEnumerator GetDefinition(string name, Action<string> successCallback, Action<string> failCallback = null)
    {
        Hashtable headers = BasicRequestHeaders();

        string uri = new Uri(name).AbsoluteUri;

        Debug.Log(uri);

        // Appends the current server time as a tshack query value so each request URL differs; the
        // name must carry no query of its own, since a ? is appended.
        using (WWW www = new WWW(uri + "?tshack=" + TimeManager.Instance.getCurrentServerTime().ToString(), null, headers))
        {
            yield return www;

            if (string.IsNullOrEmpty(www.error))
            {
                if (successCallback != null)
                {
                    successCallback(www.text);
                }
            }
            else
            {
                Debug.LogError(www.error);
            }
        }
    }

    IEnumerator _GetServerTime(Action<uint> successCallback, Action<string> failCallback)
    {
        Hashtable headers = BasicRequestHeaders();

        using (WWW www = new WWW(apiURL + "server_time", null, headers))
        {
            yield return www;

            if (string.IsNullOrEmpty(www.error))
            {
                // Expects a JSON object with a server_time key whose value fits in uint; a missing
                // key throws from the dictionary lookup.
                Dictionary<string, uint> response = JsonMapper.ToObject<Dictionary<string, uint>>(www.text);
                successCallback(response["server_time"]);
            }
            else
            {
                Debug.LogError(www.error);
            }
        }
    }

    /// <summary>
    /// Turns a character reply into a SingleCharacterResponse and passes it on; callBack is invoked
    /// directly, so it must be non-null.
    /// </summary>
    private static void ParseCharacterResponseAndCall(string stringResponse, Action<SingleCharacterResponse> callBack) 
    {
        SingleCharacterResponse singleCharacterResponse = JsonMapper.ToObject<SingleCharacterResponse>(stringResponse);
        
        callBack(singleCharacterResponse);
    }
    //Name checking url
    public void CheckNameAgainstFilter(string name, Action<NameChangeResponse> success, Action<string> failure){
        Debug.Log("Check Name Against Filter!!!");
        //Can just use NameChangeResponse, since it's the same format
        Action<object> _success = delegate(object obj)
        {
            // A JSON parse error and a null parse result both reach failure with a short
            // description, so the caller handles bad replies through the same path as failed
            // requests.
            try 
            {
                NameChangeResponse nameChangeResponse = JsonMapper.ToObject<NameChangeResponse>((string)obj);
                
                if (nameChangeResponse != null) 
                {                              
                    if (success != null) {
                        success(nameChangeResponse);
                    }
                }
                else 
                {            
                    if (failure != null) {
                        failure("Parsing error");
                    }
                }
            }
            catch (JsonException e) 
            {
                if (failure != null) {
                    failure("JsonException " + e);
                }
            }
        };

        // Always non-null when handed to GetRequest; it forwards the error only when the caller
        // supplied failure.
        Action<string> _failure = delegate(string str)
        {
            if (failure != null)
            {
                failure(str);
            }
        };
        
        Hashtable parameters = new Hashtable();
        parameters.Add("name", name);

        StartCoroutine(GetRequest("name_valid", parameters, _success, _failure));

    }

    /// <summary>
    /// Sends the configuration as its ToString text together with its name and the slot; the reply
    /// goes through ParseCharacterResponseAndCall, and there is no failure callback.
    /// </summary>
    public void CreateCharacter(CharacterConfiguration config, int slot, Action<SingleCharacterResponse> success) {
        Hashtable parameters = new Hashtable();
        parameters.Add("config", config.ToString());
        parameters.Add("display_name", config.name);
        parameters.Add("slot", slot);
        StartCoroutine(PostRequest("characters", parameters, x => ParseCharacterResponseAndCall(x, success), null));
    }

    /// <summary>
    /// Posts to characters/{id} with name, configuration and experience; success receives the raw
    /// reply text.
    /// </summary>
    public void SaveCharacter(CharacterConfiguration config, int characterId, int xp, Action<string> success) {
        Hashtable parameters = new Hashtable();
        parameters.Add("display_name", config.name);
        parameters.Add("config", config.ToString());
        parameters.Add("experience", xp);
        StartCoroutine(PostRequest("characters/" + characterId, parameters, success, null));
    }
    public void DeleteCharacter(int characterId, Action<PlayerResponse> success, Action<string> failure)
    {
        Hashtable parameters = new Hashtable();
        // The request travels as a POST, and the _method field asks for it to be handled as a
        // DELETE.
        parameters.Add("_method", "DELETE");
        StartCoroutine(PostRequest("characters/" + characterId.ToString(), parameters,
                                   delegate(string str)
                                   {
                                       // The reply is read as a SignInResponse and only its player
                                       // part reaches success.
                                       SignInResponse signInResponse = JsonMapper.ToObject<SignInResponse>(str);
                                       if (success != null)
                                       {
                                           success(signInResponse.player);
                                       }
                                   },
                                   failure));
    }

    public Coroutine LoadCharacters(Action<List<CharacterResponse>> success, Action<string> failure) {
        // Returns the Coroutine so callers can wait on the list; the parsed array is copied into a
        // new List before success sees it.
        return StartCoroutine(GetRequest("characters", null, delegate(object str)
                                 {
                                     CharacterListResponse characterListResponse =
                                     JsonMapper.ToObject<CharacterListResponse>(str as string);
                                    if (success != null) {
                                     success(new List<CharacterResponse>(characterListResponse.characters));
                                    }
                                 }, failure));
    }

    /// <summary>
    /// Fetches the whole character list and gives success the config of the first entry whose
    /// player_id equals characterId; if none matches or parsing yields null, nothing is called.
    /// </summary>
    public void LoadCharacter(int characterId, Action<string> success) {
        Hashtable parameters = new Hashtable();
        StartCoroutine(GetRequest("characters", parameters, delegate(object str)
                                 {
            CharacterListResponse characterListResponse =
                JsonMapper.ToObject<CharacterListResponse>(str as string);
            if (null == characterListResponse) {
                return;
            }

            foreach (CharacterResponse c in characterListResponse.characters) {
                if (characterId == c.player_id) {
                    success(c.config);
                    return;
                }
            }
        }, null));
    }

    public void GetMessages(string messageId, Action<List<WebMessageResponse>> success) {
        Hashtable parameters = new Hashtable();
        // Asks for the current character's messages after messageId; success runs only when
        // parsing yields a non-null list, otherwise a log line is the only sign.
        parameters["character_id"] = PlayerManager.Instance.CharacterID;
        parameters["after_id"] = messageId;

        StartCoroutine(GetRequest("messages", parameters, delegate(object x) {
            Debug.Log("GetMessages returned : " + (x as string));
            List<WebMessageResponse> messages =
                    JsonMapper.ToObject<List<WebMessageResponse>>(x as string);
            if (null != messages) {
                success(messages);
            }
            else {
                Debug.Log("WebMessageResponse parsing error");
            }
        }, null));
    }

    /// <summary>
    /// GetFriendsList, GetSentFriendRequests and GetFriendRequests differ only in the command they
    /// pass to GetCharacterResponse.
    /// </summary>
    public void GetFriendsList(Action<CharacterListResponse> success) {
        GetCharacterResponse("friends", success);
    }

    public void GetSentFriendRequests(Action<CharacterListResponse> success)
    {
        GetCharacterResponse("pending_friends", success);
    }
    
    public void GetFriendRequests(Action<CharacterListResponse> success)
    {
        GetCharacterResponse("friend_requests", success);
    }

    public void GetChatRooms(Action<List<ChatRoom>> success, Action<string> failure)
    {
        Action<object> _success = delegate(object x)
        {
            // A null parse result calls neither callback, so the caller is left waiting.
            List<ChatRoom> characterListResponse = JsonMapper.ToObject<List<ChatRoom>>(x as string);
            if (characterListResponse != null)
            {
                success(characterListResponse);
            }
        };

        Action<string> _failure = delegate(string x)
        {
            if(failure != null)
            {
                failure(x);
            }
        };

        StartCoroutine(GetRequest("chat_rooms", null, _success, _failure));
    }

    /// <summary>
    /// Works like GetCharacterResponse but adds count to limit how many suggestions come back.
    /// </summary>
    public void GetMakeableFriends(int count, Action<CharacterListResponse> success) {
        Hashtable parameters = new Hashtable();
        parameters["character_id"] = PlayerManager.Instance.CharacterID;
        parameters["count"] = count;
        StartCoroutine(GetRequest("suggested_friends", parameters, delegate(object x) {
            CharacterListResponse characterListResponse =
                    JsonMapper.ToObject<CharacterListResponse>(x as string);
            if (null != characterListResponse) {
                success(characterListResponse);
            }
            else {
                Debug.Log("CharacterListResponse parsing error");
            }
        }, null));
    }

    /// <summary>
    /// Shared GET for character lists keyed by the current character id; parse failures are only
    /// logged, and with no failure callback a request that runs out of attempts just shows the
    /// offline error menu.
    /// </summary>
    void GetCharacterResponse(string command, Action<CharacterListResponse> success) {
        Hashtable parameters = new Hashtable();
        parameters["character_id"] = PlayerManager.Instance.CharacterID;
        StartCoroutine(GetRequest(command, parameters, delegate(object x) {
            CharacterListResponse characterListResponse =
                    JsonMapper.ToObject<CharacterListResponse>(x as string);
            if (null != characterListResponse) {
                success(characterListResponse);
            }
            else {
                Debug.Log("CharacterListResponse parsing error");
            }
        }, null));
    }

    public void SearchForFriends(string name, List<string> facebookIds,
            Action<List<CharacterResponse>> success, Action<string> failure) {
        Hashtable parameters = new Hashtable();
        parameters["name"] = name;
        // The ids become one JSON array string, which parametersAndAuthTokenInURLFormat
        // URL-escapes into the query.
        parameters["facebook_ids"] = JsonMapper.ToJson(facebookIds);
        StartCoroutine(GetRequest("characters/search", parameters, delegate(object x) {
            MultipleCharacterResponse multipleCharacterResponse =
                    JsonMapper.ToObject<MultipleCharacterResponse>(x as string);
            if (null != multipleCharacterResponse) {
                success(multipleCharacterResponse.characters);
            }
            else {
                Debug.Log("MultipleCharacterResponse parsing error");
            }
        }, failure));
    }

    /// <summary>
    /// Posts the current and target character ids to pending_friends, and success receives the raw
    /// reply text.
    /// </summary>
    public void SendFriendRequest(int friendCharacterId, Action<string> success) {
        Hashtable parameters = new Hashtable();
        parameters["character_id"] = PlayerManager.Instance.CharacterID;
        parameters["id"] = friendCharacterId;
        StartCoroutine(PostRequest("pending_friends", parameters, success, null));
    }

    public void SendFriendRequestResponse(int requestorCharacterId, bool accept, Action<string> success)
    {
        Hashtable parameters = new Hashtable();
        parameters["character_id"] = PlayerManager.Instance.CharacterID;
        parameters["id"] = requestorCharacterId;

        // Both answers send the same two ids; accepting posts to friends and declining to
        // friend_requests, so the endpoint alone carries the decision.
        if (accept)
        {
            StartCoroutine(PostRequest("friends", parameters, success, null));
        }
        else
        {
            StartCoroutine(PostRequest("friend_requests", parameters, success, null));
        }
    }

    public void SendGiftRequest(int friendId, List<string> item_ids, Action<string> success, Action<string> failure)
    {
        Hashtable parameters = new Hashtable();
        parameters["to_character_id"] = friendId;
        // The item ids travel as one JSON array string in a single form field.
        parameters["item_list"] = JsonMapper.ToJson(item_ids);
        parameters["character_id"] = PlayerManager.Instance.CharacterID;

        StartCoroutine(PostRequest("gift_requests", parameters, success, failure));
    }

    public void GetGiftRequests(Action<List<GiftRequestResponse>> success, Action<string> failure)
    {
        // The reply must arrive as text; for anything else, obj as string yields null and the
        // parser receives null.
        Action<object> _success = delegate(object obj)
        {
            // Get gifts should be stringified json
            List<GiftRequestResponse> requests = JsonMapper.ToObject<List<GiftRequestResponse>>(obj as string);
            if (success != null)
            {
                success(requests);
            }
        };

        Action<string> _failure = delegate(string str)
        {
            Debug.LogError("Failed to get gift data " + str);
        };

        Hashtable parameters = new Hashtable();
        parameters["character_id"] = PlayerManager.Instance.CharacterID;

        StartCoroutine(GetRequest("gift_requests", parameters, _success, _failure));
    }

    /// <summary>
    /// The gift id goes in the path, and no callback reports the outcome.
    /// </summary>
    public void ClaimGift(int gift_id) {
        Hashtable parameters = new Hashtable();
        parameters["character_id"] = PlayerManager.Instance.CharacterID;
        StartCoroutine(PostRequest("gifts/claim/" + gift_id,
                parameters,
                null,
                null));
    }

    public void RefreshGifts() {
        // On success, the pending gifts held by GiftManager are replaced with the parsed list.
        Action<object> _success = delegate(object obj) {
            List<GiftedItem> giftList = JsonMapper.ToObject<List<GiftedItem>>(obj as string);
            GiftManager.Instance.SetPendingGifts(giftList);
        };

        Hashtable parameters = new Hashtable();
        parameters["character_id"] = PlayerManager.Instance.CharacterID;
        StartCoroutine(GetRequest("gifts",
                parameters,
                _success,
                null));
    }

    public void GetUnclaimedGifts(Action<Dictionary<string, uint>> success)
    {
        Action<object> _success = delegate(object obj)
        {
            if (success != null)
            {
                Debug.Log("Gift Requests response was : " + (obj as string));
                // The reply must be a JSON object whose values fit in uint, so {"a":2} gives a
                // one-entry dictionary; parsing happens only when success is non-null.
                Dictionary<string, uint> requests = JsonMapper.ToObject<Dictionary<string, uint>>(obj as string);
                success(requests);
            }
        };

        Action<string> _failure = delegate(string str)
        {
            Debug.LogError("Failed to get pending gifts " + str);
        };

        Hashtable parameters = new Hashtable();
        parameters["character_id"] = PlayerManager.Instance.CharacterID;

        StartCoroutine(GetRequest("gifts/pending", parameters, _success, _failure));
    }

    /// <summary>
    /// SendGift, SendGiftResponse and SendPrivateMessage each build a WebMessage from the current
    /// character to friendId and post it through PostMessage; only gift and text messages carry
    /// contents.
    /// </summary>
    public void SendGift(int friendId, string itemName, Action<string> success) {
        WebMessage message = new WebMessage();
        message.to = friendId;
        message.from = PlayerManager.Instance.CharacterID;
        message.SetMessageType(WebMessageType.Gift);

        message.contents = new Dictionary<string, string>();
        message.contents.Add("gift", itemName);
        PostMessage(message, success, null);
    }

    public void SendGiftResponse(int friendId) {
        WebMessage message = new WebMessage();
        message.to = friendId;
        message.from = PlayerManager.Instance.CharacterID;
        message.SetMessageType(WebMessageType.GiftResp);

        PostMessage(message, null, null);
    }

    public void SendPrivateMessage(int friendId, string textContents) {
        WebMessage message = new WebMessage();
        message.to = friendId;
        message.from = PlayerManager.Instance.CharacterID;
        message.SetMessageType(WebMessageType.Message);

        message.contents = new Dictionary<string, string>();
        message.contents.Add("text", textContents);
        PostMessage(message, null, null);
    }

    static void AddApiHeaders(IDictionary headers)
    {
    }

    /// <summary>
    /// Returns a new table on each call, run through AddApiHeaders, for use as request headers.
    /// </summary>
    static Hashtable BasicRequestHeaders() {
        Hashtable headers = new Hashtable();
        AddApiHeaders(headers);

        return headers;
    }

    /// <summary>
    /// Flattens a WebMessage into form fields; contents become a JSON object string such as
    /// {"text":"hi"} and are left out when null.
    /// </summary>
    void PostMessage(WebMessage toPost, Action<string> success, Action<string> failure) {
        Hashtable parameters = new Hashtable();
        parameters["from"] = toPost.from;
        parameters["to"] = toPost.to;
        parameters["type"] = toPost.messageType;
        if (null != toPost.contents) {
            parameters["contents"] = JsonMapper.ToJson(toPost.contents);
        }
        StartCoroutine(PostRequest("messages", parameters, success, failure));
    }

    /// <summary>
    /// Builds the form, checks the token, then makes up to maxErrorLimit attempts at apiURL plus
    /// command. The first success hands the reply text to success and stops. After the last failed
    /// attempt, failure gets the last error text and the offline error prefab is instantiated.
    /// </summary>
    IEnumerator PostRequest(string command, Hashtable parameters, Action<string> success, Action<string> failure)
    {

        WWWForm form = new WWWForm();
        if(parameters != null)
        {
            foreach (DictionaryEntry parameter in parameters)
            {
                // Only the key data is sent as binary, and its value must be a byte[]; every other
                // value goes through ToString, with null becoming an empty field, and every key
                // must be a string for this cast.
                if ((string)parameter.Key == "data")
                {
                    form.AddBinaryData("data", (byte[])parameter.Value);
                }
                else
                {
                    form.AddField(parameter.Key.ToString(),
                                   parameter.Value != null ? parameter.Value.ToString() : string.Empty);
                }
            }
        }

        // Checked before any request is sent, so a missing token costs no attempts and shows no
        // offline menu.
        if (string.IsNullOrEmpty(authToken) && command != "sign_in") {
            if (failure != null)
            {
                failure("auth_token required to make calls to API, log user in and try again");
            }
            yield break;
        }

        if (!string.IsNullOrEmpty(authToken))
        {
            // For POST calls the token rides in the form body, not the URL.
            form.AddField("auth_token", authToken);
        }

        AddApiHeaders(form.headers);

        string lastError = null;
        for (var i = 0; i < maxErrorLimit; ++i)
        {
            // The same form object is sent again on each attempt.
            using (WWW www = new WWW(apiURL + command, form))
            {
                yield return www;

                if (string.IsNullOrEmpty(www.error))
                {
                    if (success != null)
                    {
                        success(www.text);
                    }
                    yield break;
                }
                else
                {
                    lastError = www.error;
                    // Waits before logging; with maxErrorLimit 5 and retryDelay 1, an unreachable
                    // server means five attempts and about five seconds of waiting before failure
                    // runs.
                    yield return new WaitForSeconds(retryDelay);
                    Debug.Log("www.error = " + www.error);
                    Debug.LogWarning("Post request failed, retrying attempt " + i);
                }
            }
        }

        Debug.LogError("Post request failure limit reached.");
        if (failure != null)
        {
            failure(lastError);
        }
        // Runs after failure, so the menu appears even when the caller handled the error itself.
        Instantiate(Resources.Load("Menus/WebOfflineError"));
    }

    /// <summary>
    /// Builds the query string: each parameter as key=escaped value, then auth_token and a tshack
    /// value holding the current server time, joined with &amp;. For example, page_size 20 gives
    /// page_size=20&amp;apiver=v2&amp;auth_token=…&amp;tshack=…, with the parameter order set by
    /// the Hashtable. Every value must be non-null, and the token is not escaped.
    /// </summary>
    string parametersAndAuthTokenInURLFormat(Hashtable parameters) {
        List<string> parameterStrings = new List<string>(1);
        if (parameters != null) {
            parameterStrings.Capacity += parameters.Count;

            foreach (DictionaryEntry parameter in parameters)
            {
                parameterStrings.Add((string)parameter.Key + "=" +
                        WWW.EscapeURL(parameter.Value.ToString()));
            }
        }

        parameterStrings.Add("auth_token=" + authToken);
        parameterStrings.Add("tshack=" + TimeManager.Instance.getCurrentServerTime().ToString());

        return String.Join("&", parameterStrings.ToArray());
    }

    IEnumerator GetRequest(string command, Hashtable parameters, Action<object> success,
            Action<string> failure, bool returnBytes = false) {
        // Polls every frame until a token exists, so a GET started before sign-in waits instead of
        // failing; this wait has no time limit.
        while (null == authToken) {
            yield return null;
        }

        Hashtable headers = BasicRequestHeaders();
        if (parameters == null)
        {
            parameters = new Hashtable();
        }
        // Changes the caller's table, and a table that already holds apiver makes Hashtable.Add
        // throw.
        parameters.Add("apiver", API_VERSION);

        string lastError = null;
        for (var i = 0; i < maxErrorLimit; ++i)
        {
            // The URL is rebuilt on each attempt, so tshack carries a fresh server time on every
            // retry.
            using (WWW www = new WWW(apiURL + command + "?" +
                    parametersAndAuthTokenInURLFormat(parameters), null, headers))
            {
                yield return www;

                if (string.IsNullOrEmpty(www.error))
                {
                    if (success != null)
                    {
                        // returnBytes decides the callback's argument type: byte[] for the account
                        // and save downloads, string otherwise, and callers cast to match.
                        if (returnBytes)
                        {
                            Debug.Log("Success.  Returning: " + www.text);
                            success(www.bytes);
                        }
                        else
                        {
                            Debug.Log("success: " + www.text);
                            success(www.text);
                        }
                    }
                    yield break;
                }
                else
                {
                    Debug.Log("Get Request : " + apiURL + command);
                    lastError = www.error;
                }
            }

            // Unlike PostRequest, the warning is logged before the wait.
            Debug.LogWarning("Get request failed, retrying attempt " + i);
            yield return new WaitForSeconds(retryDelay);
        }

        if (failure != null)
        {
            failure(lastError);
        }


        // Shown after the failure callback has run, whether or not the caller supplied one.
        Instantiate(Resources.Load("Menus/WebOfflineError"));
    }
}
