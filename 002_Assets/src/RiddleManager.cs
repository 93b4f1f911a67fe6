/*
 * Runs one riddle round in a scene. Awake registers the singleton, gathers the word slot under
 * each of the six text transforms, hides each slot's answer and opens the analytics session. Each
 * solved slot reports back through SlotFilled, which reveals it and drops it from the pending
 * list, and the last removal calls Win. Win and OnTimeExpired each show the end-game menu, and
 * both go through RiddleOver, which closes the timed session and clears currentlyInRiddle.
 */
using UnityEngine;
using System.Collections.Generic;

public class RiddleManager : MonoBehaviour {
	
	public float timeLimit = 180.0f;
	
	public Transform textTopFind;
	public Transform textTopGo;
	public Transform textTopIAm;
	public Transform textTopSilent;
	public Transform textTopSpeak;
	public Transform textTopGoing;
	
	[HideInInspector]
	public bool preventTimer;
	[HideInInspector]
	public bool currentlyInRiddle;
	
	/// <summary>
	/// Pending slots, filled in Awake in the fixed order of the six text transforms and shrunk by
	/// SlotFilled, so its count is the number of words still missing.
	/// </summary>
	public List<WordSlot> slotsToFill = new List<WordSlot>();
	
	private static RiddleManager _instance;
	private Location myLocation;
	
	public static RiddleManager Instance {
		get { return _instance; }
	}
	
	// Use this for initialization
	void Awake () {
		_instance = this;
		myLocation = DefinitionLoader.Instance.GetLocation(Application.loadedLevelName);
		
		slotsToFill.Add (textTopFind.GetComponentInChildren<WordSlot>());
		slotsToFill.Add (textTopGo.GetComponentInChildren<WordSlot>());
		slotsToFill.Add (textTopIAm.GetComponentInChildren<WordSlot>());
		slotsToFill.Add (textTopSilent.GetComponentInChildren<WordSlot>());
		slotsToFill.Add (textTopSpeak.GetComponentInChildren<WordSlot>());
		slotsToFill.Add (textTopGoing.GetComponentInChildren<WordSlot>());
		
		foreach (WordSlot slot in slotsToFill) {
			// Hides each answer child so that a slot shows no word until SlotFilled or WordSlot
			// turns it back on.
			slot.transform.Find("value").gameObject.SetActiveRecursively(false);
		}
		
		//Send Flurry & Veltavik event
		Dictionary<string, string> firstStartParams = FlurryDictionaryCreator.createFlurryDictionary();
		firstStartParams.Add("Area.fullName", myLocation.GetFullName());
		
		TapWatcher.startTapWatcher();
		UnityVeltavikPlugin.SendGeneralEvent("breach_started", new object[]{myLocation});
		
		// Opened as a timed event; RiddleOver closes it with endTimedEvent under the same name, so
		// the two strings must match.
		FlurryAndroid.logEvent("breach_session", firstStartParams, true);
		currentlyInRiddle = true;
	}
	
	/// <summary>
	/// Reached through SendMessageUpwards from WordSlot, so this component must sit on the slot's
	/// own object or on one of its ancestors.
	/// </summary>
	public void SlotFilled(WordSlot slot) {
		
		slot.transform.Find("value").gameObject.SetActiveRecursively(true);
		slot.transform.Find("Underline").gameObject.SetActiveRecursively(false);
		
		slotsToFill.Remove(slot);
		if (slotsToFill.Count == 0) {
			Win();	
		}
	}
	
	public void OnTimeExpired() {
		GameObject go = Instantiate(Resources.Load("Menus/EndGameMenuFS") as GameObject) as GameObject;
		EndGameMenuFS temp = go.GetComponent(typeof(EndGameMenuFS)) as EndGameMenuFS;
		
		temp.OnFailure(myLocation, "You did not solve the riddle in time!", 0);
		
		RiddleOver("false");
	}
	
	public void Win() {
		
		// RiddleOver runs first, so the RemainingTime it logs is read before TimerEndGame is
		// called on the HUD.
		RiddleOver("true");
		(HUDBase.Instance as GameHUD).TimerEndGame();
		
		GameObject go = Instantiate(Resources.Load("Menus/EndGameMenuFS") as GameObject) as GameObject;
		EndGameMenuFS temp = go.GetComponent(typeof(EndGameMenuFS)) as EndGameMenuFS;
		
		List<Item> foundItems = QuestManager.Instance.GetQuestItemsFoundInLocation(myLocation);
		temp.OnSuccess(myLocation, "You have solved the riddle!", foundItems, string.Empty);
		
		InventoryManager.Instance.AddItem(DefinitionLoader.Instance.GetBreachByLocation(myLocation).id, 1);
	}
	
	public void RiddleOver(string success) {
		//flurry and veltavik events need to be sent
		//need the success of the riddle
		Dictionary<string, string> flurryDictionary = FlurryDictionaryCreator.createFlurryDictionary();
		flurryDictionary.Add("success", success);
		if(null != HUDBase.Instance)
			flurryDictionary.Add("RemainingTime", (HUDBase.Instance as GameHUD).getRemainingTime()+"");
		
		UnityVeltavikPlugin.SendGeneralEvent("breach_ended", 
										 new object[]{myLocation}, 
										 new Dictionary<string, object>(){
										   { "success", success} });
		
		TapWatcher.endTapWatcher();
		
		FlurryAndroid.endTimedEvent("breach_session");
		
		currentlyInRiddle = false;
		
		Debug.Log("riddle is over, Successful: " + success);
	}
	
	public bool CurrentlyInRiddle() {
		return currentlyInRiddle;
	}
}
