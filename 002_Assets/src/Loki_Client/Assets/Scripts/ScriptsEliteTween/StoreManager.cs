using UnityEngine;
using System;
using System.Collections.Generic;
using LitJson;
using System.Linq;
using Prime31;

/// <summary>
/// Singleton: Awake stores the most recently woken instance, which Instance returns.
/// </summary>
public class StoreManager : MonoBehaviour {
    public enum STORE_TYPE { APPLE, GOOGLE }


    public string debug_json;
    public string debug_receipt;

    public STORE_TYPE storeTypeForEditor;

    static StoreManager instance;

    public List<AppPurchaseItem> cachedItems;
    public string lastErrorMessage;
    public bool doneLoading = false;

    bool purchaseStarted; // A soft lock. We need this to prevent calling Buy Product twice while the coroutine is still waiting for the return

    string PlatformString {
        get {
            return "android";
        }
    }

    public static StoreManager Instance {
        get {
            return instance;
        }
    }

    /// <summary>
    /// Returns null when no cached item has this name.
    /// </summary>
    public AppPurchaseItem GetEnergyItem() {

        foreach(AppPurchaseItem item in cachedItems) {
            if(item.name == "com.dravador.lostgirl.energy.boost") {
                return item;
            }
        }

        return null;
    }

    public void CheckForUnredeemedPurchases() {
        WebRequestManager.Instance.CheckForUnredeemedPurchases(OnRedeemedList);
    }

    AudioClip buyGemSound;
    AudioClip buyCoinSound;

    List<string> pendingPurchases;
    List<string> pendingSignatures;

    /// <summary>
    /// pendingPurchases and pendingSignatures are parallel lists: index i of one pairs with index i
    /// of the other, so every add and remove must touch both.
    /// </summary>
    public void CheckPendingTransactions() {

        Debug.Log("CheckPendingTransactions called");

        // Load the transactions - they are saved as json
        pendingPurchases = JsonMapper.ToObject<List<string>>(PlayerStateManager.Instance.GetEntry("pending_transactions", "[]"));
        pendingSignatures = JsonMapper.ToObject<List<string>>(PlayerStateManager.Instance.GetEntry("pending_transaction_signatures", "[]"));

        for(int i=0;i<pendingPurchases.Count;i++) {

            WebRequestManager.Instance.RedeemTransaction(pendingPurchases[i], pendingSignatures[i],
                (r,jsonReceipt) => {
                OnRedeemed(r, jsonReceipt);
            },
                (jsonReceipt) => OnNotRedeemed(jsonReceipt));
        }
    }

    /// <summary>
    /// The saved receipt is kept on the device, so CheckPendingTransactions sends it again on the
    /// next load.
    /// </summary>
    void OnNotRedeemed(string jsonReceipt) {
        // Just quit for now, and try again later
        DeviceExtensions.DisplaySystemMessage("Purchase Error", "Unable to redeem purchase, will try again later");
        Destroy(this.gameObject);
    }

    void RemoveSavedTransaction(string jsonReceipt) {
        Debug.Log("Remvoing saved transaction");
        if(pendingPurchases != null) {
            // Only the first matching receipt is removed, together with its signature at the same
            // index.
            int index = pendingPurchases.IndexOf(jsonReceipt);
            if(index >= 0) {
                pendingPurchases.RemoveAt(index);
                pendingSignatures.RemoveAt(index);
                PlayerStateManager.Instance.AddEntry("pending_transactions", JsonMapper.ToJson(pendingPurchases), false);
                PlayerStateManager.Instance.AddEntry("pending_transaction_signatures", JsonMapper.ToJson(pendingSignatures), true);
            }
        }
    }

    void SaveTransaction(string jsonReceipt, string signature) {

        Debug.Log("Saving transaction for later processing");
        // Nothing is saved until CheckPendingTransactions has loaded the lists.
        if(pendingPurchases != null) {
            pendingPurchases.Add(jsonReceipt);
            pendingSignatures.Add(signature);
            PlayerStateManager.Instance.AddEntry("pending_transactions", JsonMapper.ToJson(pendingPurchases), false);
            PlayerStateManager.Instance.AddEntry("pending_transaction_signatures", JsonMapper.ToJson(pendingSignatures), true);
        }
    }

