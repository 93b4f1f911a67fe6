using UnityEngine;

public class ConversationWarmTouchBox : MonoBehaviour {
    public GameObject TitlePlane;
    public GameObject TitleText;

    private Renderer titlePlaneRenderer;
    private MeshRenderer textRenderer;

    private bool initialized = false;

    private AudioClip soundEffect;

    /// <summary>
    /// Only the first call does anything, and it loads the sound effect once.
    /// </summary>
    public void Initialize() {
        if (initialized) return;

        initialized = true;
        titlePlaneRenderer = TitlePlane.renderer;
        textRenderer = TitleText.GetComponent<MeshRenderer>();

        soundEffect = Resources.Load("Sounds/Effects/Fae Powers/Warm Touch") as AudioClip;
    }

    /// <summary>
    /// Gets the maximum height in Y that our box can be.  This is used when displaying multiple response options
    /// so we know how much to offset each successive one by
    /// </summary>
    /// <returns>The vertical size.</returns>
    public float getVerticalSize() {
        // Call only after Initialize, because the renderers stay null until then.
        return Mathf.Max(titlePlaneRenderer.bounds.size.y, textRenderer.bounds.size.y);
    }

    /// <summary>
    /// Whether the player has a warm touch left to use
    /// </summary>
    public bool PlayerCanUseWarmTouch() {
        // Any positive count of the Warm Touch item allows use.
        int playerBalance  = InventoryManager.Instance.GetQuantityOfItem(DefinitionLoader.Instance.GetItem("Warm Touch", true));
        Debug.Log(playerBalance + " Warm Touches left.");

        return playerBalance > 0;
    }

    /// <summary>
    /// Player used the warm tough
    /// </summary>
    public void UseWarmTouch(GameObject characterMount) {

        InventoryManager.Instance.RemoveItem(DefinitionLoader.Instance.GetItem("Warm Touch", true), 1);

        GameObject instance = Instantiate(Resources.Load("Effects/warmTouch") as GameObject) as GameObject;
        SoundManager.Instance.PlayEffect(soundEffect);
        // The effect is parented beside the mount, not under it, so it survives goToOption
        // destroying the mount's children.
        instance.transform.parent = characterMount.transform.parent;
        instance.transform.localPosition = Vector3.zero;
    }
}
