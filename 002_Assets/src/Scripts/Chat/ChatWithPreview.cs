/*
 * One-on-one chat that also shows the other character's 3D model and exchanges expression
 * animations. It keeps only messages between the local player and recipientId and adds an
 * Expression handler on top of the base chat handlers. An expression received before the model and
 * its configuration are ready is stored and applied when WaitForModel finishes; Refresh restarts
 * that wait.
 */
using UnityEngine;
using System.Collections;
using System;

public class ChatWithPreview : ChatHUD {
	
	
	
	public Animation expressionsAnimation;
	public GameObject expressionsActiveIndicator;
	
	private CharacterModel friendModel;
	private string currentExpression;
	
	private bool modelReady;
	
	private bool expressionsUIIsOpen;
	
	/// <summary>
	/// Left empty, so HUDBase's Awake does not run for this class.
	/// </summary>
	protected override void Awake() {
		
	}
	
	public override void Start() {
		modelReady = false;
		base.Start();
		WebMessenger.Instance.AddTypeHandler(WebMessageType.Expression, HandleExpression);
		StartCoroutine(DeferSetup());
		StartCoroutine(WaitForModel());
			
		expressionsUIIsOpen = false;
		expressionsActiveIndicator.SetActiveRecursively(false);
	}
	
	public override void OnDestroy() {
		WebMessenger.Instance.RemoveTypeHandler(WebMessageType.Expression, HandleExpression);
		base.OnDestroy();
	}
	
	public override void Refresh() {
		StartCoroutine(WaitForModel());
		
		base.Refresh();
	}
	
	public override bool BeforeDisplayMessage(WebMessage message) {
		
		int playerId = PlayerManager.Instance.CharacterID;
		// A message is shown only if it went from recipient to player or from player to recipient.
		return ((message.from == recipientId && message.to == playerId) ||
			(message.to == recipientId && message.from == playerId));
	}
	
	protected override void OnGUIButtonClicked(GUIButton b) {
		// Checked before the "xpression" branch because the toggle's name also contains that text.
		if(b.name.EndsWith("expressions")) {
			
			if(expressionsUIIsOpen) {
				expressionsAnimation.CrossFade("expressions_out",0.2f);
				expressionsUIIsOpen = false;
				expressionsActiveIndicator.SetActiveRecursively(false);
			}
			else {
				expressionsAnimation.CrossFade("expressions_in",0.2f);
				expressionsUIIsOpen = true;
				expressionsActiveIndicator.SetActiveRecursively(true);
			}
		}
		else if(b.name.Contains("xpression")) {
			// The clip name is the part after the first underscore, so "btn_smile" sends "smile".
			SendExpression(b.name.Split(new char[]{'_'})[1]);
		}
		else if(b.name.EndsWith("back")) {
			Destroy(gameObject);
		}
		else {
			base.OnGUIButtonClicked(b);
		}
		
	}
	
	private void SendExpression(string clipName) {
		WebMessage message = new WebMessage();
		message.SetMessageType(WebMessageType.Expression);
		message.from = PlayerManager.Instance.CharacterID;
		message.to = recipientId;
		message.contents = new System.Collections.Generic.Dictionary<string, string>();
		message.contents.Add("clip", clipName);
		if(myChannel != null)
			myChannel.publish(message);
	}
	
	private void HandleExpression(WebMessage msg) {
		if (msg.from == recipientId) {
			if (msg.contents.ContainsKey("clip")) {
				currentExpression = msg.contents["clip"];
				if (modelReady) {
					// Layer 1 lets the expression play above clips on the default layer 0.
					friendModel.GetAnimation()[currentExpression].layer = 1;
					friendModel.GetAnimation().CrossFade(currentExpression, 0.5f);	
				}
			}
		}
	}
	
	private IEnumerator DeferSetup () {
		Debug.Log("preview chat is looking for a channel");
		while (myChannel == null) {
			yield return new WaitForSeconds (.2f);
		}
		Debug.Log("preview chat has a channel");
	}
	
	
	
	/// <summary>
	/// Needs a child named "MidM"; without it the coroutine ends at once and modelReady is left
	/// unchanged. It polls every 0.1 s for the CharacterModel and then every second for the
	/// recipient's configuration. It then applies the configuration, replays any stored expression
	/// and marks the model ready.
	/// </summary>
	private IEnumerator WaitForModel() {
		Transform MidM = transform.Find("MidM");
		if (MidM == null) {
			yield break;
		}
		Debug.Log("Looking for preview model");
		friendModel = MidM.GetComponentInChildren<CharacterModel>();
		
		
		
		while (friendModel == null) {	
			yield return new WaitForSeconds(.1f);
			friendModel = MidM.GetComponentInChildren<CharacterModel>();
		}
		Debug.Log("Got preview model");
		Debug.Log("Looking for configuration");
		CharacterConfiguration config = (CharacterConfiguration) ChatManager.Instance.GetConfigurationForCharacter(recipientId);

		while (config == null) {

		yield return new WaitForSeconds(1f);
		config = ChatManager.Instance.GetConfigurationForCharacter(recipientId);
		}
		Debug.Log("Got configuration");
		
		friendModel.SetConfiguration(config);

		if (!string.IsNullOrEmpty(currentExpression)) {
			friendModel.GetAnimation()[currentExpression].layer = 1;
			friendModel.GetAnimation().CrossFade(currentExpression, 0.5f);	
		}
		modelReady = true;
	}


	protected override void OnConversationLeft(int playerID) {
		base.OnConversationLeft (playerID);

		// Destroys the preview model for any leaving player id, since the id is not compared with
		// recipientId.
		Destroy(friendModel.gameObject);
	}
}
