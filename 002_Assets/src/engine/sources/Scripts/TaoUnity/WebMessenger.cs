/*
 * Connects the game to a CometD (Bayeux) server over long polling, subscribes to this character's
 * private channel, and routes incoming messages to game managers and to registered handlers.
 * Messages arrive by two paths: the queue handed to WebMessageListener, drained every
 * messageQueuePollingPeriod, and periodic REST calls through WebRequestManager.GetMessages, which
 * also refresh friends and friend requests. Both paths end in ProcessMessage, which handles
 * built-in types addressed to this character and then calls DoDispatch. Reset tears the client
 * down through Shutdown and restarts connect and both polling coroutines. connect installs
 * CurrentClient only after the handshake, a valid CharacterID and teardown of the old client.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting;
using UnityEngine;
using Cometd.Client;
using Cometd.Client.Transport;
using Cometd.Bayeux.Client;
using Cometd.Bayeux;
using LitJson;

/// <summary>
/// A web messenger communicates with the server.
/// It uses Long polling to send and receive JSON dictionaries
/// </summary>
public class WebMessenger : MonoBehaviour
{

    /// <summary>
    /// Each message type maps to one multicast delegate, built up and taken apart by AddTypeHandler
    /// and RemoveTypeHandler, and invoked by DoDispatch after built-in processing.
    /// </summary>
    public Dictionary<WebMessageType, WebMessageHandler> dispatchNetwork;
    /// <summary>
    /// Set in Awake, so the most recently awakened messenger is the one Instance returns.
    /// </summary>
    private static WebMessenger _instance;

    public string serverURL;
    public string overrideURL;
    /// <summary>
    /// When true, Awake copies overrideURL into serverURL before any connect reads it.
    /// </summary>
    public bool useOverride;

    public static WebMessenger Instance
    {
        get { return _instance; }
    }

    /// <summary>
    /// Null between Shutdown and the end of connect; GetNamedChannel returns null then, so sends
    /// only log an error.
    /// </summary>
    private Cometd.Client.BayeuxClient CurrentClient { get; set; }

    private WebMessageListener myListener;
    /// <summary>
    /// Holds the client being torn down; connect waits until this is null before installing its new
    /// client.
    /// </summary>
    private BayeuxClient oldClient;
    /// <summary>
    /// connecting is true from the start of connect until the handshake finishes or throws, and
    /// connected is true after that; OnStartConnect starts nothing while either is set.
    /// </summary>
    private bool connected = false, connecting = false;

    /// <summary>
    /// The same queue is given to WebMessageListener in OnStateLoaded, so every access here takes a
    /// lock on it.
    /// </summary>
    private Queue<WebMessage> sharedMessageQueue;
    /// <summary>
    /// Passed to GetMessages and stored under LAST_SEEN_MESSAGE_ID, starting from the stored value
    /// in OnStateLoaded.
    /// </summary>
    private string lastSeenMessageId = null;

    void Start()
    {
        
    }

    void Awake()
    {

        _instance = this;

        dispatchNetwork = new Dictionary<WebMessageType, WebMessageHandler>();

        if(useOverride)
        {
            serverURL = overrideURL;
        }

        sharedMessageQueue = new Queue<WebMessage>();

    }

    /// <summary>
    /// Set by ConnectionListener on an Unknown client error; Update performs the Reset on the next
    /// frame, and volatile keeps the write visible across threads.
    /// </summary>
    private volatile bool resetRequested = false;
    void Update()
    {
        if(resetRequested)
        {
            resetRequested = false;
            Reset();
        }
    }

    private bool paused = false;
    /// <summary>
    /// The flag toggles on each call, so Reset runs on the second call and every second call after
    /// it.
    /// </summary>
    void OnApplicationPause()
    {
        if(paused)
        {
            Reset();
        }
        paused = !paused;
    }

    void OnStateLoaded()
    {
        // Reset starts connect, which waits 0.2 s before building a client, so myListener is
        // assigned before any subscription uses it.
        Reset();

        myListener = new WebMessageListener(sharedMessageQueue);
        // Falls back to an empty string when no entry is stored.
        lastSeenMessageId = PlayerStateManager.Instance.GetEntry("LAST_SEEN_MESSAGE_ID", string.Empty);
    }

    public void OnStartConnect()
    {
        if(!enabled)
        {
            return;
        }

        // A CharacterID of -1 means there is no character yet, and no private channel name can be
        // built.
        if(PlayerManager.Instance.CharacterID == -1)
        {
            return;
        }

        if(!connecting && !connected)
        {
            // The polling coroutines are started by name so that Shutdown and connect's handshake
            // failure path can stop them with StopCoroutine(string).
            StartCoroutine(connect(serverURL));
            StartCoroutine("PollMessageQueue");
            StartCoroutine("PollServerMessages");
        }
    }

    public void Reset()
    {
        // Shutdown clears connecting and connected only when a client is installed; if Reset runs
        // mid-connect, the flags stay set and OnStartConnect starts nothing.
        Shutdown();
        OnStartConnect();
    }

    private void Shutdown()
    {
        // Moving the client into oldClient before teardown makes connect's wait loop hold off
        // until teardown completes.
        oldClient = CurrentClient;
        CurrentClient = null;

        if(oldClient != null)
        {
            oldClient.resetSubscriptions();
            oldClient.abort();
            oldClient.disconnect();
            connecting = false;
            connected = false;
            StopCoroutine("PollMessageQueue");
            StopCoroutine("PollServerMessages");
            // Blocks for up to 3000 ms while the aborted client's send queue drains.
            bool success = oldClient.waitForEmptySendQueue(3000);
            oldClient = null;
        }
    }

    void OnDestroy()
    {
        Shutdown();
    }

    IEnumerator connect(string url)
    {
        if(!enabled)
        {
            yield break;
        }

        connected = false;
        connecting = true;

        yield return new WaitForSeconds(0.2f);

        String cometdURL = url;
        List <ClientTransport> transportList = new List<ClientTransport>();
        // Long polling is the only transport offered to the client.
        transportList.Add(new LongPollingTransport(null));
        BayeuxClient newClient = new BayeuxClient(cometdURL, transportList);
        newClient.addExtension(new CharacterIdExtension());

        try
        {
            // On an exception, connecting is cleared and the pollers are stopped; connected stays
            // false, so a later OnStartConnect can try again.
            newClient.handshake();
        } catch (Exception ex) {
            Debug.LogError(string.Format("Exception during handshake: {0} {1}", ex.GetType(), ex.Message));
            connecting = false;
            StopCoroutine("PollMessageQueue");
            StopCoroutine("PollServerMessages");
        }

        if(!connecting)
        {
            yield break;
        }

        // Checks every 0.1 s with no timeout until the client reports both a handshake and a
        // connection.
        while(!newClient.Handshook || !newClient.Connected)
        {
            yield return new WaitForSeconds(0.1f);
        }

        connected = true;
        connecting = false;

        // The private channel name needs a real character id, so subscribing waits until the id is
        // no longer -1.
        while(PlayerManager.Instance.CharacterID == -1)
        {
            yield return new WaitForSeconds(0.5f);
        }

        while (oldClient != null)
        {
            yield return new WaitForSeconds(0.5f);
            Debug.LogWarning("Old client not cleared out yet");
        }

        // assign to CurrentClient after old connection has been cleared
        CurrentClient = newClient;
        newClient = null;

        // Subscribes to /character/<id> with null callbacks, so no ConnectionListener is attached
        // for this channel.
        SetupPrivateListener();
    }

    void SetupPrivateListener()
    {
        GetSubscribedChannel(NameOfPrivateChannel(PlayerManager.Instance.CharacterID), null, null);
    }

    /// <summary>
    /// Returns null when no client is installed, so callers must null-check.
    /// </summary>
    public IClientSessionChannel GetNamedChannel(string channelName)
    {
        if (CurrentClient == null)
            return null;

        return CurrentClient.getChannel(channelName);
    }

    /// <summary>
    /// Returns the channel after subscribing myListener to it. Returns null for a null name, a name
    /// containing '+', or no current client. Callbacks are wired only when both onSuccess and
    /// onFailure are non-null.
    /// </summary>
    public IClientSessionChannel GetSubscribedChannel(
        string channelName,
        Action<IClientSessionChannel> onSuccess,
        Action<string> onFailure)
    {
        if (channelName == null)
        {
            Debug.LogError("no channel name exists");
            return null;
        }

        if(channelName.Contains('+'))
        {
            Debug.LogError("Bad channel name: "+ channelName);
            return null;
        }
        
        IClientSessionChannel channel = GetNamedChannel(channelName);
        if(channel != null)
        {
            if(onSuccess != null && onFailure != null)
            {
                Debug.Log("Subscribing to channel with callbacks: " + channel.Id + " clientid: " + CurrentClient.Id);
                ConnectionListener joinListener =
                    new ConnectionListener(CurrentClient, onSuccess, onFailure);
                // The listener watches replies on the meta subscribe channel and detaches itself
                // after handling a reply.
                CurrentClient.getChannel(Channel.META_SUBSCRIBE).addListener(joinListener);
            }
                
            channel.subscribe(myListener);

            return channel;
        }
        else
            Debug.LogError("Failed to get bayeux channel: " + channelName);

        return null;
    }

    /// <summary>
    /// Delegates are combined, so adding the same handler twice makes it run twice per message;
    /// returns true in every case.
    /// </summary>
    public bool AddTypeHandler(WebMessageType type, WebMessageHandler handler)
    {
        if (dispatchNetwork.ContainsKey(type))
        {
            dispatchNetwork[type] += handler;
        }
        else
        {
            dispatchNetwork[type] = handler;
        }

        return true;
    }

    /// <summary>
    /// Removes one occurrence of the handler. When the delegate becomes empty, the key is dropped
    /// so DoDispatch skips the type. Returns false only if the type had no entry.
    /// </summary>
    public bool RemoveTypeHandler(WebMessageType type, WebMessageHandler handler)
    {
        if (dispatchNetwork.ContainsKey(type))
        {
            dispatchNetwork[type] -= handler;

            if (dispatchNetwork[type] == null)
            {
                dispatchNetwork.Remove(type);
            }

            return true;
        }

        return false;
    }

    public void SendMessageToCharacter(int characterId, WebMessage message)
    {
        // Messages to a character go on that character's private channel, e.g. 42 → /character/42.
        IClientSessionChannel channel = GetNamedChannel(NameOfPrivateChannel(characterId));
        if (channel == null)
        {
            Debug.LogError("Can't send message to character " + characterId + ", no named channel found");
            return;
        }
		channel.publish(message);
    }

    public void SendConfigRequest(int characterId)
    {
        SendConfigRequest(GetNamedChannel(NameOfPrivateChannel(characterId)));
    }

    /// <summary>
    /// Publishes this character's name and config, then applies the same values locally to
    /// ChatManager under this character's own id.
    /// </summary>
    public void SendConfigRequest(IClientSessionChannel channel)
    {
        if (channel == null)
        {
            Debug.LogError("Can't send config request to null channel");
            return;
        }
        WebMessage publishMessage = new WebMessage();
        publishMessage.SetMessageType(WebMessageType.ConfigRequest);
        publishMessage.from = PlayerManager.Instance.CharacterID;
        publishMessage.contents = new Dictionary<string, string>
        {
            {"name", CharacterManager.Instance.PlayerConfiguration.name},
            {"config", CharacterManager.Instance.PlayerConfiguration.ToString()}
        };
        SendMessageOnChannel(publishMessage, channel);
        ChatManager.Instance.UpdateCharacterConfig(
            publishMessage.from, 
            publishMessage.contents["name"], 
            publishMessage.contents["config"]
            );
    }

    /// <summary>
    /// For example, character 42 gives "/character/42".
    /// </summary>
    static string NameOfPrivateChannel(int characterId)
    {
        return "/character/" + characterId;
    }

    /// <summary>
    /// For example, character 42 gives "/private/42".
    /// </summary>
    public static string NameOfPrivateChatChannel(int characterId)
    {
        return "/private/" + characterId;
    }

    void SendMessageOnChannel(WebMessage message, IClientSessionChannel channel)
	{
		channel.publish(message);
	}



    public float messageQueuePollingPeriod = 0.5f;
    /// <summary>
    /// Every period, all messages queued since the last tick are processed in one batch.
    /// </summary>
    IEnumerator PollMessageQueue()
    {
        while (true)
        {
            yield return new WaitForSeconds(messageQueuePollingPeriod);

            ProcessMessageQueue();
        }
    }

    public float serverMessagePollingPeriod = 10;
    IEnumerator PollServerMessages()
    {
        // don't allow pauses smaller than 1 seconds... the server can't tell the difference
        const float timeBetweenRequests = 4.0f;
        // With the default period of 10, the wait is 6 s; each cycle adds two 2 s waits between
        // requests, so the three requests repeat about every 10 s. At a period of 4 or less, the
        // wait floors at 1 s, giving a cycle of about 5 s.
        float calculatedWaitTime = Mathf.Max(serverMessagePollingPeriod - timeBetweenRequests, 1f);

        while (true) 
        {
            yield return new WaitForSeconds(calculatedWaitTime);

            WebRequestManager.Instance.GetMessages(lastSeenMessageId, OnReceiveServerMessages);
            yield return new WaitForSeconds(2);
            WebRequestManager.Instance.GetFriendsList(FriendsManager.Instance.OnFriendsListUpdate);
            yield return new WaitForSeconds(2);
            WebRequestManager.Instance.GetFriendRequests(FriendsManager.Instance.OnFriendRequestsResponse);
        }
    }

    /// <summary>
    /// Converts REST results into WebMessages, parsing the JSON contents string into a string
    /// dictionary. lastSeenMessageId takes each id in list order, so it ends with the last one. It
    /// is stored once after the loop, and a null list returns without storing.
    /// </summary>
    void OnReceiveServerMessages(List<WebMessageResponse> messages)
    {
        if(messages == null) { return; }
        foreach (var resp in messages)
        {
            WebMessage message = new WebMessage();
            message.messageType = resp.type;
            message.from = resp.from;
            message.to = resp.to;

            if(resp.contents != null)
            {
                message.contents = JsonMapper.ToObject<Dictionary<string, string>>(resp.contents);
            }
            lastSeenMessageId = resp.id.ToString();

            ProcessMessage(message);
        }
        
        PlayerStateManager.Instance.AddEntry("LAST_SEEN_MESSAGE_ID", lastSeenMessageId, false);
    }

    /// <summary>
    /// Each message is dequeued under the lock but processed outside it, so handlers never run
    /// while holding the queue; the loop ends when the queue is empty.
    /// </summary>
    void ProcessMessageQueue()
    {
        WebMessage myMessage = null;
        do 
        {
            lock (sharedMessageQueue)
            {
                if (sharedMessageQueue.Count > 0)
                {
                    myMessage = sharedMessageQueue.Dequeue();
                }
                else myMessage = null;
            }
            if (myMessage != null)
            {
                ProcessMessage(myMessage);
            }
        } while (myMessage != null);

    }

    /// <summary>
    /// A config request from another character updates its stored config and is answered on the
    /// sender's private channel with this character's config. Otherwise, only messages addressed to
    /// this character go through the switch. Every message, including skipped ones, then reaches
    /// DoDispatch.
    /// </summary>
    void ProcessMessage(WebMessage myMessage)
    {
        // Config requests sent by this character itself fall through to the to-address check
        // instead of being answered.
        if (myMessage.GetMessageType() == WebMessageType.ConfigRequest && myMessage.from != PlayerManager.Instance.CharacterID)
        {
            ChatManager.Instance.UpdateCharacterConfig(
                myMessage.from, 
                myMessage.contents["name"], 
                myMessage.contents["config"]
                );
            WebMessage publishMessage = new WebMessage();
            publishMessage.SetMessageType(WebMessageType.ConfigRequestResp);
            publishMessage.from = PlayerManager.Instance.CharacterID;
            publishMessage.to = myMessage.from;
            publishMessage.contents = new Dictionary<string, string>
            {
                {"name", CharacterManager.Instance.PlayerConfiguration.name},
                {"config", CharacterManager.Instance.PlayerConfiguration.ToString()}
            };
            IClientSessionChannel channel = GetNamedChannel(NameOfPrivateChannel(myMessage.from));
            if(channel != null)
            {
				channel.publish(publishMessage);
            }
            else
            {
                Debug.LogError("Error processing message, " + myMessage.from + " is not a valid channel");
            }
        }
        else if (myMessage.to == PlayerManager.Instance.CharacterID)
        {
            switch (myMessage.GetMessageType())
            {
                case WebMessageType.ConfigRequestResp:
                    if (myMessage.contents.ContainsKey("name") && myMessage.contents.ContainsKey("config"))
                        ChatManager.Instance.UpdateCharacterConfig(
                            myMessage.from, 
                            myMessage.contents["name"], 
                            myMessage.contents["config"]
                            );
                    else
                        Debug.Log("myMessage is missing key for name or config");
                    break;
                case WebMessageType.Gift:
                    Debug.Log("Received Gift Message");
                    if(myMessage.contents.ContainsKey("gift"))
                    {
                        GiftManager.Instance.AddPendingGift(new GiftedItem(myMessage.contents["gift"], myMessage.from, myMessage.contents["id"]));
                    }
                    else
                    {
                        Debug.Log("myMessage.contents is missing key gift");
                    }
                    break;
                case WebMessageType.GiftResp:
                    Debug.Log("Received GiftResp Message");
                    WebRequestManager.Instance.RefreshGifts();
                    GiftManager.Instance.RefreshUnclaimedGifts();
                    break;
                case WebMessageType.FriendReq:
                    Debug.Log("Received FriendReq Message");
                    FriendsManager.Instance.AddReceivedFriendRequest(new Friend(myMessage.from));
                    break;
                case WebMessageType.FriendReqResp:
                    Debug.Log("Received FriendReqResp Message");
                    Friend responded = new Friend(myMessage.from);
                    //remove it from sent requests list
                    FriendsManager.Instance.RemoveSentFriendRequest(responded);
                    //add to friend list if accepted
                    if(myMessage.contents.ContainsKey("action") && myMessage.contents["action"] == "accept")
                    {
                        FriendsManager.Instance.AddFriend(responded);
                        Debug.Log("Friend accepted: "+responded.characterId);
                    }
                    break;
                case WebMessageType.PrivateChatInvite:
                    Debug.Log("Got private chat invite.");
                    // Only the presence of a cancel key matters, not its value.
                    if(myMessage.contents.ContainsKey("cancel"))
                    {
                        ChatManager.Instance.RemovePrivateChatInvite(myMessage.from);
                    }
                    else
                    {
                        ChatManager.Instance.AddPrivateChatInvite(myMessage.from);
                    }
                    break;
                // Both chat types fall through to the same log and are handled only by dispatch
                // handlers.
                case WebMessageType.TextChat:
                case WebMessageType.Expression:
                    Debug.Log("Chat message directed at me.");
                    break;
                default:
                    Debug.LogError("Not expecting this message type: " + myMessage.messageType.ToString());
                    break;
            }
        }


        DoDispatch(myMessage);

    }

    /// <summary>
    /// Accept is sent as bool.ToString text, "True" or "False". On accept, this character's name
    /// and config are added and the private chat scene is loaded for /private/&lt;characterId&gt;.
    /// The invite is removed either way, then the reply goes to that character's /character
    /// channel.
    /// </summary>
    public void RespondToInvite(int characterId, bool accept)
    {
        WebMessage publishMessage = new WebMessage();
        publishMessage.SetMessageType(WebMessageType.PrivateChatInviteResp);
        publishMessage.from = PlayerManager.Instance.CharacterID;
        publishMessage.to = characterId;
        publishMessage.contents = new Dictionary<string, string>
        {
            {"Accept", accept.ToString()}
        };
        if (accept)
        {
            publishMessage.contents.Add("name", CharacterManager.Instance.PlayerConfiguration.name);
            publishMessage.contents.Add("config", CharacterManager.Instance.PlayerConfiguration.ToString());
            ChatManager.Instance.SetCurrentPrivateChat(WebMessenger.NameOfPrivateChatChannel(characterId));
            SceneManager.Instance.OnRequestHUDLoad(SceneManager.HUDType.ChatHUD);
            SceneManager.Instance.OnLoadScene("Private Chat", true, false, false);
        }

        ChatManager.Instance.RemovePrivateChatInvite(characterId);
        Instance.SendMessageToCharacter(publishMessage.to, publishMessage);
    }

    public void DoDispatch(WebMessage message)
    {
        // Types with no registered handler are ignored.
        if (dispatchNetwork.ContainsKey(message.GetMessageType()))
        {
            dispatchNetwork[message.GetMessageType()](message);
        }
    }

    /// <summary>
    /// Used so that we can send messages and register callbacks for successfully subscribing to a channel
    /// </summary>
    class ConnectionListener : IClientSessionChannelListener, IMessageListener, IBayeuxListener
    {
        private Action<IClientSessionChannel> success;
        private Action<string> failure;
        /// <summary>
        /// Kept so the listener can resolve the joined channel on success and detach itself from
        /// the meta subscribe channel.
        /// </summary>
        private BayeuxClient client;

        public ConnectionListener(
            BayeuxClient c,
            Action<IClientSessionChannel> onSuccess, 
            Action<string> onFailure)
        {
            Debug.Log("Connection Listener: creating listener");
            client = c;

            success = onSuccess;
            failure = onFailure;

        }

        /// <summary>
        /// Callbacks fire only for subscriptions whose name contains "lobby". On failure, the
        /// channel is unsubscribed and the error is passed to the failure callback. Replies for
        /// other subscriptions are only logged. The listener then removes itself, so it handles one
        /// reply.
        /// </summary>
        public void onMessage(IClientSessionChannel channel, IMessage message)
        {
            Debug.Log("Connection Listener: Dumping message data for channel " + channel.Id + " message " + message.JSON);

            var subscription = (string)message["subscription"];

            if (subscription.Contains("lobby"))
            {
                if (message.Successful)
                {
                    Debug.Log("Join success: " + subscription);
                    if(success != null)
                        success(client.getChannel(subscription));
                }
                else
                {
                    Debug.Log("Join failed");
                    channel.unsubscribe();

                    // When the reply carries no error field, a message naming the channel is used
                    // instead.
                    string error = message.ContainsKey("error")
                              ? (string)message["error"]
                              : string.Format("Error subscribing to channel {0}", channel.Id);
                    Debug.Log("Error string contains " + error);
                    if (error.Contains("Unknown client"))
                    {
                        Debug.Log("CometD - Unknown client: We need to handshake to reestablish connection.");
                        // Returns before the failure callback and before detaching; the reset
                        // requested here aborts this client on the next Update.
                        WebMessenger.Instance.resetRequested = true;
                        return;
                    }
                    
                    if(failure != null)
                        failure(error);

                }
            } else {
                if (message.Successful)
                {
                    Debug.Log("Join success: " + subscription);
                }
            }

            // Let's get off this channel now
            client.getChannel(Channel.META_SUBSCRIBE).removeListener(this);
        }
    }

}
