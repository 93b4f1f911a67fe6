/*
 * Confirmation popup that deletes the character whose IDs Setup stored, through a web request.
 * Success replaces the selectable character list and reloads the character selector scene; failure
 * logs the error and gives GUI control back.
 */
using UnityEngine;

public class RemoveFae : Popup{
	
	private int charID;
	private string accountID;
	private int slotID;
	
	// Use this for initialization

	public void Setup(int character, string account, int slot)
	{	
		charID = character; 
		accountID = account;
		slotID = slot;
	}
	
	private void OnGUIButtonClicked(GUIButton b)
	{
		if(b.name == "btn_close" || b.name == "btn_X")
			Destroy(this.gameObject);
		
		else if(b.name == "btn_use")
		{
			Debug.Log("Character: " + charID + ". Account: " + accountID + ". Slot: " + slotID);
			
			// GUI input stays off while the delete request is pending; both callbacks turn it back
			// on.
			GUIController.Instance.IsActive = false;
	        WebRequestManager.Instance.DeleteCharacter(charID, OnDeleteCharacter, OnDeleteCharacterFailed);
		}
	}


    void OnDeleteCharacter(PlayerResponse playerResp)
    {
        AccountStateManager.Instance.selectableCharacters = playerResp.characters;

        GUIController.Instance.IsActive = true;

        Destroy(this.gameObject);
        SceneManager.Instance.OnLoadScene("CharacterSelector", true);
    }

    void OnDeleteCharacterFailed(string err)
    {
        Debug.LogError("Error trying to delete character: " + err);
        GUIController.Instance.IsActive = true;
    }
}
