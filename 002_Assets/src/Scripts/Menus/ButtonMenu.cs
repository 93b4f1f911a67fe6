/*
 * Base for menus that show a row of tab buttons and swap to a scroller. Clicking a child of
 * tabsRoot clears any tutorial, builds a fresh scroller that the subclass fills in
 * PopulateScroller, hides the tabs and shows the back button. Back restores the tabs and menuTitle
 * and drops the scroller.
 */
using UnityEngine;
using System.Collections;

public abstract class ButtonMenu : MonoBehaviour
{
    public GameObject tabsRoot;
    public GameObject scrollerPrefab;
    protected Scroller currentScroller;
    public Transform scrollerRoot;
    public TextProcessor titleText;
    public GUIButton backBtn;

    protected string menuTitle = string.Empty;
    protected bool pinnerSetup = false;

    protected virtual void Start()
    {
        backBtn.gameObject.SetActive(false);
        StartCoroutine("InitializeScreenPinner");
    }

    /// <summary>
    /// pinnerSetup turns true one frame after the pinner gets its camera, and stays false when the
    /// menu has no ScreenPinner.
    /// </summary>
    protected IEnumerator InitializeScreenPinner()
    {
        ScreenPinner myPinner = gameObject.GetComponent<ScreenPinner>();
        if (myPinner == null) yield break;

        while (transform.parent == null || transform.parent.GetComponent<Camera>() == null)
        {
            yield return new WaitForEndOfFrame();
        }

        myPinner.myCamera = transform.parent.GetComponent<Camera>();
        myPinner.updateRightNow = true;

        yield return new WaitForEndOfFrame();
        pinnerSetup = true;
    }

    protected virtual void OnSwitchToTab(string tabName)
    {
        OnSwitchToTab(tabName, scrollerPrefab);
    }

    protected virtual void OnSwitchToTab(string tabName, GameObject myScrollerPrefab)
    {
        if (currentScroller != null)
        {
            Destroy(currentScroller.gameObject);
        }

        // With no prefab, the old scroller is already gone and the method returns before changing
        // the tabs or the title.
        if (myScrollerPrefab == null)
        {
            Debug.LogError("No scroller prefab was present");
            return;
        }
        
        GameObject goNewScroller = Instantiate(myScrollerPrefab) as GameObject;
        goNewScroller.transform.parent = scrollerRoot;
        goNewScroller.transform.localPosition = Vector3.zero;
        goNewScroller.transform.localEulerAngles = Vector3.zero;

        currentScroller = goNewScroller.GetComponent<Scroller>();
        
        // currentScroller must be set before PopulateScroller runs, and OnUpdate(true) is called
        // only after the scroller is filled.
        PopulateScroller(tabName);

        tabsRoot.SetActive(false);
        titleText.OnSetText(tabName);
        currentScroller.OnUpdate(true);
        backBtn.gameObject.SetActive(true);
        backBtn.GetComponent<GUIButton>().OnSetUpState();
    }

    protected virtual void OnGUIButtonClicked(GUIButton b)
    {
		// Close and back are tested before the tab check, so only the other children of tabsRoot
		// count as tabs.
		if (b.name == "btn_close")
        {
            Destroy(this.gameObject);
        }
        else if (b.name == backBtn.name)
        {
            EnableTabs();
        }
        else if (b.transform.parent.gameObject == tabsRoot)
        {
            TutorialManager.Instance.OnClearTutorial();
            OnSwitchToTab(b.name);
            b.enable();
        }
    }

    protected virtual void EnableTabs()
    {
        tabsRoot.SetActive(true);
        if ( currentScroller != null )
        {
            Destroy(currentScroller.gameObject);
        }

        // Clearing the field lets the next tab switch skip destroying a scroller.
        currentScroller = null;
        titleText.OnSetText(menuTitle);
        backBtn.gameObject.SetActive(false);
    }

    protected abstract void PopulateScroller(string tabName);
}
