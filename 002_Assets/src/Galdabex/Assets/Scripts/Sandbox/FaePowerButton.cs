/*
 * A clickable HUD button for one consumable power item: it shows how many the player owns, spends
 * one per use, and draws a cooldown overlay by sliding a texture offset. Awake caches the children
 * named "buy", "text_count", "icon" and "faeTimer". Start then resolves the item, by this
 * GameObject's name unless a subclass set it first, and marks the cooldown as finished. A click on
 * the main button uses the power when items remain and the cooldown is over, or opens a purchase
 * popup when none remain. Subclasses override OnUsePower and IsContextValid, and call
 * base.OnUsePower to spend the item and restart the cooldown, which Update advances every frame.
 */
using System.Collections.Generic;
using UnityEngine;


public class FaePowerButton : MonoBehaviour
{
    public Item myItem { get; protected set; }

    protected Transform myTransform;
    protected Renderer iconRenderer;
    protected Renderer cooldownRenderer;
    protected Material cooldownMaterial;
    protected TextMesh quantityDisplay;
    protected int itemCount = 0;

    protected GUIButton myButton;
    protected GUIButton buyButton;
    protected MeshRenderer buyButtonRenderer;

    protected float TotalCooldownTime
    {
        get { return totalCooldownTime; }
		
        set { totalCooldownTime = value; }
    }

    /// <summary>
    /// Setting this also moves the overlay texture and shows or hides it; with a 10 s total, 5 s
    /// elapsed gives offset.x = -0.25, and 10 s gives -0.5 with the overlay hidden. It needs Awake
    /// to have cached cooldownMaterial.
    /// </summary>
    protected float ElapsedCooldownTime
    {
        get { return elapsedCooldownTime; }
		
        set
        {
            elapsedCooldownTime = value;
            Vector2 offset = cooldownMaterial.mainTextureOffset;
            offset.x = (value / totalCooldownTime) * -0.5f;
            cooldownMaterial.mainTextureOffset = offset;
            cooldownRenderer.enabled = IsOnCooldown();
        }
    }

    protected GameObject buyPowerPopup;

    protected AudioClip soundEffect;

    private float totalCooldownTime = 10.0f;
    private float elapsedCooldownTime;
    private float lastUsedAt;
    private float pauseTime;

    /// <summary>
    /// Each child lookup assumes that child exists; a missing one makes the chained GetComponent or
    /// renderer access fail.
    /// </summary>
    private void Awake()
    {
        myTransform = transform;
        myButton = GetComponent<GUIButton>();
        buyButton = myTransform.Find("buy").GetComponent<GUIButton>();
        quantityDisplay = myTransform.Find("text_count").GetComponent<TextMesh>();
        iconRenderer = myTransform.Find("icon").renderer;
        cooldownRenderer = myTransform.Find("faeTimer").gameObject.renderer;
        cooldownMaterial = cooldownRenderer.material;
        buyButtonRenderer = buyButton.GetComponent<MeshRenderer>(); 
    }

    /// <summary>
    /// Subclasses that already called InitializeItem skip the name lookup here. Setting elapsed to
    /// the total makes the button start ready, with no overlay.
    /// </summary>
    protected virtual void Start() 
    {
        if (myItem == null)
        {
            InitializeItem(DefinitionLoader.Instance.GetItem(name, true));
        }
        ElapsedCooldownTime = totalCooldownTime;
    }

    /// <summary>
    /// The cooldown length is the spec parameter for the player's current level, or 10 s when no
    /// spec is found. This uses renderers cached in Awake, so it must not run earlier.
    /// </summary>
    public virtual void InitializeItem(Item i)
    {
        myItem = i;
        var myLevel = CharacterManager.Instance.GetFaePowerLevel(i.name);
        var faepowerspec = DefinitionLoader.Instance.GetFaePowerSpec(i.name, myLevel);
        if (faepowerspec == null)
        {
            Debug.LogWarning("Fae power not found : " + i.name);
            totalCooldownTime = 10;
        }
        else
        {
            totalCooldownTime = (float)faepowerspec.parameter;
        }
        iconRenderer.material.mainTexture = myItem.GetIcon();
        updateItemCount();
    }

    /// <summary>
    /// Both the subclass context and CharacterManager's purchase check must pass; the click path
    /// here does not consult it.
    /// </summary>
    public bool IsValidHere()
    {
        var isValid = IsContextValid() && CharacterManager.Instance.IsFaePowerValidForPurchase(myItem);
        return isValid; 
    }

    public virtual bool IsContextValid()
    {
        return true;
    }

    /// <summary>
    /// The buy button is visible only when the player owns none of the item.
    /// </summary>
    public void updateItemCount()
    {
        itemCount = InventoryManager.Instance.GetQuantityOfInventoryItem(myItem);

        if (itemCount > 0)
        {
            buyButtonRenderer.enabled = false;
        }
        else
        {
            buyButtonRenderer.enabled = true; 
        }
        quantityDisplay.text = itemCount.ToString();
    }

    public void OnPowerBuy()
    {
        Debug.Log("Caught message for power bought.");
        updateItemCount();
    }

