/*
 * Confirmation popup before a fight that reads the enemy from ApprehensionManager.activeEnemyInfo,
 * which must be set before Start runs. Closing clears that enemy; exploring loads the Apprehension
 * scene only with at least 10 energy, and otherwise opens the energy shop and stays open.
 */
using UnityEngine;

public class FightInfoFiller : MonoBehaviour {

	public TextProcessor title;
	
	void Start () {
		title.OnSetText("You're about to destroy a " + ApprehensionManager.Instance.activeEnemyInfo.myCombatInfo.display_name);
	}

    private void OnGUIButtonClicked(GUIButton b)
    {
        if (b.name == "btn_X" || b.name == "btn_close")
        {
            ApprehensionManager.Instance.activeEnemyInfo = null;
            Destroy(this.gameObject);
        }

        else if (b.name == "btn_explore")
        {
            if (PlayerManager.Instance.CurrentEnergy >= 10)
            {
                SceneManager.Instance.OnLoadScene("Apprehension", true, false, false);
                Destroy(this.gameObject);
            } 

            else
            {
                Instantiate(Resources.Load("Menus/BuyEnergyMenu")  as GameObject);
            }
        }
    }
}
