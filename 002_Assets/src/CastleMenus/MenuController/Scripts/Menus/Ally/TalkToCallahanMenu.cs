/*
 * Runs a password prompt for the NPC Callahan. SetUpScreen builds his model and nameplate and
 * starts with the accept button faded, and completing the input field lights it up. An accept
 * click compares the typed text, ignoring case, with a keyword. A match grants a hat chosen by the
 * player's fae type, plays a reward burst at the NPC, records a claimed flag in player state and
 * removes the NPC and the menu. Wrong answers step through messages using attemptNumber until they
 * run out, and decline or close simply destroys the menu.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TalkToCallahanMenu : AllyMenu 
{
	/// <summary>
	/// Toggled as a pair with acceptButton_Faded by activateAcceptButton and
	/// deactivateAcceptButton, so one is shown while the other is hidden.
	/// </summary>
	public GameObject acceptButton;
	public GameObject acceptButton_Faded;
	public TextMesh inputTextMesh;
	public TextMesh characterStatementTextMesh;
	/// <summary>
	/// Replies shown in order for wrong answers; their count sets how many wrong tries are allowed
	/// before the menu closes.
	/// </summary>
	public List<string> messages;
	
	/// <summary>
	/// Index of the next reply in messages; starts at zero and rises by one per wrong answer.
	/// </summary>
	int attemptNumber;
	
	//-------------------------------
	protected override void showHireText()
	{
	}
	
	//-------------------------------
	public IEnumerator SetUpScreen()
	{
		// Being an iterator, none of this runs unless the method is started as a coroutine, and
		// the setup then begins only at the end of the current frame.
		yield return new WaitForEndOfFrame();
		
		// custom CharacterModel code has been added	
		CharacterModel.ForceUseOwnCharacterModel = true;
		// Spawned far above the scene, then parented to the mount with local position, rotation
		// and scale reset so it sits exactly on customCharacterMount.
		GameObject goCustomModel = Instantiate(customCharacterPrefab,Vector3.up*1000, Quaternion.identity) as GameObject;
		goCustomModel.transform.parent = customCharacterMount;
		goCustomModel.transform.localPosition = Vector3.zero;
		goCustomModel.transform.localRotation = Quaternion.identity;
		goCustomModel.transform.localScale = Vector3.one;
		// Change Callahan's clothing
		CharacterConfiguration callahanConfiguration = new CharacterConfiguration("Callahan:Lycan:MaHead3:MaHair5:beard6:skin03:hair01:MaEye03:No Cap:Khakis:Corduroy Jacket:Short Black Loafers");
		goCustomModel.GetComponent<CharacterModel>().SetConfiguration(callahanConfiguration);
		
		// custom name plate code has been added
		GameObject goNameplate = Instantiate(customCharacterNameplate) as GameObject;
		goNameplate.transform.parent = customNameplateMount;
		goNameplate.transform.localPosition = Vector3.zero;
		
		// Manually process Callahan's name since he's not in our Character Defs
		TextProcessor tp = goNameplate.GetComponentInChildren<TextProcessor>();
		tp.OnSetText("Callahan");
				
		// his hiring input field overrides the default behavior
		// which turns on the accept button and plays a sound
		deactivateAcceptButton();
		
		// restore default custom CharacterModel code
		CharacterModel.ForceUseOwnCharacterModel = false;
	}
	
	//---------------------------
	protected override void showCosts()
	{
		// do nothing, we have no costs to show
	}
	
	//-------------------------------
	void OnInputFieldComplete(InputField curField)
	{
		Debug.Log("onInputFieldComplete called: "+curField.actualString);
	
		// Accept is enabled here and disabled at setup and after each wrong answer, so every guess
		// needs a completed input before it can be submitted.
		activateAcceptButton();
	}
	
	//--------------------------------
	void deactivateAcceptButton()
	{
		acceptButton.SetActiveRecursively(false);
		acceptButton_Faded.SetActiveRecursively(true);
	}
	
	//--------------------------------
	void activateAcceptButton()
	{
		acceptButton.SetActiveRecursively(true);
		acceptButton_Faded.SetActiveRecursively(false);
	}
	
	//--------------------------
	protected override void OnGUIButtonClicked (GUIButton b)
	{
		// The base handler runs for every button before the name checks below.
		base.OnGUIButtonClicked (b);
		
		if(b.name == "btn_decline" || b.name == "btn_close")
		{
			MenuButtonClickSound.playButtonSound();
			Destroy(gameObject);
		}
		else if(b.name == "btn_accept")
		{
			MenuButtonClickSound.playButtonSound();
			
			Debug.Log("accept button clicked inputText = "+inputTextMesh.text);
			
			// this first keyword is the desired behavior for the mission
			if(inputTextMesh.text.ToLower() == "makemyday")
			{
				Debug.Log("Oh, right password!");
				// Lycan and Telepath players get one hat, and every other fae type gets the other.
				FaeType myFae = CharacterManager.Instance.PlayerConfiguration.faeType;
				Item rewardItem;
				if (myFae == FaeType.Lycan || myFae == FaeType.Telepath)
				{
					rewardItem = DefinitionLoader.Instance.GetItem("Navy Captains Hat", true);
				}
				else
				{
					rewardItem = DefinitionLoader.Instance.GetItem("Ribboned Hat", true);
				}
				
				if (rewardItem == null)
					Debug.Log ("AAH! that item doesn't exist");
				InventoryManager.Instance.AddItem(rewardItem, 1, false);
				
				Callahan_NPCController callahanNPC = FindObjectOfType(typeof(Callahan_NPCController)) as Callahan_NPCController;
				if (callahanNPC != null)
				{
					GameObject goBlast = Instantiate(Resources.Load("Prefabs/RewardExplode") as GameObject) as GameObject;
					
					// Maps the NPC's world position to main-camera screen coordinates and then
					// into the HUD camera's world space, so the burst appears over the NPC on the
					// HUD.
					goBlast.transform.position = HUDBase.Instance.HUDCamera.ScreenToWorldPoint(Camera.main.WorldToScreenPoint(callahanNPC.transform.position));
					
					RewardExplosion blast = goBlast.GetComponent<RewardExplosion>();
					blast.SpawnItemFromCharacter(rewardItem);
					
				}
				
				PlayerStateManager.Instance.AddEntry("CallahanBonusClaimed", "y", true);
				Debug.Log ("PlayerStateManager.Instance.ContainsEntry(\"CallahanBonusClaimed\") = " + PlayerStateManager.Instance.ContainsEntry("CallahanBonusClaimed"));
				
				callahanNPC.Deactivate();/// poof
				Destroy(gameObject);/// menu
			}
			// otherwise go through the NO answers
			else if(attemptNumber >= messages.Count)
				Destroy(gameObject);
			else
			{
				// Example with three messages: wrong tries one to three show messages[0], [1] and
				// [2] and raise attemptNumber to 3; the fourth wrong try meets the count check
				// above and closes the menu.
				characterStatementTextMesh.text = messages[attemptNumber];
				attemptNumber++;
				// Clearing the text and fading accept again forces a fresh completed entry for the
				// next guess.
				inputTextMesh.text = string.Empty;
				
				deactivateAcceptButton();
			}
		}
	}
}
