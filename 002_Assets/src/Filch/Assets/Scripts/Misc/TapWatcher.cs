using UnityEngine;
using System;
using System.Collections.Generic;
using VELTAVIK;

/// <summary>
/// Tap state is static and shared, but Start resets it, so a new instance drops any taps already
/// pending.
/// </summary>
public class TapWatcher : MonoBehaviour {
    private const int LEFT_MOUSE_BUTTON = 0; // Left mouse button. Used to check mouse touch event
	private static int tapCounter; // Keeps track of the number of completed taps
	private static bool isActive; // Marks whether taps are being tracked
	private static List<Tap> currentTapsList; // List of currently active taps
	private static List<String> allTapsList; // Stores string conversion of taps
	private bool mouseDown; // Marks whether the player's mouse is being compressed
	private DateTime lastTouch; // The last time that the player interacted with the game
	private DateTime idleStartTime; // The time when the player last went idle
	private bool isIdle; // Tracks whether the player has been inactive for over 30 seconds
	
	// Use this for initialization
	void Start () {
        mouseDown = Input.GetMouseButtonDown(LEFT_MOUSE_BUTTON);
        currentTapsList = new List<Tap>();
        allTapsList = new List<String>();
		lastTouch = DateTime.Now;
		isIdle = false;
		isActive = false;
		tapCounter = 0;
    }
	
	private void OnVeltavikInit() {
        UnityVeltavikPlugin.TrackObject(this);
    }
	
	/// <summary>
	/// Resuming resets lastTouch so time spent paused does not count toward the 30 second idle
	/// threshold. Pausing reports any open idle period first.
	/// </summary>
	public void OnApplicationPause( bool pause ) {
		// Reset the player idleness on resume, report a pending idle period on pause
		if (!pause) {
			lastTouch = DateTime.Now;
		}else {
			playerReturned();
		}
	}
	
	public void OnApplicationQuit() {
		playerReturned();
	}
	
	// Update is called once per frame
	private void Update () {
		Touch t;
		foreach (Touch touch in Input.touches) {
			t = touch;
			
			// Begin tracking taps for valid beginning taps
			if (t.phase == TouchPhase.Began) {
				// Taps are recorded only between startTapWatcher and endTapWatcher. Every begin or
				// end touch still counts as activity.
				if (isActive) {
					currentTapsList.Add(new Tap(t.fingerId, t.position.x, t.position.y));
				}
				
				// Player is not idle, reset counter
				lastTouch = DateTime.Now;
				playerReturned();
				
			// Stop tracking taps for valid ending taps
			} else if (t.phase == TouchPhase.Ended) {
				if (isActive) {
					// Tap completed
					Tap tap = currentTapsList.Find(delegate(Tap tap2) {
						return tap2.getID() == t.fingerId; });
					if (tap != null) {
						tap.TapCompleted(t.position.x, t.position.y);
						allTapsList.Add(tap.ToString());
						currentTapsList.Remove(tap);
						tapCounter++;
					}
				}
				
				// Player is not idle, reset counter
				lastTouch = DateTime.Now;
				playerReturned();
			
			// Stop tracking taps for valid canceled taps
			} else if (t.phase == TouchPhase.Canceled) {
				// Tap was canceled, remove the tap from the lists
				if (isActive) {
					// When no tap matches, Find returns null and Remove(null) just returns false.
					currentTapsList.Remove(currentTapsList.Find(delegate(Tap tap) {
						return tap.getID() == t.fingerId; }));
				}
			}
		}
		
		// If player goes idle, notify the server of when the player left
		if (!isIdle) {
			// Idle is reported once per idle period. isIdle blocks repeats until playerReturned
			// runs on a touch, pause or quit.
			if ((DateTime.Now - lastTouch).TotalSeconds >= 30) {
				isIdle = true;
				idleStartTime = DateTime.Now;
				UnityVeltavikPlugin.SendGeneralEvent("player_idle", null, null);
				// This timed event stays open until playerReturned ends it.
				FlurryAndroid.logEvent("player_idle", FlurryDictionaryCreator.createFlurryDictionary(),true);
				Debug.Log("Player went idle");
			}
		}
	}
	
	
	/*********************
	  HELPER METHODS
	**********************/
	
	// Push the player return notification to the server and end the idle flurry event
	private void playerReturned() {
		// Only report idle time if a player went idle
		if (isIdle) {
			isIdle = false;
			// Notify the server that the player went idle and is no longer idle
			String gameEvent = "player_returned";
			Dictionary<String, object> properties = new Dictionary<String, object>();
			// TimeSpan text, for example "00:00:45.1234567" for about 45 seconds idle.
			properties.Add("idlePeriod", DateTime.Now.Subtract(idleStartTime).ToString());
			UnityVeltavikPlugin.SendGeneralEvent(gameEvent, properties);
			FlurryAndroid.endTimedEvent("player_idle");
			Debug.Log("Player returned, idlePeriod: " + DateTime.Now.Subtract(idleStartTime).ToString());
		}
	}
	
	/********************
	  PUBLIC METHODS
	********************/
	
    // Starts tap watcher on this game segment
    public static void startTapWatcher() {
		// Starting resets only the counter. The tap lists are cleared only by endTapWatcher.
		tapCounter = 0;
		isActive = true;
    }

    // End the tap watcher and clear any outstanding data
    public static void endTapWatcher() {
        Debug.Log("sent taps, batch size:" + tapCounter);
        allTapsList.Clear();
        currentTapsList.Clear();
        isActive = false;
        tapCounter = 0;
    }
	
	
	/*******************
	  GETTERS/SETTERS
	*******************/
	
	[VELTAVIKData("NumberOfTaps", false, "*")]
	public static int getNumberOfTaps() {
		// Completed taps since the last start or end call.
		return tapCounter;
	}
}

/*******************
  TAP CLASS
*******************/
public class Tap {
	// Holding variables for tap's vitals
	private int tapID;
	private float startXLocation;
	private float startYLocation;
	private DateTime startTime;
	private float endXLocation;
	private float endYLocation;
	private DateTime endTime;
	
	
	/********************
	  CONSTRUCTOR
	********************/
	
	public Tap(int tapID, float startXLocation, float startYLocation) {
		this.tapID = tapID;
		
		// normalize input x, y values
		this.startXLocation = (startXLocation - Screen.width/2f)/(Screen.width/2f);
		this.startYLocation = (startYLocation - Screen.height/2f)/(Screen.height/2f);
		
		this.startTime = DateTime.Now;
	}
	
	public void TapCompleted(float endXLocation, float endYLocation) {
		// normalize input x,y values
		this.endXLocation = (endXLocation - Screen.width/2f)/(Screen.width/2f);
		this.endYLocation = (endYLocation - Screen.height/2f)/(Screen.height/2f);
		// Until this runs, the end fields hold their defaults: zero and DateTime.MinValue.
		this.endTime = DateTime.Now;
    }
	
	
	/*****************
	  HELPER METHODS
	*****************/
	
	// Returns a string with the tap's field strings
	public override string ToString() {
		return (String.Concat("TapID:", tapID, " startX:", startXLocation, " startY:", 
			startYLocation, " endX:", endXLocation, " endY:", endYLocation, "\nStartTime:", 
			startTime.ToString(), "\nEndTime:", endTime.ToString()));
	}
	
	
	/*****************
	  GETTERS/SETTERS
	*****************/
	
	public int getID() {
		return this.tapID;
	}
}