    /// <summary>
    /// The buy child is matched by name and the main button by reference. During a cooldown, a
    /// click with items owned is silent and does nothing; with zero items the popup opens even
    /// during a cooldown.
    /// </summary>
    private void OnGUIButtonClicked(GUIButton b)
    {
        if (b.name == "buy")
        {
            MenuButtonClickSound.playButtonSound();
            OpenBuyPopupMenu();
        }
        else if (b == myButton)
        {
            if (!IsOnCooldown())
            {
                MenuButtonClickSound.playButtonSound();
            }
			
            if (itemCount > 0)
            {
                if (!IsOnCooldown())
                {
                    OnUsePower();

                    if (HUDBase.Instance is FindSeekHUD)
                    {
                        (HUDBase.Instance as FindSeekHUD).SwitchToFindTab();
                    }
                }
            }
            else
            {
                OpenBuyPopupMenu();
            }
        }
    }

    /// <summary>
    /// The popup is told which button opened it and asked for one unit of this item. The count
    /// refresh here runs right after opening, before any purchase has happened.
    /// </summary>
    private void OpenBuyPopupMenu()
    {
        TutorialManager.Instance.OnClearTutorial();
		
        buyPowerPopup = Instantiate(Resources.Load("Menus/PowerItemBuy_Popup") as GameObject) as GameObject;
        var buyItemPopup = buyPowerPopup.GetComponent<BuyItemPopup>();
        buyItemPopup.ReferrerButton = gameObject;
        buyItemPopup.Setup(myItem.name, 1);
        updateItemCount();
    }

    /// <summary>
    /// Spends one item and sends an "item_used" event whose extra data depends on context. A fight
    /// is checked first, then find-and-seek. The cooldown then restarts from now, with accumulated
    /// pause time cleared.
    /// </summary>
    protected virtual void OnUsePower()
    {
        InventoryManager.Instance.RemoveItem (myItem, 1);

        Dictionary<string, string> flurryDictionary = FlurryDictionaryCreator.createFlurryDictionary();
        flurryDictionary.Add("Item.name", myItem.name);
        if(CombatManager.Instance != null && CombatManager.Instance.CurrentlyInFight()) {
            Debug.Log(myItem.name + " was used with " + CombatManager.Instance.getElapsedTime().ToString() + " elapsed");
            UnityVeltavikPlugin.SendGeneralEvent("item_used", new object[] { myItem }, new Dictionary<string, object>() { {"elapsedTime", CombatManager.Instance.getElapsedTime().ToString()} });
            FlurryAndroid.logEvent("item_used", flurryDictionary);            
        }else if(FindAndSeekGame.Instance != null && FindAndSeekGame.Instance.CurrentlyInFindAndSeek()) {
            Debug.Log(myItem.name + " was used with " + (HUDBase.Instance as GameHUD).getRemainingTime() + " left");
            UnityVeltavikPlugin.SendGeneralEvent("item_used", new object[] { myItem }, new Dictionary<string, object>() { { "remainingTime", (HUDBase.Instance as GameHUD).getRemainingTime() } });
            FlurryAndroid.logEvent("item_used", flurryDictionary);            
        }else{ 
            Debug.Log(myItem.name + "was used");                              
            UnityVeltavikPlugin.SendGeneralEvent("item_used", new object[] { myItem }, null);
            FlurryAndroid.logEvent("item_used", flurryDictionary);
        }
        updateItemCount();
        lastUsedAt = Time.time;
        pauseTime = 0f;
        ElapsedCooldownTime = 0f;
    }

    private bool IsOnCooldown()
    {
        return ElapsedCooldownTime < totalCooldownTime;
    }
   
	private bool IsGameTimerPaused()
	{
		GameHUD hud = HUDBase.Instance as GameHUD;
		if ( hud == null ) return false;
			
		return (HUDBase.Instance as GameHUD).myTimer.IsPaused();
	}

    /// <summary>
    /// While the game timer is paused, the cooldown does not advance and the paused time is
    /// accumulated. For example, a power used at 100 s with a 3 s pause gives elapsed = 110 - 100 -
    /// 3 = 7 at 110 s, so a 10 s cooldown lasts until 113 s. Once the cooldown is over nothing is
    /// updated.
    /// </summary>
    private void Update()
    {
        if (IsGameTimerPaused())
        {
            pauseTime += Time.deltaTime;
        }
        else if (IsOnCooldown())
        {
            ElapsedCooldownTime = Time.time - lastUsedAt - pauseTime;
        }
    }

    /// <summary>
    /// Sets the cooldown to the lifetime of the spawned "&lt;name&gt;(Clone)" effect, taken from
    /// its DelayedDestroy delay. Callers run this after base.OnUsePower, so elapsed time still
    /// counts from the use. If the effect or its script is missing, an error is logged and the
    /// total is left unchanged.
    /// </summary>
    protected void SetCooldownByEffectDelayedDestroyScript(string effectName)
    {
        GameObject effect = GameObject.Find(effectName + "(Clone)");
        if (effect != null)
        {
            DelayedDestroy dd = effect.GetComponent<DelayedDestroy>();
            if (dd != null)
            {
                Debug.Log("found a copy of " + effectName + " and its delay is: " + dd.delay);
                TotalCooldownTime = dd.delay;
            }
            else
            {
                Debug.LogError("we found a " + effectName + " effect but it didn't have a delayed destroy on it");
            }
        }
        else
        {
            Debug.LogError("We couldn't find " + effectName + " effect");
        }
    }

    /// <summary>
    /// Re-enables the component as soon as it is disabled, so Update keeps advancing the cooldown.
    /// </summary>
    private void OnDisable()
    {
        enabled = true;
    }
}
