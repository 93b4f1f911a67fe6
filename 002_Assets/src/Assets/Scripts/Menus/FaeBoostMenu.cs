/*
 * Popup offering an energy boost. The timer counts down the boost time left, and OnTimeExpired
 * destroys the popup. The price shown is the gem cost of the "Energy Booster" item, if it has one.
 */
using UnityEngine;

public class FaeBoostMenu : MonoBehaviour {

    public GameTimer timer;
    public TextProcessor price;

    void Awake()
    {
        Debug.Log("Timeleft: " + FaeBoostManager.Instance.GetTimeLeft());
        timer.SetGameTime(FaeBoostManager.Instance.GetTimeLeft(), gameObject, 0);
        timer.StartClock();
        if (price != null)
        {
            Item myItem = DefinitionLoader.Instance.GetItem("Energy Booster", true);
            if (myItem != null)
            {
                if (myItem.gemCost != null)
                {
                    price.OnSetText(myItem.gemCost.Value.ToString());
                }

            }
        }
    }

    void OnGUIButtonClicked(GUIButton b) 
    { 
        if (b.name == "btn_buy") {
            // If the purchase returns false, the popup stays open.
            if (FaeBoostManager.Instance.PurchaseFaeBoost())
            {
                Destroy(this.gameObject);
            }
        } 
        else if (b.name == "btn_close") {
            Destroy(this.gameObject);
        }
    }

    void OnTimeExpired() {
        Destroy(this.gameObject);
    }
}
