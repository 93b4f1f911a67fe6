/*
 * Opens a menu when this ally's button is clicked: a recruit menu for unhired allies, a refresh
 * menu for hired idle ones, or an active-ally menu for hired active ones. Each menu gets the same
 * lounge background.
 */
using UnityEngine;
using LitJson;

public class AllyController : MonoBehaviour 
{
    public Ally myAlly { get; private set; }

    public void Initialize(Ally ally)
    {
        // Initialize must run before any click, because the click handler reads myAlly without a
        // null check.
        myAlly = ally;
        if (myAlly.config != null)
        {
            // A null config leaves the model's current appearance as it is.
            GetComponent<CharacterModel>().SetConfiguration(myAlly.config);
        }
    }

    private void OnGUIButtonClicked(GUIButton b)
    {
        GameObject overlay;
        if (AllyManager.Instance.IsAllyHired(myAlly))
        {
            if (!myAlly.IsActive)
            {
                overlay = Instantiate(Resources.Load("Menus/RefreshAllyMenu") as GameObject) as GameObject;
                RefreshAllyMenu menu = overlay.GetComponent<RefreshAllyMenu>();
                menu.OnShowIdleAlly(myAlly);
                menu.LoadBackground("Dal Riata-Lounge");
            }
            else
            {
                GameObject overlay2 = Instantiate(Resources.Load("Menus/ActiveAllyMenu")) as GameObject;
                ActiveAllyMenu menu = overlay2.GetComponent<ActiveAllyMenu>();
                menu.OnShowActiveAlly(myAlly);
                menu.LoadBackground("Dal Riata-Lounge");
            }
        }
        else
        {
            overlay = Instantiate(Resources.Load("Menus/RecruitAllyMenu") as GameObject) as GameObject;
            RecruitAllyMenu menu = overlay.GetComponent<RecruitAllyMenu>();            
            menu.FillAllyScreen(myAlly);         
            menu.LoadBackground("Dal Riata-Lounge");
        }
    }
}
