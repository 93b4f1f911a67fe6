/*
 * Dialog that posts a message to the Facebook wall and grants one gem when the post completes. The
 * message comes from input field change events, or from the field's visible text if no change was
 * reported.
 */
using UnityEngine;

public class FacebookMenu : MonoBehaviour {

    private string messageToSend = string.Empty;
    private InputField inputField;

    private void Awake()
    {
        inputField = this.GetComponentInChildren<InputField>();
    }

    public void updateMessageString(string s) {
        messageToSend = s;
        inputField.setText(s);
    }

    public void OnInputFieldChanged(InputField s) {
        messageToSend = s.actualString;
    }
		
    #region GUIButton
    private void OnGUIButtonClicked(GUIButton b) {
        switch (b.name) {
        case "cancel_btn":
                MenuButtonClickSound.playButtonSound();
                Destroy(this.gameObject);
                break;
        case "send_btn":
                MenuButtonClickSound.playButtonSound();
                // If no change event filled messageToSend, the visible text is used; an empty
                // field sends nothing.
                if (messageToSend != string.Empty)
                {
                    sendFacebookMessage();
                }
                else if(inputField.textMesh.text.Length > 0)
                {
                    messageToSend = inputField.textMesh.text;
                    sendFacebookMessage();
                }
                break;
        }
    }
    #endregion

    #region private methods
    private void sendFacebookMessage() {
        // Set to null first so the lambda can refer to itself. It unsubscribes when it runs, so
        // each post grants its gem only once.
        System.Action onPostComplete = null; //got to nill it to use it in a anonymous func
        onPostComplete = () =>
        {
            SocialNetworking.FacebookMgr.onWallPostDidComplete -= onPostComplete; //unsubscribe to this action immediately after its done
            PlayerManager.Instance.Gems++;
        };
        SocialNetworking.FacebookMgr.onWallPostDidComplete += onPostComplete;
        SocialNetworking.FacebookMgr.PostMessage(messageToSend, null);
        // The menu closes at once; the completion handler stays subscribed on FacebookMgr, not on
        // this object.
        Destroy(this.gameObject);
    }
    #endregion
}
