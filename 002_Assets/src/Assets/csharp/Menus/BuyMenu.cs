/*
 * Store menu that lists the coin and gem packs for real-money purchase. Awake freezes the open
 * animation on its first frame and sizes the amount and cost arrays to the button counts. Start
 * builds the display at once when StoreManager has finished loading, or polls until loading ends
 * or reports an error. An error shows a system message and removes the menu. BuildDisplay sorts
 * the store items into coin and gem lists and writes button labels, then marks the best-value pack
 * and plays the animation. Clicks on buttons named "coin_N" or "gem_N" buy entry N of the sorted
 * list.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using UnityEngine;

public class BuyMenu : MonoBehaviour
{
	public GameObject bestDealPrefab;
	public Animation animator;

    public GameObject loadingMenu;
	public GameObject[] coinButtons;
	public GameObject[] gemButtons;
	private int[] coinAmounts;
	private float[] coinCosts;
	private int[] gemAmounts;
	private float[] gemCosts;
	/// <summary>
	/// An index of -1 means "compute the best deal"; both indices must be non-negative to override
	/// it.
	/// </summary>
	public int coinDeal = -1;
	public int gemDeal = -1;
	
	List<AppPurchaseItem> coinItems = new List<AppPurchaseItem>();
	List<AppPurchaseItem> gemItems = new List<AppPurchaseItem>();
	
	private void Awake()
	{
		animator.Play();
		// Speed 0 holds the animation near its start so the menu doesn't open before prices exist;
		// BuildDisplay sets speed 1.
		animator[animator.clip.name].normalizedSpeed = 0;
		animator[animator.clip.name].normalizedTime = .01f;
		coinAmounts = new int[coinButtons.Length];
		coinCosts = new float[coinButtons.Length];
		gemAmounts = new int[gemButtons.Length];
		gemCosts = new float[gemButtons.Length];
	}
	
	private void Start()
	{
		Debug.Log("Starting BuyMenu");
		if(StoreManager.Instance.doneLoading)
		{
			Debug.Log("Done Loading - moving up");
			
			BuildDisplay(StoreManager.Instance.cachedItems);
		}
		else if(StoreManager.Instance.lastErrorMessage == null)
		{
			Debug.Log("Waiting on Apple.");
			StartCoroutine(WaitForApple());
		}
		else
		{
			Debug.Log("There was an error. error = " + StoreManager.Instance.lastErrorMessage);
			StoreServerNotReachable();
		}
		// GameObject.Find searches the whole scene, not only this menu. The free-coins button is
		// removed when the flag is off or the tutorial has not passed the given step.
		GameObject offerButton = GameObject.Find("btn_freeCoins");
		if(offerButton != null)
		{
			if(!LGW3IManager.Instance.shouldShowW3IStuff || TutorialManager.Instance.CurrentTutorialStep <= TutorialStep.FifteenthLeaveVictoriaDial)
			{
				Destroy(offerButton);
			}
		}
		
	}
	
	/// <summary>
	/// Checks StoreManager once per frame and stops after the first outcome, either items to build
	/// or an error.
	/// </summary>
	private IEnumerator WaitForApple()
	{
		while(true)
		{
			if(StoreManager.Instance.doneLoading)
			{
				BuildDisplay(StoreManager.Instance.cachedItems);
				break;
			}
			else if(StoreManager.Instance.lastErrorMessage != null)
			{
				StoreServerNotReachable();
				break;
			}
			yield return null;
		}
	}
	
	private void StoreServerNotReachable()
	{
		DeviceExtensions.DisplaySystemMessage("Unable to contact Store", StoreManager.Instance.lastErrorMessage);
		StartCoroutine(DelayedDestroy());
	}
	
	private IEnumerator DelayedDestroy()
	{
		// Hides the visible content at once, then destroys the menu after the current frame ends.
		gameObject.transform.GetChild(0).gameObject.SetActiveRecursively(false);
		yield return new WaitForEndOfFrame();
		if(gameObject != null)
		{
			Destroy(gameObject);
		}
	}
	
	private void BuildDisplay(List<AppPurchaseItem> items)
	{
        loadingMenu.SetActiveRecursively(false);

		coinItems.Clear();
		gemItems.Clear();
        foreach(AppPurchaseItem item in items)
		{
			// An item whose name contains both words lands in both lists.
			if(item.name.Contains("coins"))
			{
				coinItems.Add(item);
			}
			if(item.name.Contains("gems"))
			{
				gemItems.Add(item);
			}
		}
        // The sort order comes from AppPurchaseItem's own comparison. Button index N must match
        // that order, because clicks index these lists.
        coinItems.Sort();
        gemItems.Sort();
		
		// Only the smaller of button count and item count is filled. Extra buttons keep 0 and 0
		// and show "0 for $0".
		for(int i = 0; i < coinAmounts.Length && i < coinItems.Count; i++)
		{
			coinAmounts[i] = coinItems[i].quantity;
			coinCosts[i] = coinItems[i].price;
		}
		
		for(int i = 0; i < gemAmounts.Length && i < gemItems.Count; i++)
		{
			gemAmounts[i] = gemItems[i].quantity;
			gemCosts[i] = gemItems[i].price;
		}
		
		OnUpdateCosts();
		animator[animator.clip.name].normalizedSpeed = 1;
		transform.localScale = Vector3.one;	
	}
	
	
	private void OnUpdateCosts()
	{
		for(int i = 0; i < coinButtons.Length; i++)
		{
			coinButtons[i].transform.Find("buyValue").GetComponent<TextMesh>().text = coinAmounts[i] + " for $" + coinCosts[i];
		}
		for(int i = 0; i < gemButtons.Length; i++)
		{
			gemButtons[i].transform.Find("buyValue").GetComponent<TextMesh>().text = gemAmounts[i] + " for $" + gemCosts[i];
		}
		
		//update the Best Deal graphic to show the best deal
		if(coinDeal < 0 || gemDeal < 0)
		{
			// If either index is unset, both currencies are computed and the other override is
			// ignored.
			CalculateBestDeal();
		}
		else
		{
			SetDealOverride(gemButtons[gemDeal]);
			SetDealOverride(coinButtons[coinDeal]);
		}
	}
	
	private void SetDealOverride(GameObject p)
	{
		//create the Best Deal Badge and place it on top of the given object
		GameObject badge = Instantiate(bestDealPrefab) as GameObject;
		badge.transform.parent = p.transform;
		badge.transform.localPosition = new Vector3(0, 0, 50);
		badge.transform.localEulerAngles = Vector3.zero;
	}
	
	private void CalculateBestDeal()
	{
		//Best Deal Is determined by how much quantity you get per dollar spent
		float bestDeal;
		
		//coins
		bestDeal = 0;
		for(int i = 0; i < coinButtons.Length; i++)
		{
			// Each pack is scored by quantity per dollar. For example, 100 for 0.99 scores about
			// 101 and 500 for 3.99 about 125, so the second pack wins. An empty slot scores 0/0,
			// which is NaN, so it never wins or matches.
			float amountPerDollar = (float)coinAmounts[i] / (float)coinCosts[i];
			if(amountPerDollar > bestDeal)
			{
				bestDeal = amountPerDollar;
			}
		}
		for(int i = 0; i < coinButtons.Length; i++)
		{
			float amountPerDollar = (float)coinAmounts[i] / (float)coinCosts[i];
			// Every pack that ties the top score gets a badge, so more than one can be marked.
			if(Mathf.Abs(amountPerDollar - bestDeal) < float.Epsilon)
			{
				SetDealOverride(coinButtons[i]);
			}
		}
		
		//gems
		bestDeal = 0;
		for(int i = 0; i < gemButtons.Length; i++)
		{
			float amountPerDollar = (float)gemAmounts[i] / (float)gemCosts[i];
			if(amountPerDollar > bestDeal)
			{
				bestDeal = amountPerDollar;
			}
		}
		for(int i = 0; i < gemButtons.Length; i++)
		{
			float amountPerDollar = (float)gemAmounts[i] / (float)gemCosts[i];
			if(Mathf.Abs(amountPerDollar - bestDeal) < float.Epsilon)
			{
				SetDealOverride(gemButtons[i]);
			}
		}
	}
	
	public void OnGUIButtonClicked(GUIButton b)
	{
		if(b.name == "btn_freeCoins")
		{
			LGW3IManager.Instance.ShowOfferWall();
		}
		else if(b.name == "btn_close")
		{
			MenuButtonClickSound.playButtonSound();
			PopupManager.Instance.gameObject.BroadcastMessage("OnBuyMenuClosed", SendMessageOptions.DontRequireReceiver);
			Destroy(this.gameObject);
		}
		else
		{
			// "gem_2" splits into "gem" and "2", which selects gemItems[2] from the sorted list.
			string[] btnName = b.name.Split('_');
			
			Debug.Log("Clicked button " + b.name);
			
			List<AppPurchaseItem> itemsToUse = null;
			if(btnName[0] == "coin")
			{
				MenuButtonClickSound.playButtonSound();
				itemsToUse = coinItems;
			}
			if(btnName[0] == "gem")
			{			
				MenuButtonClickSound.playButtonSound();
				itemsToUse = gemItems;
			}
	
			// Names that are neither coin nor gem are ignored here.
			if(itemsToUse == null) return;
		
			int i = int.Parse(btnName[1]);
	
			AppPurchaseItem item = itemsToUse[i];
	
			StoreManager.Instance.BuyItem(item);
			
			// Child objects are told to refresh player info right after the purchase request is
			// handed to StoreManager.
			BroadcastMessage("OnUpdatePlayerInfo", SendMessageOptions.DontRequireReceiver);
		}
	}
}
