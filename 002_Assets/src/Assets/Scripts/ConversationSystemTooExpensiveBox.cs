/*
 * Manages a pop-up for an option the player cannot afford, with buy and cancel buttons. Initialize
 * hides it and stores the parent conversation; DisplayMessageForOption shows it and enables or
 * disables the buy button according to the parent's canBuyBribeInstantly. Cancel only hides it,
 * while buy hides it, asks the parent to purchase the bribe, then hands the whole option to the
 * parent, which handles bribe and reward before running the option's result command.
 */
using UnityEngine;

public class ConversationSystemTooExpensiveBox : MonoBehaviour {
    public GameObject buyButton;

    public GameObject cancelButton;

    private ConversationSystem parentConversationSystem;
    private ConversationSystemMaster.QuestioningOption currentlyDisplayingOption;

    public void Initialize(ConversationSystem parentConversationSystem) {
        gameObject.SetActiveRecursively(false);
        this.parentConversationSystem = parentConversationSystem;
    }

    public void DisplayMessageForOption(ConversationSystemMaster.QuestioningOption optionToDisplay) {
        currentlyDisplayingOption = optionToDisplay;

        gameObject.SetActiveRecursively(true);

        if (parentConversationSystem.canBuyBribeInstantly(optionToDisplay)) {
            buyButton.GetComponent<GUIButton>().enable();
        } else {
            buyButton.GetComponent<GUIButton>().disable();
        }
    }

    public void OnGUIButtonClicked(GUIButton clickedButton) {
        if (clickedButton.gameObject == cancelButton) {
            gameObject.SetActiveRecursively(false);
        } else if (clickedButton.gameObject == buyButton) {
            gameObject.SetActiveRecursively(false);

            // The purchase is requested before the response is handled, so the bribe is dealt with
            // before the conversation moves on.
            parentConversationSystem.instantlyPurchaseBribe(currentlyDisplayingOption);
            parentConversationSystem.HandleResponse(currentlyDisplayingOption);
        }
    }
}
