/*
 * Runs a safe-cracking minigame. Awake generates a random combination, requests the game HUD and
 * starts analytics tracking; OnSceneLoaded then starts the HUD timer. Each frame, Update maps the
 * dial angle to a value from 0 to 10 and fades the red, yellow and green lights by how close it is
 * to the current target digit. It enables the confirm button only in a narrow window and keeps the
 * dial coasting after release. Confirming appends the target digit, and a full match calls Win; a
 * timeout calls OnTimeExpired. Both paths report through SafeCrackingOver. Tutorial coroutines
 * briefly freeze the dial while their prompts appear.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SafeCracking : MonoBehaviour
{
	public TextProcessor displayPad;

	public GameObject greenLight;

	public GameObject yellowLight;

	public GameObject redLight;

	public Transform dialTransform;

	/// <summary>
	/// Digits confirmed so far, compared with solutionStr after each button press.
	/// </summary>
	private string combination;

	/// <summary>
	/// Public, but GenerateSolution in Awake replaces whatever it held.
	/// </summary>
	public int[] solution;

	private string solutionStr;

	/// <summary>
	/// Position in solution of the digit currently being sought.
	/// </summary>
	private int index;

	private bool done;

	/// <summary>
	/// While set, Update pins the dial to freezePos, the last angle recorded before freezing.
	/// </summary>
	private bool freeze;

	private Vector3 freezePos;

	private Material redMat;

	private Material yellowMat;

	private Material greenMat;

	/// <summary>
	/// Dial speed in degrees per second, measured while held and used to coast after release.
	/// </summary>
	private float momentum;

	private float prevRot;

	private bool currentlyInSafeCracking;

	public Animation dialAnim;

	public Animation scopeAnim;

	public Animation keypadAnim;

	public GUIButton confirmButton;

	private GUIKnobControl knobControl;

	/// <summary>
	/// Set in Awake, so Instance returns the most recently awakened safe.
	/// </summary>
	private static SafeCracking _instance;

	private Location myLocation;

	public int comboLength = 3;

	public float timeLimit = 10f;

	public static SafeCracking Instance
	{
		get
		{
			return _instance;
		}
	}

	private void Awake()
	{
		_instance = this;
		myLocation = DefinitionLoader.Instance.GetLocation(Application.loadedLevelName);
		SceneManager.Instance.OnRequestHUDLoad(SceneManager.HUDType.GameHUD);
		index = 0;
		combination = string.Empty;
		done = false;
		knobControl = dialTransform.GetComponent<GUIKnobControl>();
		displayPad.OnSetText(string.Empty);
		GenerateSolution();
		Dictionary<string, string> sessionParams = FlurryDictionaryCreator.createFlurryDictionary();
		sessionParams.Add("Area.fullName", myLocation.GetFullName());
		TapWatcher.startTapWatcher();
		UnityVeltavikPlugin.SendGeneralEvent("breach_started", new object[] { myLocation }, null);
		FlurryAndroid.logEvent("breach_session", sessionParams, true);
		currentlyInSafeCracking = true;
		redMat = redLight.renderer.material;
		yellowMat = yellowLight.renderer.material;
		greenMat = greenLight.renderer.material;
	}

	private void OnSceneLoaded()
	{
		// The current level's time limit; a value of 0 or less starts no timer.
		timeLimit = myLocation.timesAvailable[myLocation.CurrentLevel];
		if (HUDBase.Instance != null && HUDBase.Instance is GameHUD && timeLimit > 0f)
		{
			(HUDBase.Instance as GameHUD).StartGameTimer(timeLimit, gameObject);
			HUDBase.Instance.canScrollCamera = false;
			Debug.Log("No scrolling for you!");
		}
	}

	private void OnSceneFadedIn()
	{
		keypadAnim.Play();
		dialAnim.Play();
		scopeAnim.Play();
		if (TutorialManager.Instance.CurrentTutorialStep == TutorialStep.TwentyThirdSafeDial)
		{
			StartCoroutine(DialTutorial());
		}
		// The <= checks also start these coroutines for earlier steps; each then waits until its
		// own step is reached.
		if (TutorialManager.Instance.CurrentTutorialStep <= TutorialStep.TwentyThirdSafeLight)
		{
			StartCoroutine(LightTutorial());
		}
		if (TutorialManager.Instance.CurrentTutorialStep <= TutorialStep.TwentyThirdSafeButton)
		{
			StartCoroutine(ButtonTutorial());
		}
	}

	private IEnumerator DialTutorial()
	{
		while (dialAnim.isPlaying)
		{
			yield return new WaitForEndOfFrame();
		}
		TutorialManager.Instance.OnSpawnTutorialNoSpotlight(new Vector3(175f, -125f, 0f), "In order to crack this safe, you'll need to use your safe-cracking tool to figure out the code. Press your finger on the dial and rotate around to turn the dial.", true, "Trick", OneOffTutorials.NoOneOffTutorial);
	}

	private IEnumerator LightTutorial()
	{
		// Waits for the light step and for the green light to be partly visible, meaning the dial
		// is near the target digit.
		while (TutorialManager.Instance.CurrentTutorialStep != TutorialStep.TwentyThirdSafeLight || greenMat.color.a == 0f)
		{
			yield return new WaitForEndOfFrame();
		}
		// Stops coasting and knob input so the dial stays still under the prompt; control returns
		// after 0.2 s.
		freeze = true;
		momentum = 0f;
		knobControl.endKnobChange();
		knobControl.enabled = false;
		TutorialManager.Instance.OnSpawnTutorial(greenLight.transform.position, new Vector3(1.75f, 1f, 0f), 0f, 20f, new Vector3(200f, 390f, 1000f), "For each digit in the code, when the dial gets close to the correct digit, this light will start to change from red to yellow then green.", true, true, false, OneOffTutorials.NoOneOffTutorial, "Trick");
		yield return new WaitForSeconds(0.2f);
		freeze = false;
		knobControl.enabled = true;
	}

	private IEnumerator ButtonTutorial()
	{
		// Waits for the button step and for the confirm button to be enabled, meaning the dial is
		// on the digit.
		while (TutorialManager.Instance.CurrentTutorialStep != TutorialStep.TwentyThirdSafeButton || confirmButton.isDisabled())
		{
			yield return new WaitForEndOfFrame();
		}
		freeze = true;
		knobControl.endKnobChange();
		knobControl.enabled = false;
		momentum = 0f;
		TutorialManager.Instance.OnSpawnTutorial(confirmButton.transform.position, new Vector3(1.5f, 1f, 0f), 0f, 20f, new Vector3(200f, 390f, 1000f), "When you get the dial to just the right spot, the light will be full green and you can lock in this digit of the code.", true, false, false, OneOffTutorials.NoOneOffTutorial, "Trick");
		yield return new WaitForSeconds(0.2f);
		freeze = false;
		knobControl.enabled = true;
	}

	/// <summary>
	/// Digits range from 1 to 9, because the integer Random.Range excludes its maximum. No two
	/// adjacent digits are equal, so 3,7,3 is possible but 3,3,7 is not.
	/// </summary>
	private void GenerateSolution()
	{
		solution = new int[comboLength];
		solutionStr = string.Empty;
		for (int i = 0; i < comboLength; i++)
		{
			do
			{
				solution[i] = Random.Range(1, 10);
			}
			while (i > 0 && solution[i] == solution[i - 1]);
			solutionStr += solution[i].ToString();
		}
	}

	private void Update()
	{
		if (done)
		{
			return;
		}
		if (freeze)
		{
			dialTransform.localEulerAngles = freezePos;
			return;
		}
		freezePos = dialTransform.localEulerAngles;
		// 36 degrees per unit maps one turn to 0–10; 108 degrees gives 3.
		float dialValue = dialTransform.localEulerAngles.z / 36f;
		Color color;
		// Window of ±0.5 around the digit, with bounds taken modulo 10. For digit 3 the bounds are
		// 3.5 and 12.5 % 10 = 2.5.
		if (dialValue < (solution[index] + 0.5f) % 10f && dialValue > (solution[index] + 9.5f) % 10f)
		{
			color = yellowMat.color;
			// With d the distance to the digit (0 to 0.5), yellow alpha is 0 at d = 0, 1 at d =
			// 0.25 and 0 again at d = 0.5.
			color.a = Mathf.Abs(0.25f - Mathf.Abs(0.25f - Mathf.Abs(solution[index] - dialValue))) * 4f;
			yellowMat.color = color;
		}
		else
		{
			color = yellowMat.color;
			color.a = 0f;
			yellowMat.color = color;
		}
		// In the inner ±0.25 window, green alpha is (0.25 - d) × 4 and yellow is 1 - 0.333 ×
		// green; d = 0.1 gives green 0.6 and yellow 0.8. Red is hidden inside the window and fully
		// shown outside it.
		if (dialValue < (solution[index] + 0.25f) % 10f && dialValue > (solution[index] + 9.75f) % 10f)
		{
			color = greenMat.color;
			color.a = Mathf.Abs(0.25f - Mathf.Abs(solution[index] - dialValue)) * 4f;
			greenMat.color = color;
			color = yellowMat.color;
			color.a = 1f - 0.333f * greenMat.color.a;
			yellowMat.color = color;
			color = redMat.color;
			color.a = 0f;
			redMat.color = color;
		}
		else
		{
			color = greenMat.color;
			color.a = 0f;
			greenMat.color = color;
			color = redMat.color;
			color.a = 1f;
			redMat.color = color;
		}
		// The button is enabled only within ±0.03 of the digit, about ±1.08 degrees, and disabled
		// again outside that range.
		if (confirmButton.disabled && dialValue < (solution[index] + 0.03f) % 10f && dialValue > (solution[index] + 9.97f) % 10f)
		{
			confirmButton.enable();
		}
		else if (confirmButton.enabled)
		{
			if (dialValue > (solution[index] + 0.03f) % 10f || dialValue < (solution[index] + 9.97f) % 10f)
			{
				confirmButton.disable();
			}
		}
		// The Euler z angle wraps between 360 and 0. Shifting prevRot by 360 keeps the difference
		// small: previous 359 and current 1 becomes -1 against 1, a difference of 2.
		float rotDelta = Mathf.Abs(dialTransform.localEulerAngles.z - prevRot);
		if (rotDelta > 200f)
		{
			prevRot = prevRot > 180f ? prevRot - 360f : prevRot + 360f;
		}
		// While held, momentum is the rotation this frame divided by frame time. After release it
		// eases toward 0 at a rate of 5 × deltaTime and keeps turning the dial until it drops to 1
		// degree per second or less.
		if (Input.GetMouseButton(0))
		{
			momentum = (dialTransform.localEulerAngles.z - prevRot) / Time.deltaTime;
			prevRot = dialTransform.localEulerAngles.z;
		}
		else if (Mathf.Abs(momentum) > 1f)
		{
			momentum = Mathf.Lerp(momentum, 0f, Time.deltaTime * 5f);
			dialTransform.localEulerAngles = new Vector3(0f, 0f, dialTransform.localEulerAngles.z + momentum * Time.deltaTime);
		}
		else
		{
			momentum = 0f;
		}
	}

	private void OnGUIButtonPressed(GUIButton b)
	{
		// Checked before done, so the close button still works after a win.
		if (b.name == "btn_X")
		{
			Destroy(gameObject);
			return;
		}
		if (done)
		{
			return;
		}
		if (b.name == "btn_Confirm")
		{
			TutorialManager.Instance.OnClearTutorial();
			// Appends the target digit, not the dial reading; the button can only be pressed while
			// the dial is on that digit.
			combination += solution[index].ToString();
			displayPad.OnSetText(combination);
			// Clamped so index never passes the last digit.
			index = Mathf.Min(index + 1, comboLength - 1);
		}
		if (combination == solutionStr)
		{
			Win();
		}
	}

	public void Win()
	{
		done = true;
		(HUDBase.Instance as GameHUD).TimerEndGame();
		SafeCrackingOver("true");
		StartCoroutine("AnimateWin");
	}

	/// <summary>
	/// After 1 s, plays the dial and scope animations backwards from their ends and waits for the
	/// longer one. It then opens the end menu with the quest items found here, grants this
	/// location's breach item and hides the minigame.
	/// </summary>
	private IEnumerator AnimateWin()
	{
		yield return new WaitForSeconds(1f);
		dialAnim.Play();
		dialAnim[dialAnim.clip.name].speed = -1f;
		dialAnim[dialAnim.clip.name].time = dialAnim.clip.length;
		scopeAnim.Play();
		scopeAnim[scopeAnim.clip.name].speed = -1f;
		scopeAnim[scopeAnim.clip.name].time = scopeAnim.clip.length;
		yield return new WaitForSeconds(Mathf.Max(scopeAnim.clip.length, dialAnim.clip.length));
		EndGameMenuFS success = (Instantiate(Resources.Load("Menus/EndGameMenuFS") as GameObject) as GameObject).GetComponent<EndGameMenuFS>();
		List<Item> itemsFound = QuestManager.Instance.GetQuestItemsFoundInLocation(myLocation);
		success.OnSuccess(myLocation, "You have cracked the safe!", itemsFound, string.Empty);
		InventoryManager.Instance.AddItem(DefinitionLoader.Instance.GetBreachByLocation(myLocation).id, 1);
		gameObject.SetActiveRecursively(false);
	}

	public void OnTimeExpired()
	{
		EndGameMenuFS endMenu = (Instantiate(Resources.Load("Menus/EndGameMenuFS") as GameObject) as GameObject).GetComponent<EndGameMenuFS>();
		endMenu.OnFailure(myLocation, "You could not crack the safe in time!", 0);
		SafeCrackingOver("false");
	}

	/// <summary>
	/// success is passed as the text "true" or "false"; the remaining time is added only when a HUD
	/// exists.
	/// </summary>
	public void SafeCrackingOver(string success)
	{
		Dictionary<string, string> flurryParams = FlurryDictionaryCreator.createFlurryDictionary();
		flurryParams.Add("success", success);
		if (HUDBase.Instance != null)
		{
			float remainingTime = (HUDBase.Instance as GameHUD).getRemainingTime();
			flurryParams.Add("RemainingTime", remainingTime.ToString());
		}
		Dictionary<string, object> eventParams = new Dictionary<string, object>();
		eventParams.Add("success", success);
		UnityVeltavikPlugin.SendGeneralEvent("breach_ended", new object[] { myLocation }, eventParams);
		TapWatcher.endTapWatcher();
		FlurryAndroid.endTimedEvent("breach_session");
		currentlyInSafeCracking = false;
		Debug.Log("safeCracking is over, Successful: " + success);
	}

	public bool CurrentlyInSafeCracking()
	{
		return currentlyInSafeCracking;
	}
}
