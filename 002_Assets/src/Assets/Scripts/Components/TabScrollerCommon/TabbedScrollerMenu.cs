/*
 * Base for menus whose tabs each swap in a fresh scroller under inventoryMenuRoot. Start picks the
 * first enabled tab button by name. Clicks on tab_ buttons switch tabs: the old scroller is
 * destroyed, the active and inactive tab art is updated, and a new scroller is instantiated for
 * subclasses to fill.
 */
using System;
using UnityEngine;

public abstract class TabbedScrollerMenu : MonoBehaviour
{
    public GUIButton[] tabButtons;
    public TextProcessor tabNameText;
    protected string currentTabName;

    public Transform inventoryMenuRoot;
    public GameObject scrollerPrefab;
    public GameObject itemDisplayPrefab;

    protected Scroller currentScroller = null;

    protected virtual void Start()
    {
        // currentTabName is still unset on this first call, so every enabled tab shows its
        // inactive art until the switch below; with no enabled tab, no scroller is made.
        updateTabButtonActives();
        currentTabName = getFirstActiveTab();
        if (currentTabName != String.Empty)
            OnSwitchToTab(currentTabName);

    }
    protected string getFirstActiveTab()
    {
        foreach(GUIButton button in tabButtons)
        {
            if (!button.isDisabled())
                return button.name;
        }
        return String.Empty;
    }
    /// <summary>
    /// Clicking the current tab again is ignored; a real switch also clears any open tutorial.
    /// </summary>
    protected virtual void OnGUIButtonClicked(GUIButton b)
    {
        if (b.name == "btn_X")
        {
            MenuButtonClickSound.playButtonSound();
            Destroy(gameObject);
        }
        else if (b.name.StartsWith("tab_") && b.name != currentTabName)
        {
            MenuButtonClickSound.playButtonSound();
            TutorialManager.Instance.OnClearTutorial();
            OnSwitchToTab(b.name);
        }
    }

    protected virtual void OnSwitchToTab(string tabName)
    {
        if (currentScroller != null)
        {
            // Destroy is deferred to the end of the frame, so the old scroller briefly exists
            // alongside the new one.
            Destroy(currentScroller.gameObject);
        }

        currentTabName = tabName;
        updateTabButtonActives();

        GameObject scroller = (GameObject)Instantiate(scrollerPrefab);
        scroller.transform.parent = inventoryMenuRoot;
        scroller.transform.localPosition = Vector3.zero;
        scroller.transform.localEulerAngles = Vector3.zero;

        currentScroller = scroller.GetComponent<Scroller>();
    }

    /// <summary>
    /// Each enabled tab needs children named active and inactive; disabled tabs keep whatever art
    /// they had.
    /// </summary>
    protected virtual void updateTabButtonActives()
    {
        foreach (GUIButton tab in tabButtons)
        {
            if (!tab.isDisabled()) { 
                tab.transform.Find("active").gameObject.SetActive(tab.name == currentTabName);
                tab.transform.Find("inactive").gameObject.SetActive(tab.name != currentTabName);
            }
        }
    }
}
