/*
 * Shows a buy or a use button for an instant-win item and, on use, triggers a win in whichever
 * minigame is running. Start picks the item: a fixed item outside combat, or the active enemy's
 * weapon weakness in combat, and it hides itself when that weakness is null. Using the item sends
 * analytics and plays an effect. After 2.1 seconds it removes one item from the inventory and
 * calls the win method on every minigame singleton that exists.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;


using LitJson;

public class WinNow : MonoBehaviour
{
	public GameObject buyButton;
	public GameObject useButton;
		
	public TextMesh quantityMesh;
	
	/// <summary>
	/// Set on first use; nothing here clears it, so the use button acts once per instance.
	/// </summary>
	bool haveUsedItem = false;
	
	/// <summary>
	/// Read from the inventory on each access, not cached.
	/// </summary>
	int quantity
	{
		get { return InventoryManager.Instance.GetQuantityOfItem(winItem); }
	}
	
	Item winItem;
	
	void Start()
	{	
		if(null == CombatManager.Instance)
		{
			winItem = DefinitionLoader.Instance.GetItem("Manipulations of the Mind", true);
		}
		else 
		{
			winItem = ApprehensionManager.Instance.activeEnemyInfo.myCombatInfo.weaponWeakness;
			if(winItem != null) 
			{
				Renderer iconRenderer = transform.FindChild("item_icon").renderer;
				iconRenderer.material.mainTexture = Resources.Load("Items/Weapon/" +winItem.name) as Texture;
			}
			else 
			{
				// With no weakness the whole button is hidden; winItem stays null, so
				// UpdateDisplay returns early.
				gameObject.SetActiveRecursively(false);
			}
		}
		UpdateDisplay();
	}
		
	void OnGUIButtonClicked(GUIButton b)
	{
		if(b.name == "btn_buy")
		{
			GameObject newGo = Instantiate(Resources.Load("Menus/PowerItemBuy_Popup")) as GameObject;
						
			BuyItemPopup buyPopup = newGo.GetComponent<BuyItemPopup>();
			buyPopup.ReferrerButton = gameObject;
			// The popup gets this object as its referrer; OnPowerBuy and OnItemBuy both just
			// refresh the display.
			buyPopup.Setup(winItem.name,
			  			   1,
						   null);
		}
		
		if(b.name == "btn_use")
		{
			if(!haveUsedItem)
			{
				UseItem();
				haveUsedItem = true;
			}
		}
	}
	
	void OnPowerBuy()
	{
		UpdateDisplay();
	}
	
	public void OnItemBuy(Item key)
	{
		Debug.Log("bought");
		UpdateDisplay();
	}
	
	void UpdateDisplay()
	{
		if (winItem == null) {
			return;
		}
		
		bool haveItem = InventoryManager.Instance.HasItem(winItem);
		Debug.Log("Have item: " + winItem.name + " : " + haveItem);
		
		// Exactly one of the two buttons is shown, depending on ownership.
		buyButton.SetActiveRecursively(!haveItem);
		useButton.SetActiveRecursively(haveItem);

		// Owning three shows "x3"; owning none shows empty text.
		quantityMesh.text = (haveItem) ? "x" + quantity : String.Empty;
	}
	
	void UseItem()
	{
		Dictionary<string, string> parameters = FlurryDictionaryCreator.createFlurryDictionary();
		// All three branches log the same Flurry parameters; only the other event adds elapsed or
		// remaining time.
		parameters.Add("Item.name", winItem.name);
		
		if(CombatManager.Instance != null && CombatManager.Instance.CurrentlyInFight())
		{
			Debug.Log(winItem.name + " was used with " + CombatManager.Instance.getElapsedTime() + " elapsed");
			UnityVeltavikPlugin.SendGeneralEvent("item_used", new object[] {winItem},
					new Dictionary<string,object>() {
					{"elapsedTime", ""+CombatManager.Instance.getElapsedTime()}});
			FlurryAndroid.logEvent("item_used", parameters);
		}
		else if(FindAndSeekGame.Instance != null && FindAndSeekGame.Instance.CurrentlyInFindAndSeek())
		{
			Debug.Log(winItem.name + " was used with " + (HUDBase.Instance as GameHUD).getRemainingTime() + " left");
			UnityVeltavikPlugin.SendGeneralEvent("item_used", new object[] {winItem},
					new Dictionary<string,object>() {
					{"remainingTime", (HUDBase.Instance as GameHUD).getRemainingTime()}});
			FlurryAndroid.logEvent("item_used", parameters);
		}
		else
		{
			Debug.Log(winItem.name + " was used");
			UnityVeltavikPlugin.SendGeneralEvent("item_used", new object[] {winItem});
			FlurryAndroid.logEvent("item_used", parameters);
		}

		//disable start button so the Impossible Means is actually useful
		if(CombatManager.Instance != null)
		{
			// In combat, the start button is hidden before the delayed win.
			CombatManager.Instance.startButton.gameObject.SetActiveRecursively(false);
		}
		
		StartCoroutine(playUseItemEffect());		
	}
	
	IEnumerator playUseItemEffect() {
		
		GameObject effect;
		if(null == CombatManager.Instance) 
			effect = Instantiate(Resources.Load("Effects/manipulationsofTheMind")) as GameObject;
		else {
			effect = Instantiate(Resources.Load("HUD/ApprehensionWinNow")) as GameObject;
			effect.transform.Find("IconFG").renderer.material.mainTexture = Resources.Load("Items/Weapon/" +winItem.name) as Texture;
			effect.transform.Find("IconBG").renderer.material.mainTexture = Resources.Load("Items/Weapon/" +winItem.name) as Texture;	
		}
			
		// The effect is parented under this object's grandparent, so this object needs two
		// ancestors.
		effect.transform.parent = gameObject.transform.parent.parent;
		
		yield return new WaitForSeconds(2.1f);
		
		// The item is removed only after the wait, so the display still shows it while the effect
		// plays.
		InventoryManager.Instance.RemoveItem(winItem, 1);
		UpdateDisplay();
				
		// Each check is independent; every non-null singleton gets its own win call.
		if(null != FindAndSeekGame.Instance)
			FindAndSeekGame.Instance.CheatWin();
		
		if(null != SlidingPuzzle.Instance)
			SlidingPuzzle.Instance.Win();
		
		if(null != SafeCracking.Instance)
			SafeCracking.Instance.Win();
		
		if(null != RiddleManager.Instance)
			RiddleManager.Instance.Win();

		if(null != CombatManager.Instance)
		{
			CombatManager.Instance.DontSendCombatSequenceEndsEvent();
			CombatManager.Instance.Win();
		}
    }
}
