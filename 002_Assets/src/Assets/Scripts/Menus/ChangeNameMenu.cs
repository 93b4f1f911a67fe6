using UnityEngine;
using System;

public class ChangeNameMenu : MonoBehaviour {

    public TextMesh nameText;
    public TextMesh gemCostText;
    public GUIButton nameChangeButton;
    string originalName;
    Color textColor = Color.black;

    private void Awake()
    {
        // Hidden until the entry is non-empty and differs from the current name.
        nameChangeButton.gameObject.SetActiveRecursively(false);
        originalName = PlayerManager.Instance.Username;
        gemCostText.text = PlayerManager.Instance.costToChangeName.ToString();
    }

    private void OnInputFieldComplete(InputField field)
    {
        nameChangeButton.gameObject.SetActiveRecursively(nameText.text != originalName && nameText.text != string.Empty);
    }

    private void OnGUIButtonClicked(GUIButton b)
    {
        if (b.name == "btn_close" || b.name == "btn_stay")
        {
            MenuButtonClickSound.playButtonSound();
            Destroy(this.gameObject);
        }
        else if (b.name == "btn_nameChange")
        {
            MenuButtonClickSound.playButtonSound();
            // The local check runs first. Only names that pass are sent to the server filter,
            // whose answer arrives in OnSuccess.
            if (ValidateNameEntry(nameText.text))
            {
                WebRequestManager.Instance.CheckNameAgainstFilter(nameText.text, OnSuccess, OnFailure);
            }
            //do not destoy, let the player see the invalid name
            else
            {
                DisplayInvalidName();
            }
        }
        else if (b.name == "text_nameValue" && null != nameText && textColor != Color.black)
        {
            //if the color was set to something besides the normal black, then reset to black.
            nameText.renderer.material.SetColor("_Color", textColor);
        } 
    }

    //Receives the validated name from the server.
    private void OnSuccess(NameChangeResponse response)
    {
        Debug.Log("Change Name response received Approved = " + response.approved);
        if (response.approved)
        {
            // Gems are charged only after the server approves the name. Without enough gems, the
            // buy menu opens and this menu stays open.
            if (PlayerManager.Instance.Gems >= PlayerManager.Instance.costToChangeName)
            {
                PlayerManager.Instance.Gems -= PlayerManager.Instance.costToChangeName;
                PlayerManager.Instance.Username = response.name;
                Destroy(this.gameObject);
            }
            else
            {
                Instantiate(Resources.Load("Menus/BuyMenu/BuyMenu"));
            }
            
        }
        else
        {
            Debug.LogError("Name Change Rejected! Reason : " + response.reason);
            DisplayInvalidName();
        }
    }

    //displays invalid name
    private void DisplayInvalidName()
    {
        //only set the text color if it is not already red
        if (Color.red != nameText.renderer.material.GetColor("_Color"))
        {
            textColor = nameText.renderer.material.GetColor("_Color");
        }
        nameText.renderer.material.SetColor("_Color", Color.red);
    }

    private void OnFailure(string error)
    {
        //All invalid response values are handled by OnSuccess.
    }

    /// <summary>
    /// Rejects blank or whitespace-only names and anything other than letters, digits and spaces.
    /// char.IsLetterOrDigit also accepts non-Latin letters. CanUseName gives the final answer.
    /// </summary>
    private bool ValidateNameEntry(string name)
    {
        // check for empty name
        if(name.Trim() == string.Empty)
        {
            return false;
        }

        // scan the sting for invalid chars
        for(int i = 0;i < name.Length;i++)
        {
                char currChar = name[i];
               
                // must be alpha numeric or space
                if(!char.IsLetterOrDigit(currChar) && currChar != ' ')
                {
                    return false;
                }
        }

        // check for duplicate
        // do not allow player to use their own name
        return CharacterManager.Instance.CanUseName(name);
    }
}
