using UnityEngine;
using System.Collections;

/// <summary>
/// One row in the current allies list. OnDisplayAlly must run first, since the coroutines and the
/// click handler all read myAlly.
/// </summary>
public class CurrentAllyEntry : MonoBehaviour {

    Ally myAlly;
    public Renderer characterIcon;
    public TextProcessor characterName;
    public TextProcessor bonusAmountText;
    public Renderer bonusTypeIcon;
    public TextProcessor timeLeftText;
    public GameObject refreshButton;
    public GameObject isExpired;
    public GameObject portraitMount;

    public void OnDisplayAlly(Ally ally) {
        myAlly = ally;
        // Expired markers start hidden; displayActiveTimeLeft turns them back on once the ally
        // stops being active.
        refreshButton.SetActiveRecursively(false);
        isExpired.SetActiveRecursively(false);
        characterName.OnSetText(ally.displayName);

        //if powers are not null then they should have a powerId 
        if(ally.power != null) {
            bonusTypeIcon.material.mainTexture = ally.power.GetIcon();
            bonusAmountText.OnSetText("+" + ally.bonusAmount);
        }
        else {
            bonusTypeIcon.material.mainTexture = Resources.Load("BonusIcons/" + ally.bonus.ToString()) as Texture2D;
            bonusAmountText.OnSetText("+" + ally.bonusAmount + "%");
            timeLeftText.OnSetText(AllyManager.Instance.activeAllyTime.ToString());
        }

        
        //now we want to see if this was a fabricated character, or a story character.
        //if it was a story character, then use the thumbnail picture of the character
        //if it was fabricated, then we need to freshly generate an avatar
        if(!ally.isStoryCharacter) {
            // Without a config, characterIcon stays enabled with whatever texture it already had.
            if(ally.config != null)
            {
                GameObject avatar = CharacterManager.GetAvatar(ally.config);
                // World position is set before parenting, so the avatar lands on the mount; scale
                // is reset after parenting.
                avatar.transform.position = portraitMount.transform.position;
                avatar.transform.parent = portraitMount.transform;
                avatar.transform.localScale = Vector3.one;
                characterIcon.enabled = false;
            }
            // Only fabricated allies run the countdowns, so story allies are never removed by this
            // row.
            StartCoroutine(displayActiveTimeLeft());
            StartCoroutine(RemoveOnExpire());
        }else {
            characterIcon.material.mainTexture = ally.GetIcon();
        }        
    }

    /// <summary>
    /// Ticks once a second. On the first inactive tick it shows the expired state, clears the time
    /// text and asks AllyManager to reckon tracking items, then stops.
    /// </summary>
    IEnumerator displayActiveTimeLeft() {
        while(true) {
            if (!myAlly.IsActive) {  
                isExpired.SetActiveRecursively(true);      
                refreshButton.SetActiveRecursively(true);
                timeLeftText.OnSetText(string.Empty);
                AllyManager.Instance.ReckonAllyTrackingItems();               
                break;
            } else {
                timeLeftText.OnSetText(myAlly.getActiveTimeLeft().ToString());
            }
            yield return new WaitForSeconds(1.0f);
        }
    }

    IEnumerator RemoveOnExpire() {
        // Keeps waiting while idle time is zero or more. After the end of the frame it removes the
        // ally from the manager and destroys this row.
        while (myAlly.getIdleTimeLeft().TotalSeconds >= 0) {
            yield return new WaitForSeconds(1.0f);
        }
        yield return new WaitForEndOfFrame();
        AllyManager.Instance.OnRemoveAlly(myAlly);
        Destroy(gameObject);
    }

    public void OnGUIButtonClicked(GUIButton b) {
    
        //if it is in an active state, then show the active state of the ally
        //and if it's in an idle state, then show the contract screen
        
        if(b.name == "btn_use") {
            // With no active time left, btn_use behaves like refreshButton and opens the refresh
            // menu.
            if(myAlly.getActiveTimeLeft().TotalSeconds > 0) {
                showActiveAlly();
            } else {
                refreshAlly();
            }
        } else if(b.name == "refreshButton") {
            refreshAlly();
        }
    }

    void showActiveAlly() {
        GameObject activeMenu = Instantiate(Resources.Load("Menus/ActiveAllyMenu")) as GameObject;
        GameObject loungeBackground = Instantiate(Resources.Load("Backgrounds/Prefabs/Dal Riata-Lounge")) as GameObject;
        loungeBackground.transform.parent = activeMenu.transform;
        //move the lounge back a bit so it's not see through
        loungeBackground.transform.position += new Vector3(0, 0, -500);
        ActiveAllyMenu ama = activeMenu.GetComponent<ActiveAllyMenu>();
        ama.OnShowActiveAlly(myAlly);
    }

    void refreshAlly() {
        GameObject refreshAlly = Instantiate(Resources.Load("Menus/RefreshAllyMenu")) as GameObject;
        GameObject loungeBackground = Instantiate(Resources.Load("Backgrounds/Prefabs/Dal Riata-Lounge")) as GameObject;
        loungeBackground.transform.parent = refreshAlly.transform;
        RefreshAllyMenu ama = refreshAlly.GetComponent<RefreshAllyMenu>();
        ama.OnShowIdleAlly(myAlly);
    }
}               
