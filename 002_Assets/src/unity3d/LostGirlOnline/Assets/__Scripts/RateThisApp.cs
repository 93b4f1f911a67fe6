using UnityEngine;

public class RateThisApp : MonoBehaviour {
    public static RateThisApp Instance { get; private set; }
    
    /// <summary>
    /// We want to be sure not to pester the user too often
    /// </summary>
    private const int secondsBetweenPesteringForRatings = 2 * 60 * 60;
    private uint timeOfLastPestering;
    private bool isInitialized;
    private string keyForSaving = "RTALastPestered";
    
    void Awake()
    {
		Instance = this;
	}
	
	/// <summary>
	/// In which we're going to beg users to like us.
	/// </summary>
	public void BegForRatings(){
        // The saved time is read from PlayerPrefs only on the first call for this instance.
        if (!isInitialized)
        {
            // without a saved time, the first request comes twenty minutes from now
            timeOfLastPestering = (uint)PlayerPrefs.GetFloat(keyForSaving, TimeManager.Instance.getCurrentServerTime() - secondsBetweenPesteringForRatings + 1200);
            isInitialized = true;
        }
        uint currentTime = TimeManager.Instance.getCurrentServerTime();
        string lastVersionReviewed = PlayerPrefs.GetString("RTALastReviewedVersion");
        string actualVersion = Bootloader.Instance.versionString;

        // check to see if the "Dont show again" button is true
        // - if it is, find the current version string and update RTALastReviewedVersion
        AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject currentActivity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        
        // This reads Android shared preferences file "RTA" in mode 0, so it needs the Android
        // runtime.
        AndroidJavaObject sharedPrefs = currentActivity.Call<AndroidJavaObject>("getSharedPreferences", "RTA", 0);
        bool rtaDontShowAgain = sharedPrefs.Call<bool>("getBoolean", "RTADontShowAgain", false);
        Debug.Log("rtaDontShowAgain = "+rtaDontShowAgain);

        // When the user chose "Dont show again" and this version is not yet recorded, record it as
        // reviewed and clear the flag. A later version can then ask again.
        if(string.IsNullOrEmpty(lastVersionReviewed) || lastVersionReviewed != actualVersion) {
            if(rtaDontShowAgain) {
                lastVersionReviewed = actualVersion;
                PlayerPrefs.SetString("RTALastReviewedVersion", lastVersionReviewed);

                AndroidJavaObject editor = sharedPrefs.Call<AndroidJavaObject> ("edit");
                editor.Call<AndroidJavaObject> ("putBoolean", "RTADontShowAgain", false);
                editor.Call ("apply");

                rtaDontShowAgain = sharedPrefs.Call<bool>("getBoolean", "RTADontShowAgain", false);
                Debug.Log("rtaDontShowAgain = "+rtaDontShowAgain);
            }
        }
        // Asks only when more than 7200 seconds have passed since the last request and the current
        // version is not recorded as reviewed.
        if (currentTime - timeOfLastPestering > secondsBetweenPesteringForRatings
            && lastVersionReviewed != actualVersion)
        {
            var askLateMessage = "Please add YOUR review to the App Store.";
            if(!string.IsNullOrEmpty(lastVersionReviewed)) {
                askLateMessage = "Please add YOUR review of the latest update to the App Store.";
            }
            Debug.Log("Begging for review");
            timeOfLastPestering = currentTime;
            // The time is saved before the dialog opens, so the next two hours are quiet whatever
            // the user picks.
            PlayerPrefs.SetFloat(keyForSaving, timeOfLastPestering);
            EtceteraAndroid.askForReviewNow("Do you like Lost Girl?",askLateMessage, false);
        }
	}
}