    // While the game is still working, the user is prompted with the enter credit card screen
    // This function is called when the user has bought the item with the enter credit card screen
    // We need to block the store from user input until the transaction is complete
    // Incomplete purchase save it to the device and send it across, once we receive a confirmation then remove it from the device and mark the purchase as done
    // Store purchases in cache so it wont matter if the status stays in progress, it will still credit the account without issue
    public void purchaseCompleteAwaitingVerificationEvent(string json, string signature) {

        // Allow more purchases
        purchaseStarted = false;

        // Remove the events we are using for this purchase
        GoogleIABManager.purchaseCompleteAwaitingVerificationEvent -= purchaseCompleteAwaitingVerificationEvent;
        // Handlers are added per purchase in BuyItem and removed here and in OnPurchaseFail, so
        // each purchase gets one set of callbacks.
        GoogleIABManager.purchaseFailedEvent -= OnPurchaseFail;

        // Save the transaction on the device for now
        // We need to save the transaction in case the server fails to receive it, when we get back online send it again
        // The server needs to check that the user didn't already submit this purchase (Database level locks needed)
        SaveTransaction(json, signature);

        // Send transaction to server
        WebRequestManager.Instance.RedeemTransaction(json, signature,
            (r,jsonReceipt) => {
            OnRedeemed(r, jsonReceipt);
        },
            (jsonReceipt) => OnNotRedeemed(jsonReceipt));
        
        // Convert the json to a google purchase so we can get the id
        GooglePurchase gp = new GooglePurchase(Prime31.JsonExtensions.dictionaryFromJson(json));
        
        // Consume the item, which makes it be purchasable again
        GoogleIAB.consumeProduct(gp.productId);
    }
    
    public void OnConsumeSuccess(GooglePurchase transaction) {
        Debug.Log("OnConsumeSuccess called, transaction = " + transaction);
    }
    
    public void OnConsumeFail(string error) {
        Debug.Log("OnConsumeFail, error = " + error);
    }

    void OnRedeemedList(List<RedemptionResponse> list) {

        foreach(RedemptionResponse r in list) {
            // Errors are not shown for this list because these are not fresh purchases.
            HandleRedemption(r, false);
        }
    }

    // Handle the redemption that we get from the server, this will send back gems/energy/coins, do this for both pending and new purchases
    void HandleRedemption(RedemptionResponse r, bool showErrors = true) {
        // Type is checked before error, so a response with a known type grants its reward and any
        // error text is ignored. An unknown type with no error does nothing.
        if(r.type == "gems") {
            SoundManager.Instance.PlayEffect(buyGemSound);
            PlayerManager.Instance.BuyGems((int)r.amount);
            DeviceExtensions.DisplaySystemMessage("Purchase Complete", ((int)r.amount).ToString()+" gems have been added to your account");
        } else if(r.type == "coins") {
            SoundManager.Instance.PlayEffect(buyCoinSound);
            PlayerManager.Instance.BuyCoins((int)r.amount);
            DeviceExtensions.DisplaySystemMessage("Purchase Complete", ((int)r.amount).ToString()+" coins have been added to your account");
        } else if(r.type == "energy") {
            SoundManager.Instance.PlayEffect(buyCoinSound);
            FaeBoostManager.Instance.RedeemFaeBoost();
        } else if(r.error != null) {
            if(showErrors) { // Only show errors for new purchases
                DeviceExtensions.DisplaySystemMessage("Purchase Error", r.error);
            }
            Debug.LogError(r.error);
        }
    }

    void OnRedeemed(RedemptionResponse r, string jsonReceipt) {
        
        Debug.Log("r = " + r);
        Debug.Log("t = " + jsonReceipt);

        HandleRedemption(r, true);

        // Only a response marked redeemed clears the saved receipt. Any other response leaves it
        // to be sent again.
        if(r.redeemed) {
            RemoveSavedTransaction(jsonReceipt);
        }
    }

