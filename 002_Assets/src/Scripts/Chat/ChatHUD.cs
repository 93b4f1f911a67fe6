/*
 * Shows a scrolling chat log built from WebMessenger messages and publishes the local player's
 * text on a Bayeux channel. Start registers handlers for text-chat and server-event messages, and
 * OnDestroy removes the same pair. Incoming chat passes the BeforeDisplayMessage filter, is kept
 * in chatLog and is drawn as one ChatBubble per message in chatLogScroller. Join events poll
 * ChatManager until the joiner's configuration exists. Up and down buttons step the window through
 * three sizes with animations, and isResizing blocks further resizes until the running clip's
 * length has passed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Cometd.Bayeux.Client;


public class ChatHUD : HUDBase {

	//If you put a scroller, this will be used.
	public Scroller chatLogScroller;
	public int characterLimitPerLine;
	/// <summary>
	/// Once chatLog holds more than chatLogLineLimit messages, the oldest chatLogBatchSize are
	/// dropped together, so trimming and a full scroller rebuild happen once per batch rather than
	/// once per message.
	/// </summary>
	public int chatLogLineLimit = 100;
	public int chatLogBatchSize = 10;
	
	public float spaceBetweenSenderAndText = 10f;
	
	public int recipientId;
		
	//When you instantiate a chat Hud you need to parent the prefab.
	public GameObject chatLinePrefab;
	
	public IClientSessionChannel myChannel;
	
	/// <summary>
	/// Window size step, from 1 to 3; up moves 1 to 2 to 3 and down moves 3 to 2 to 1.
	/// </summary>
	protected int chatLogState = 1;
	
	public List<WebMessage> chatLog;
	
	private bool isResizing;
	
	protected override void Awake() {
		base.Awake();
	}
	
	public virtual void Start() {
		chatLog = new List<WebMessage>(chatLogLineLimit + chatLogBatchSize);
		
		
		//add handlers for chat and join/leave
		WebMessenger.Instance.AddTypeHandler(WebMessageType.TextChat, HandleMessage);
		WebMessenger.Instance.AddTypeHandler(WebMessageType.ServerEvent, HandleJoinLeave);
		
		if(myChannel!=null)
			WebMessenger.Instance.SendConfigRequest(myChannel);
	}
	
	public virtual void OnDestroy() {
		Debug.Log("destroyed");
		WebMessenger.Instance.RemoveTypeHandler(WebMessageType.TextChat, HandleMessage);
		WebMessenger.Instance.RemoveTypeHandler(WebMessageType.ServerEvent, HandleJoinLeave);
	}
	
	private void HandleMessage(WebMessage message) {
		OnIncomingChatMessage(message);
	}
	
	private void HandleJoinLeave(WebMessage message) {
		Debug.Log("HandleJoinLeave "+message.contents);
		// The "joined" branch reads character_id without checking for the key, and int.Parse
		// throws if it is not an integer string; "left" is handled only when the key exists.
		if(message.contents["action"]=="joined") {
			int charId = int.Parse(message.contents["character_id"]);			
			// The joiner's configuration may not have arrived yet, so it is polled for while
			// OnConversationJoined runs at once.
			StartCoroutine(pollForConfig(charId));
			Debug.Log("Joined : " +message.contents["character_id"]+" msg : "+message.contents["message"]);
			OnConversationJoined(charId);
		}
		else if(message.contents["action"]=="left" && message.contents.ContainsKey("character_id")) {
			int charId = int.Parse(message.contents["character_id"]);
			OnConversationLeft(charId);
		}
	}
	
	protected virtual void OnConversationJoined(int playerID) {
		Debug.Log("Player joined " + playerID);
	}
	
	protected virtual void OnConversationLeft(int playerID) {
		Debug.Log("Player left " + playerID);
	}
	
	/// <summary>
	/// Waits half a second before each check and loops until ChatManager returns a configuration,
	/// then passes it to OnConfigSet.
	/// </summary>
	protected IEnumerator pollForConfig (int characterId) {
		CharacterConfiguration charConfig = null;
		do {
			yield return new WaitForSeconds(.5f);
			charConfig = ChatManager.Instance.GetConfigurationForCharacter(characterId);
		} while (charConfig == null);
		OnConfigSet(characterId, charConfig);
	}
	
	protected virtual void OnConfigSet(int characterId, CharacterConfiguration config) {}

	
	/// <summary>
	/// Splits on newlines, keeps paragraphs within the limit whole and packs longer ones word by
	/// word; the running count adds one for the space after each word. With limit 10, "hello
	/// wonderful world" gives "hello", "wonderful", "world": adding "wonderful" would make 6+9=15,
	/// so "hello" is closed first.
	/// </summary>
	private static List<string> WordWrapLinesByCharacterCount(string text, int characterLimitPerLine) {
		
		List<string> lines = new List<string>(3);
		
		foreach(string paragraph in text.Split(new char[]{'\n'})) {
			if(paragraph.Length > characterLimitPerLine) {
				 string[] words= paragraph.Split(new char[]{' '});
				 int characterCount = 0;
				 List<string> line = new List<string>();

				 foreach(string word in words) {
					 
					//if they can't all fit on one line
					if( (characterCount + word.Length) > characterLimitPerLine ) {
						//should close the line
						if(characterCount > 0) {
							lines.Add(String.Join(" ", line.ToArray()));
						   	line.Clear();
						   	characterCount = 0;
						}
												
						//The word was too long
						if(word.Length > characterLimitPerLine) {
							// A word longer than the limit is cut into full-width chunks that each
							// become a line, and the remainder starts the next line. With limit 4,
							// "abcdefghij" adds "abcd" and "efgh" and leaves "ij" with a count of
							// 2.
							for(int i =0; i < word.Length; i += characterLimitPerLine) {
								int remain = word.Length - i;
								if(remain > characterLimitPerLine) {
									lines.Add(word.Substring(i, characterLimitPerLine));
								}
								else {
									line.Add(word.Substring(i, remain));
									characterCount += remain;
								}
							}
						}
						
						//the word wasn't too long and we are starting a new line
						else {
							characterCount += word.Length + 1;
							line.Add(word );
						}
					}
					
					//still fits on current line
					else {
						characterCount += word.Length + 1;
						line.Add(word);
					}

				}
				//the rest of words fit on one line.
				if(characterCount > 0) {
					lines.Add(String.Join(" ", line.ToArray()));
				   	line.Clear();
				   	characterCount = 0;
				}
			}
			else {
				lines.Add(paragraph);
			}
		}
		return lines;
	}
	
	protected void AddChatLines(string text, string senderName, int senderId) {
		// The sender label gets only the prefix while the chat label gets prefix plus message; the
		// sender label's character size is then copied from the chat label so the two match.
		string prefix = String.IsNullOrEmpty(senderName) ? String.Empty : senderName + ": ";
		string actualText = prefix + text;
		
		GameObject chatLineContainer = (GameObject)Instantiate(chatLinePrefab);
		ChatBubble chatBubble = chatLineContainer.GetComponent<ChatBubble>();
		
		chatBubble.textSender.OnSetText(prefix);
		chatBubble.textChat.OnSetText(actualText);
		
		chatBubble.textSender.GetComponent<TextMesh>().characterSize = chatBubble.textChat.GetComponent<TextMesh>().characterSize;
		
		// Bubbles from the local player's own character are mirrored horizontally.
		if (senderId == PlayerManager.Instance.CharacterID) {
			chatBubble.flipper.localScale = new Vector3(-1,1,1);
		}
	
		chatBubble.textGroup.position = chatBubble.textAnchor.position;

		
		// Only renderers that are currently enabled get the sender's bubble material.
		foreach(Renderer r in chatBubble.colorables) {
			if(r.enabled) {
				r.material = ChatManager.Instance.GetBubbleMaterialForCharacter(senderId);
			}
		}
		
		GameObject av = CharacterManager.GetAvatar(ChatManager.Instance.GetConfigurationForCharacter(senderId));
		av.transform.position = chatBubble.iconAnchor.position;
		av.transform.parent = chatBubble.iconAnchor;
		av.transform.localScale = Vector3.one;

		chatLogScroller.OnAddEntry(chatLineContainer);
	}
	
	/*
	*	By Default it displays the message.  Return false to not.
	*	Should do logic to figure out if you include the line.
	*/
	public virtual bool BeforeDisplayMessage(WebMessage message) {
		return true;
	}
	
	/// <summary>
	/// With limit 100 and batch 10, the 101st message drops the first 10, clears the scroller and
	/// rebuilds all 91 bubbles; below the limit only the new bubble is added. Either way the
	/// scroller is updated and scrolled to the end.
	/// </summary>
	protected void OnIncomingChatMessage(WebMessage message) {	
		if(!BeforeDisplayMessage(message)) {
			return;
		}
		
		chatLog.Add(message);
		
		if(chatLog.Count > chatLogLineLimit) {
			chatLog.RemoveRange(0, chatLogBatchSize);
			chatLogScroller.OnClearEntries();
			for(int i = 0; i < chatLog.Count; i ++) {
				AddChatLines(chatLog[i].contents["chat"], ChatManager.Instance.GetNameForCharacter(chatLog[i].from), chatLog[i].from);
			}
		}
		else {
			AddChatLines(message.contents["chat"], ChatManager.Instance.GetNameForCharacter(message.from), message.from);
		}
		chatLogScroller.OnUpdate(false);
		chatLogScroller.OnScrollToEnd();
		
	}
	
	public virtual void Refresh() {
		// Trims whole batches until the log is at or under the limit, then always rebuilds every
		// bubble and updates the scroller with true, unlike the incremental path.
		while (chatLog.Count > chatLogLineLimit) {
			chatLog.RemoveRange(0, chatLogBatchSize);
		}
				
		chatLogScroller.OnClearEntries();
		for(int i = 0; i < chatLog.Count; i ++) {
			AddChatLines(chatLog[i].contents["chat"], ChatManager.Instance.GetNameForCharacter(chatLog[i].from), chatLog[i].from);
		}
		
		chatLogScroller.OnUpdate(true);
		chatLogScroller.OnScrollToEnd();	
	}
	
	private void SendString(string textToSend) {
		// Null or empty text is not sent; the text goes under "chat", the key
		// OnIncomingChatMessage reads.
		if(!string.IsNullOrEmpty(textToSend)) {
			WebMessage mess = new WebMessage {from = PlayerManager.Instance.CharacterID, to = recipientId, contents = new Dictionary<string, string>{{"chat", textToSend}}};
			mess.SetMessageType(WebMessageType.TextChat);	
			Debug.Log("publishing string on channel");
			myChannel.publish(mess);
		}
	}
		
	
	protected virtual void OnInputFieldComplete(InputField input) {
		SendString(input.actualString);
		//set the text field to the empty string.
		input.setText(string.Empty);
	}
	
	protected virtual void OnGUIButtonClicked(GUIButton b) {
		
		if(b.name.EndsWith("Send")) {
			//this is handled by inputField.
		}
		else if(!this.isResizing) {
			
			if(b.name.Contains("btn_up")) {
				if(chatLogState == 1) {
						animation.Play("chatwindow_1-2");	
						animation["chatwindow_1-2"].time = 0f;
						animation["chatwindow_1-2"].speed = 1f;					
						chatLogState = 2;
						isResizing = true;
						StartCoroutine(WaitAndClear(animation["chatwindow_1-2"].length));
					}
				else if(chatLogState == 2) {
						animation.Play("chatwindow_2-3");
						animation["chatwindow_2-3"].time = 0f;
						animation["chatwindow_2-3"].speed = 1f;					
						chatLogState = 3;
						isResizing = true;
						StartCoroutine(WaitAndClear(animation["chatwindow_2-3"].length));
				}
			}
			else if(b.name.Contains("btn_down")) {
				if(chatLogState == 3) {
						// Shrinking replays the same clip backwards from its end at speed -1, so
						// two clips cover all four steps.
						animation.Play("chatwindow_2-3");
						animation["chatwindow_2-3"].time = animation["chatwindow_2-3"].length;
						animation["chatwindow_2-3"].speed = -1f;					
						chatLogState = 2;
						isResizing = true;
						StartCoroutine(WaitAndClear(animation["chatwindow_2-3"].length));
					}
				else if(chatLogState == 2) {
						animation.Play("chatwindow_1-2");
						animation["chatwindow_1-2"].time = animation["chatwindow_1-2"].length;
						animation["chatwindow_1-2"].speed = -1f;					
						chatLogState = 1;
						isResizing = true;
						StartCoroutine(WaitAndClear(animation["chatwindow_1-2"].length));
				}
				// Runs after every down click, even at size 1 where nothing animates, updating the
				// scroller half a second later once the window has shrunk.
				StartCoroutine(DelayedScrollerRefresh());
			}
		}
	}
	
	/// <summary>
	/// Clears isResizing after the clip's length so the next resize click is accepted.
	/// </summary>
	IEnumerator WaitAndClear (float length) {
		yield return new WaitForSeconds(length);
		isResizing = false;
	}
	
	IEnumerator DelayedScrollerRefresh () {
		yield return new WaitForSeconds(.5f);
		chatLogScroller.OnUpdate(false);
		chatLogScroller.OnScrollToEnd();
	}
}
