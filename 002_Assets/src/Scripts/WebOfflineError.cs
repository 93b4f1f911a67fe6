/*
 * Handles the offline error screen's buttons: retry restarts tutorial-driven loading, and any
 * other button quits the application.
 */
using UnityEngine;

public class WebOfflineError : MonoBehaviour 
{
    private void OnGUIButtonClicked(GUIButton b)
    {
        MenuButtonClickSound.playButtonSound();
        {
            if (b.name == "btn_retry")
            {
                Bootloader.Instance.DoTutorialDrivenLoading();
            }
            else
            {
                Application.Quit();
            }
        }
    }
}