    public void OnPurchaseFail(string error) {
        
        // Allow more purchases
        purchaseStarted = false;

        // Remove the events we are using for this purchase
        GoogleIABManager.purchaseCompleteAwaitingVerificationEvent -= purchaseCompleteAwaitingVerificationEvent;
        GoogleIABManager.purchaseFailedEvent -= OnPurchaseFail;
        Debug.Log(error);
    }
    
    public void BuyItem(AppPurchaseItem item) {

        // In the editor the store is skipped and debug_json and debug_receipt go straight to the
        // completion handler.
        if(!Application.isEditor) {
            
            // A second call while a purchase is pending is ignored without notice.
            if(!purchaseStarted) {
                
                purchaseStarted = true;

                GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += purchaseCompleteAwaitingVerificationEvent;
                GoogleIABManager.purchaseFailedEvent += OnPurchaseFail;
                GoogleIAB.purchaseProduct(item.name);
            }
        } else {
            purchaseCompleteAwaitingVerificationEvent(debug_json, debug_receipt);
        }
    }

    void Awake() {
        instance = this;
    }

    void OnEarlyDefinitionsLoaded() {
        buyGemSound = Resources.Load("Sounds/Effects/Gems and Coins/Buying Gems") as AudioClip;
        buyCoinSound = Resources.Load("Sounds/Effects/Gems and Coins/Buying Coins") as AudioClip;

        // Loads the item list first, then asks the server for unredeemed purchases, then resends
        // receipts saved on the device.
        GetPurchaseItems();
        CheckForUnredeemedPurchases();
        CheckPendingTransactions();
    }

    void GetPurchaseItems(string error = null) {

        // A null or empty error means a first call rather than a retry.
        if(error != null && error != string.Empty) {
            Debug.LogError("Error contacting server for purchase items: " + error + "\nTrying again!!");
            lastErrorMessage = error;
        }

        // This method is also the error callback, so every failed fetch calls it again with no
        // limit.
        WebRequestManager.Instance.GetPurchaseItems(PlatformString, FetchItemCosts, GetPurchaseItems);
    }

	void FetchItemCosts(List<AppPurchaseItem> items) {
        cachedItems = items;

        // In the editor billing is never started, so prices stay as the server sent them.
        if(Application.isEditor) {
            doneLoading = true;
            return;
        }

        // Start Async query inventory

        Debug.Log("Intializing GoogleIAB");

        // Listen to all events because event handlers are static so we can easily remove ourself from them to prevent construction/destruction issues.
		GoogleIABManager.billingSupportedEvent += billingSupportedEvent_Responder;
		GoogleIABManager.billingNotSupportedEvent += billingNotSupportedEvent_Responder;
		GoogleIABManager.queryInventorySucceededEvent += queryInventorySucceededEvent_Responder;
		GoogleIABManager.queryInventoryFailedEvent += queryInventoryFailedEvent_Responder;
		GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += purchaseCompleteAwaitingVerificationEvent_Responder;
		GoogleIABManager.purchaseSucceededEvent += purchaseSucceededEvent_Responder;
		GoogleIABManager.purchaseFailedEvent += purchaseFailedEvent_Responder;
		GoogleIABManager.consumePurchaseSucceededEvent += consumePurchaseSucceededEvent_Responder;
		GoogleIABManager.consumePurchaseFailedEvent += consumePurchaseFailedEvent_Responder;

        GoogleIAB.enableLogging( false );
        GoogleIAB.setAutoVerifySignatures( true );

        GoogleIAB.init("YOUR_GOOGLE_PLAY_PUBLIC_KEY");
	}

