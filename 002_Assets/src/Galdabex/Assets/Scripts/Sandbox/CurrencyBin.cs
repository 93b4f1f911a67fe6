using UnityEngine;

public class CurrencyBin : MonoBehaviour {
    
    public GUIButton binButton;

    /// <summary>
    /// Each press of binButton opens another BuyMenu; other buttons are ignored.
    /// </summary>
    public void OnGUIButtonPressed(GUIButton b){
        //if the button that we clicked was this button, then open the buy menu
        if(b.Equals(binButton)){
            GameObject.Instantiate(Resources.Load("Menus/BuyMenu/BuyMenu"));
        }
    }   

    
}
