using UnityEngine;

public class ConversationBribeBox : MonoBehaviour
{
    public enum ConversationBribeType { Coins, Gems };
    public ConversationBribeType conversationBribeType;

    public GameObject TitlePlane;
    public GameObject CountTextBox;
    public GameObject CurrencyTypePlane;

    private Renderer titlePlaneRenderer;
    private Renderer currencyPlaneRenderer;
    private TextMesh countTextMesh;
    private MeshRenderer textRenderer;

    private int bribeCost;
    private bool initialized = false;

    /// <summary>
    /// Accepts "amount currency", e.g. "5 Gems" shows five gems. A single word such as "Coins"
    /// means an amount of 1. Only the first two space-separated parts are read, and int.Parse
    /// throws if the first is not a number.
    /// </summary>
    public void UpdateDisplay(string bribeReference) {
        if (!bribeReference.Contains(" ")) {
            UpdateDisplay(bribeReference, 1);
        } else {
            string[] splitString = bribeReference.Split(' ');
            string currency = splitString[1]; 
            int amount = int.Parse(splitString[0]);
            UpdateDisplay(currency, amount);
        }
    }

    /// <summary>
    /// Sets our display to show the type of currency and amount specified
    /// </summary>
    /// <param name="currency">Currency.</param>
    /// <param name="amount">Amount.</param>
    public void UpdateDisplay(string currency, int amount) {

        // Component lookups happen on the first display rather than at start-up.
        if (!initialized) {
            Initialize();
        }

        bribeCost = amount;
        // The currency must match an enum name exactly or Enum.Parse throws. The same text names
        // the icon loaded from RewardIcons.
        conversationBribeType = (ConversationBribeType)System.Enum.Parse(typeof(ConversationBribeType), currency);

        // An amount of 1 hides the count, so only the icon shows.
        if (amount > 1) {
            CountTextBox.SetActiveRecursively(true);
            countTextMesh.text = amount.ToString();
        } else {
            CountTextBox.SetActiveRecursively(false);
        }

        currencyPlaneRenderer.material.mainTexture = Resources.Load("RewardIcons/" + currency) as Texture;
    }

    /// <summary>
    /// Grab our self's components, for now
    /// </summary>
    private void Initialize() {
        initialized = true;
        titlePlaneRenderer = TitlePlane.renderer;
        currencyPlaneRenderer = CurrencyTypePlane.renderer;
        countTextMesh = CountTextBox.GetComponent<TextMesh>();
        textRenderer = CountTextBox.renderer as MeshRenderer;
    }

    /// <summary>
    /// Gets the maximum height in Y that our box can be.  This is used when displaying multiple response options
    /// so we know how much to offset each successive one by
    /// </summary>
    /// <returns>The vertical size.</returns>
    public float getVerticalSize() {
        // Reads renderers set in Initialize, so call it only after UpdateDisplay.
        return Mathf.Max(titlePlaneRenderer.bounds.size.y, currencyPlaneRenderer.bounds.size.y, textRenderer.bounds.size.y);
    }

    /// <summary>
    /// Whether the player has enough of the bribe's currency to pay for it
    /// </summary>
    public bool PlayerCanAffordBribe() {
        // Any type other than Coins is checked against gems.
        int playerBalance = (conversationBribeType == ConversationBribeType.Coins) ? PlayerManager.Instance.Coins : PlayerManager.Instance.Gems;
        return playerBalance >= bribeCost;
    }

    /// <summary>
    /// Player pressed the buy bribe button
    /// </summary>
    public void BuyBribe() {
        // Deducts without checking the balance. The response option calls PlayerCanAffordBribe
        // before this.
        if (conversationBribeType == ConversationBribeType.Coins) {
            PlayerManager.Instance.Coins -= bribeCost;
        } else {
            PlayerManager.Instance.Gems -= bribeCost;
        }
    }
}