	void billingSupportedEvent_Responder()
	{
		Debug.Log( "billingSupportedEvent_Responder called" );

        Debug.LogError("Currently we are using locally stored skus because server isn't smart enough to handle android stuff.");
        
        // Now we have to look up all of our inventory.
        string[] productIds = new string[cachedItems.Count];
        for(int i=0;i<cachedItems.Count;i++) {
            productIds[i] = cachedItems[i].name;
        }
        GoogleIAB.queryInventory(productIds);
	}
	
	
	void billingNotSupportedEvent_Responder( string error )
	{
		Debug.Log( "billingNotSupportedEvent_Responder called, error = " + error );
	}
	
	
	void queryInventorySucceededEvent_Responder( List<GooglePurchase> purchaseList, List<GoogleSkuInfo> skuInfoList )
	{
		Debug.Log( "queryInventorySucceededEvent_Responder called" );
        
        for(int i=0;i<skuInfoList.Count;i++) {
            bool found = false;
            for(int j=0;j<cachedItems.Count;j++) {
                if(skuInfoList[i].productId == cachedItems[j].name) {
                    // Assumes one symbol character before the number, for example "$4.99" gives
                    // 4.99.
                    cachedItems[j].price = float.Parse(skuInfoList[i].price.Substring(1)); // Strip off the currency symbol, and convert to a float (we don't bother to record the currency for google purchases)
                    found = true;
                    break;
                }
            }

            if(!found) {
                Debug.LogError("Product: "+skuInfoList[i].productId+" not found on Google Play Store!");
            }
        }
		
		Debug.Log( "purchaseList = " );

        // These are purchases the store still holds as owned, for example from an earlier session.
        if(purchaseList.Count <= 0) {
            Debug.Log("No purchase items un processed");
        } else {
		
		    toConsume = new List<GooglePurchase>();
		    for( int i = 0; i < purchaseList.Count; i++ )
		    {
			    Debug.Log( i + ": " + purchaseList[i] );
			
			    // the Android Managed Test products will actually still show as being purchased, so make sure that it is not already consumed.
			    if( purchaseList[i].purchaseState == GooglePurchase.GooglePurchaseState.Purchased )
				    toConsume.Add( purchaseList[i] );
		    }

            // Only the head is consumed here. Each consume success or failure event calls
            // processNextConsumption, which moves on to the next, so consumes run one at a time.
            if ((toConsume != null && toConsume.Count >= 1)) {
		        Debug.Log( "Consuming the first product ID, " + toConsume[0].productId );
                GoogleIAB.consumeProduct( toConsume[0].productId );
		    }
        }

		// Set only when the inventory query succeeds. A failed query or unsupported billing leaves
		// doneLoading false.
		doneLoading = true;
	}
	
	
	void queryInventoryFailedEvent_Responder( string error )
	{
		Debug.Log( "queryInventoryFailedEvent_Responder called, error = " + error );
	}
	
	
	void purchaseCompleteAwaitingVerificationEvent_Responder( string purchaseData, string signature )
	{
		Debug.Log( "purchaseCompleteAwaitingVerificationEvent_Responder called purchaseData = " + purchaseData + ", signature = " + signature );
	}
	
	
	void purchaseSucceededEvent_Responder( GooglePurchase purchaseData )
	{
		Debug.Log( "purchaseSucceededEvent_Responder called, purchaseData = " + purchaseData );
	}
	
	
	void purchaseFailedEvent_Responder( string error )
	{
		Debug.Log( "purchaseFailedEvent_Responder called, error = " + error );
	}
	

	void consumePurchaseSucceededEvent_Responder( GooglePurchase purhcaseData )
	{
		Debug.Log( "consumePurchaseSucceededEvent_Responder called, purchaseData = " + purhcaseData );
		processNextConsumption();
	}
	
	
	void consumePurchaseFailedEvent_Responder( string error )
	{
		Debug.Log( "consumePurchaseFailedEvent_Responder called, error = " + error );
		processNextConsumption();
	}
	
	List<GooglePurchase> toConsume;
	
	/// <summary>
	/// toConsume[0] is the item whose consume is in flight. It is removed only after that consume
	/// reports back.
	/// </summary>
	void processNextConsumption()
	{
		Debug.Log( "processNextConsumption called" );
		if( toConsume != null && toConsume.Count >= 1 )
		{
			Debug.Log( "Oh, another one to pop off, removing: " + toConsume[0].productId );
			toConsume.RemoveAt( 0 );
			if( toConsume.Count >= 1 )
			{
				Debug.Log( "oh, more to consume, now consuming: " + toConsume[0].productId );
				GoogleIAB.consumeProduct( toConsume[0].productId );
			}
		}
	}
}
