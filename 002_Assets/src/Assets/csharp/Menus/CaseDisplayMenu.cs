/*
 * Tabbed case log that lists active and completed cases or mysteries, and manages the shared
 * request list. Start loads all four lists from QuestManager after the base menu starts.
 * PopulateScroller builds one CaseDisplayPrefab row per quest for the chosen tab. Buttons inside
 * rows add a required item to the request list or open the gift menu. The list's mini X buttons
 * remove items. Each change goes through PopulateRequestList, which redraws the request slots and
 * refreshes every row's buttons.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class CaseDisplayMenu : ButtonMenu
{
	public GameObject caseDisplayPrefab;
	private List<Case> caseList;
	private List<Mystery> mysteryList;
	
	private List<Case> completedCaseList;
	private List<Mystery> completedMysteryList;
	
	public Renderer[] requestItems;
	public GameObject[] xButtons;
	
	protected override void Start()
	{
		base.Start();
		caseList = QuestManager.Instance.getActiveCases();
		mysteryList = QuestManager.Instance.getActiveMysteries();
		completedCaseList = QuestManager.Instance.GetCompletedCases();
		completedMysteryList = QuestManager.Instance.GetCompletedMysteries();
	}
	
	protected override void PopulateScroller(string tabName)
	{
		// Active entries come first and get id -1 and false; completed entries follow with their
		// real id and true.
		if(tabName == "CASE FILES")
		{
			for(int i = 0; i < caseList.Count; i++)
			{
				GameObject prefabInstance = Instantiate(caseDisplayPrefab) as GameObject;
				CaseDisplayPrefab caseCell = prefabInstance.GetComponent<CaseDisplayPrefab>();
				caseCell.OnDisplayCase(caseList[i], -1, false);
				currentScroller.OnAddEntry(prefabInstance);
			}
			for(int i = 0; i < completedCaseList.Count; i++)
			{
				GameObject prefabInstance = Instantiate(caseDisplayPrefab) as GameObject;
				CaseDisplayPrefab caseCell = prefabInstance.GetComponent<CaseDisplayPrefab>();
				caseCell.OnDisplayCase(completedCaseList[i], completedCaseList[i].id, true);
				currentScroller.OnAddEntry(prefabInstance);
			}
		}
		else
		{
			for(int i = 0; i < mysteryList.Count; i++)
			{
				GameObject prefabInstance = Instantiate(caseDisplayPrefab) as GameObject;
				CaseDisplayPrefab caseCell = prefabInstance.GetComponent<CaseDisplayPrefab>();
				caseCell.OnDisplayMystery(mysteryList[i], false);
				currentScroller.OnAddEntry(prefabInstance);
			}
			for(int i = 0; i < completedMysteryList.Count; i++)
			{
				GameObject prefabInstance = Instantiate(caseDisplayPrefab) as GameObject;
				CaseDisplayPrefab caseCell = prefabInstance.GetComponent<CaseDisplayPrefab>();
				caseCell.OnDisplayMystery(completedMysteryList[i], true);
				currentScroller.OnAddEntry(prefabInstance);
			}
		}
	}
	
	
	protected override void OnSwitchToTab(string tabName)
	{
		base.OnSwitchToTab(tabName);
		if(tabName == "CASE FILES")
		{
			// The title reads active count, then total, e.g. "CASE FILES 3 : 5" for three active
			// and two completed.
			titleText.OnSetText(tabName + " " + caseList.Count + " : "
				+ (completedCaseList.Count + caseList.Count));
		}
		else
		{
			titleText.OnSetText(tabName + " " + mysteryList.Count + " : "
				+ (mysteryList.Count + completedMysteryList.Count));
		}
	}
	
	protected override void OnGUIButtonClicked(GUIButton b)
	{
		if(b.name == "btn_close")
		{
			MenuButtonClickSound.playButtonSound();
			Destroy(this.gameObject);
		}
		else if(b.name == "btn_back")
		{
			EnableTabs();
		}
		else if(b.name == "btn_miniX")
		{
			MenuButtonClickSound.playButtonSound();
			string buttonName = (b.transform.parent as Transform).name;
			// The parent's name holds the 1-based slot after the first underscore, so "X_2" maps
			// to index 1.
			int itemIndex = Convert.ToInt32(buttonName.Substring(buttonName.IndexOf('_')+1)) - 1;
			Item itemToRemove = RequestList.Instance.GetRequestList()[itemIndex];
			bool didRemove = RequestList.Instance.RemoveItem(itemToRemove);
			if(didRemove)
			{
				PopulateRequestList();
			}
		}
		else if(b.name == "CheckList_Icon")
		{
			MenuButtonClickSound.playButtonSound();
			string buttonName = (b.transform.parent as Transform).name;
			// Only the last character of the parent's name is read, so this works for slots 1 to
			// 9. The row's CaseDisplayPrefab sits on the grandparent.
			int itemIndex = Convert.ToInt32(buttonName.Substring(buttonName.Length-1)) - 1;
			CaseDisplayPrefab parentCase = ((b.transform.parent as Transform).parent as Transform).GetComponent<CaseDisplayPrefab>();
			// The request list and row buttons are redrawn only when RequestList accepts the item.
			bool didAdd = RequestList.Instance.AddItem(DefinitionLoader.Instance.GetCase(parentCase.myQuest.id).itemsRequired[itemIndex]);
			if(didAdd) 
			{
				PopulateRequestList();
			}
		}
		else if(b.name == "Gift_Icon")
		{
			MenuButtonClickSound.playButtonSound();
			string buttonName = (b.transform.parent as Transform).name;
			int itemIndex = Convert.ToInt32(buttonName.Substring(buttonName.Length-1)) - 1;
			CaseDisplayPrefab parentCase = ((b.transform.parent as Transform).parent as Transform).GetComponent<CaseDisplayPrefab>();
			Item itemToGift = DefinitionLoader.Instance.GetCase(parentCase.myQuest.id).itemsRequired[itemIndex];
			// The gift menu opens only while the player has a gift token, and gets this menu's
			// object as its second argument.
			if(GiftManager.Instance.GiftTokenCount > 0)
			{
				GameObject sendGiftMenu = (GameObject) Instantiate(Resources.Load("Menus/GiftMenu/SendGiftMenu"));
				SendGiftMenu sendGiftMenuScript = sendGiftMenu.GetComponent<SendGiftMenu>();
				sendGiftMenuScript.Initialize(itemToGift, this.gameObject);		
			}
		}
		else if(b.name == "btn_share")
		{
			MenuButtonClickSound.playButtonSound();
			List<Item> requestList = RequestList.Instance.GetRequestList();
			
			// An empty request list doesn't open the share menu.
			if(requestList.Count > 0)
			{
				OnSendRequestList(requestList);
			}
		}
		else if(b.name == "tab_casefiles")
		{
			MenuButtonClickSound.playButtonSound();
			OnSwitchToTab("CASE FILES");
			// The clicked tab is re-enabled after switching.
			b.enable();
		}
		else if(b.name == "tab_mysteries")
		{
			MenuButtonClickSound.playButtonSound();
			OnSwitchToTab("MYSTERIES");
			b.enable();
		}
		else
		{
			base.OnGUIButtonClicked(b);
		}
	}
	
	private void OnSendRequestList(List<Item> itemsToSend)
	{
		GameObject sendRequestListMenu = (GameObject) Instantiate(Resources.Load("Menus/GiftMenu/SendRequestListMenu"));
		SendRequestListMenu sendRequestList = sendRequestListMenu.GetComponent<SendRequestListMenu>();
		sendRequestList.Initialize(itemsToSend);
	}
	
	private void PopulateRequestList()
	{
		List<Item> currentReqList = RequestList.Instance.GetRequestList();
		// requestItems and xButtons are parallel arrays; the list must not be longer than them.
		for(int i = 0; i < currentReqList.Count; i++)
		{
			requestItems[i].gameObject.SetActive(true);
			requestItems[i].material.mainTexture = currentReqList[i].GetIcon();
			if(!xButtons[i].activeInHierarchy)
			{
				xButtons[i].SetActive(true);
			}
		}
		// Slots past the list length are hidden and their textures cleared.
		for(int i = currentReqList.Count; i < requestItems.Length; i++)
		{
			requestItems[i].gameObject.SetActive(false);
			requestItems[i].material.mainTexture = null;
			xButtons[i].SetActive(false);
		}
		
		// Every row refreshes its buttons to match the new request list.
		CaseDisplayPrefab[] prefabs = transform.GetComponentsInChildren<CaseDisplayPrefab>();
		foreach(CaseDisplayPrefab p in prefabs)
		{
			p.UpdateButtons();
		}
	}
}
