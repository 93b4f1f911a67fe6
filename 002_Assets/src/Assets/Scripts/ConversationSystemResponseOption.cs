/*
 * Drives one answer button in a conversation, shown as a plain statement, a bribe box or a
 * warm-touch box. Initialize must run first, as ConversationSystem does, to cache the child
 * components; after that UpdateDisplay can be called for each new option. A click on a bribe or
 * warm-touch box spends the currency or item and swaps in the plain statement, and only a click on
 * the statement sends the option's result command back to the parent system.
 */
using UnityEngine;

public class ConversationSystemResponseOption : MonoBehaviour {
    public GameObject responseStatement;
    public GameObject BribeBox;
    public GameObject WarmTouchBox;

    private ConversationSystem parentSystem;
    
    private TextProcessor responseTextProcessor;
    private TextProcessor bribeTextProcessor;
    private TextProcessor warmTouchTextProcessor;
    private ConversationBribeBox bribeBox;
    private ConversationWarmTouchBox warmTouchBox;
    private Transform bribeBoxTransform;

    private Vector3 initialBribeBoxPosition;
    public float additionalSpacingForCollider = 10;

    private float ourCurrentHeight;

    /// <summary>
    /// Holds the option last passed to UpdateDisplay; clicks read it, so a click before the first
    /// UpdateDisplay has no option to act on.
    /// </summary>
    private QuestioningOption currentlyDisplayingOption;

    private MeshRenderer responseStatmentRenderer;

    public void UpdateDisplay(QuestioningOption newOption) {
        currentlyDisplayingOption = newOption;

        // All three variants get the same question text, so whichever one ends up visible reads
        // the same.
        bribeTextProcessor.OnSetText(currentlyDisplayingOption.question);
        warmTouchTextProcessor.OnSetText(currentlyDisplayingOption.question);
        responseTextProcessor.OnSetText(currentlyDisplayingOption.question);

        // By default, show the statement
        responseStatement.SetActive(true);
        BribeBox.SetActive(false);
        WarmTouchBox.SetActive(false);

        if (currentlyDisplayingOption.hasBribe()) {
            BribeBox.SetActive(true);
            responseStatement.SetActive(false);

            // The bribe string is either "amount currency", such as "5 Gems", or just a currency
            // name, which the bribe box treats as an amount of 1.
            bribeBox.UpdateDisplay(currentlyDisplayingOption.bribe);
            // Restores the position recorded in Initialize, so each new option starts the bribe
            // box from the same place.
            bribeBoxTransform.localPosition = initialBribeBoxPosition;
        } else if (currentlyDisplayingOption.hasWarmTouch()) {
            responseStatement.SetActive(false);
            WarmTouchBox.SetActive(true);

            // The warm-touch box returns at once on later calls, so calling this every time is
            // harmless.
            warmTouchBox.Initialize();
        }

        // Height is the statement's height plus the extra box and spacing, for example 30 + 20 +
        // 10 = 60 with a 20-unit bribe box and the default spacing of 10.
        ourCurrentHeight = responseStatmentRenderer.bounds.size.y;

        if (currentlyDisplayingOption.hasBribe()) {
            ourCurrentHeight += (bribeBox.getVerticalSize() + additionalSpacingForCollider);
        } else if (currentlyDisplayingOption.hasWarmTouch()) {
            ourCurrentHeight += (warmTouchBox.getVerticalSize() + additionalSpacingForCollider);
        }
    }

    /// <summary>
    /// firstOption is optional; without it nothing is displayed until the parent calls
    /// UpdateDisplay.
    /// </summary>
    public void Initialize(ConversationSystem parentSystem, QuestioningOption firstOption = null) {
        this.parentSystem = parentSystem;
        responseTextProcessor = responseStatement.GetComponent<TextProcessor>();
        bribeTextProcessor = BribeBox.GetComponentInChildren<TextProcessor>();
        warmTouchTextProcessor = WarmTouchBox.GetComponentInChildren<TextProcessor>();
        bribeBox = BribeBox.GetComponent<ConversationBribeBox>();
        warmTouchBox = WarmTouchBox.GetComponent<ConversationWarmTouchBox>();

        bribeBoxTransform = BribeBox.transform;
        // Recorded once here, so any later move of the bribe box is undone on every UpdateDisplay.
        initialBribeBoxPosition = bribeBoxTransform.localPosition;
        responseStatmentRenderer = responseStatement.renderer as MeshRenderer;

        if (firstOption != null) {
            UpdateDisplay(firstOption);
        }
    }
    
    void OnGUIButtonClicked(GUIButton b) {
        // The activeInHierarchy checks separate the first click, which pays and reveals the
        // statement, from the second click, which falls through to the result below.
        if (currentlyDisplayingOption.hasBribe() && BribeBox.activeInHierarchy) {
            // When the player cannot pay, the buy menu is opened and the option stays locked.
            if (bribeBox.PlayerCanAffordBribe()) {
                bribeBox.BuyBribe(); 
                BribeBox.SetActive(false);
                responseStatement.SetActive(true);
            } else {
                // Display the buy window.
                Instantiate(Resources.Load("Menus/BuyMenu/BuyMenu"));
            }
        } else if (currentlyDisplayingOption.hasWarmTouch() && WarmTouchBox.activeInHierarchy) {
             if (warmTouchBox.PlayerCanUseWarmTouch()) {
                warmTouchBox.UseWarmTouch(parentSystem.characterMount.gameObject);
                WarmTouchBox.SetActive(false);
                responseStatement.SetActive(true);
            } else {
								// Without a warm touch in the inventory, a purchase popup for one
								// Warm Touch is opened instead.
								GameObject popup = Instantiate(Resources.Load("Menus/PowerItemBuy_Popup")) as GameObject;
								BuyItemPopup comp = popup.GetComponentInChildren<BuyItemPopup>();
								comp.Setup("Warm Touch", 1, null);
            }
        } else {
            // Plain statements, and unlocked bribe or warm-touch options, send their command
            // straight to the conversation.
            parentSystem.HandleResponse(currentlyDisplayingOption.result);
        }
    }

    public float getCurrentHeight() {
        return ourCurrentHeight;
    }
}
