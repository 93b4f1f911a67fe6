using UnityEngine;
using System.Collections.Generic;
using System;
using VELTAVIK;

/// <summary>
/// Our conversation system is more complex than just strings.  They are actually commands such as:
/// goOption_X where X is some number
/// 
/// When the answer a command, they usually execute a function.  The function returns and then
/// we have to execute some other function to update with the text from the appropriate response option
/// </summary>
public class ConversationSystem : MonoBehaviour {

    /// <summary>
    /// A show command is the prefix followed by a step number, e.g. "goOption_3" shows step 3.
    /// INTIIAL_OPTION opens the conversation and is not counted as a player choice.
    /// </summary>
    private const string SHOW_OPTION_COMMAND = "goOption_";
    private const string CLOSE_COMMAND = "completeQuestion";
    private const string INTIIAL_OPTION = SHOW_OPTION_COMMAND + "1";

    private Questioning currentQuestioning;

    public Transform characterMount;
	public Transform bgMount;
	public GameObject responseBox;
	public GameObject characterName;
    public Transform responseObjectGroupTransform;
    public List<GameObject> responseObjects;
    public GameObject tooExpensiveBox;
    public AmbiencePlayer soundObject;

    private TextProcessor charNameTextProcessor;
    private TextProcessor responseBoxTextProcessor;

    private List<ConversationSystemResponseOption> responseOptions;
    private List<Transform> responseOptionTransforms;

    public float spaceBetweenOptions = 10f;

    private Expression currentExpression = Expression.Default;

    private System.DateTime questioningStartTime;
    private System.DateTime questioningEndTime;

    [VELTAVIKData]
    private bool success;

    [VELTAVIKData]
    private int numberOfChoicesChosen;
    
    private bool canBuyBribeInstantlyLastResult = true;

    private BaseCharacter currentChar;

    public Questioning CurrentQuestioning {
        get { return currentQuestioning; }
    }

    public void Initialize(string questioningName) {
        Initialize(DefinitionLoader.Instance.GetQuestioning(questioningName));
    }

    /// <summary>
    /// The response options must be built before HandleResponse(INTIIAL_OPTION) at the end, because
    /// goToOption fills them.
    /// </summary>
    public void Initialize(Questioning q) {
        currentQuestioning = q;
        GameObject prefab = Resources.Load("Backgrounds/Prefabs/" + q.location) as GameObject;
        // A location with no background prefab leaves bgMount empty.
        if (prefab != null) {
            GameObject instance = Instantiate(prefab) as GameObject; 
            instance.transform.parent = bgMount;
            instance.transform.localPosition = Vector3.zero;
        }

        charNameTextProcessor = characterName.GetComponent<TextProcessor>();
        responseBoxTextProcessor = responseBox.GetComponent<TextProcessor>();

        responseOptions = new List<ConversationSystemResponseOption>();
        responseOptionTransforms = new List<Transform>();
        // responseOptions, responseOptionTransforms and responseObjects share indices, and
        // goToOption relies on that.
        for (int i = 0; i < responseObjects.Count; i++) {
            responseOptions.Add(responseObjects[i].GetComponent<ConversationSystemResponseOption>());
            responseOptions[i].Initialize(this);
            responseOptionTransforms.Add(responseObjects[i].transform);
        }

        // Load up the music for the questioning
        string pathToMusicFile = "Music/" + currentQuestioning.musicTrack;
		AudioClip q_Music = Resources.Load(pathToMusicFile) as AudioClip;

        soundObject.backgroundMusic = q_Music; 
        soundObject.Play();

        // Logging
        Dictionary<string, string> dict = FlurryDictionaryCreator.createFlurryDictionary();
        dict.Add("Questioning.character", q.character);
        
        UnityVeltavikPlugin.TrackObject(q);
        UnityVeltavikPlugin.SendGeneralEvent("questioning_started", null, null);
        FlurryAndroid.logEvent("questioning_session", dict, true);

        // The counters are reset before the opening step so that step is not counted. success
        // stays true unless the stop button is pressed.
        questioningStartTime = System.DateTime.Now;
        success = true;
        numberOfChoicesChosen = 0;
    
        HandleResponse(INTIIAL_OPTION);
    }

    /// <summary>
    /// Handles the response.
    /// </summary>
    /// <param name="selectedOption">Properly formatted response command.  Like "goOption_X", or "completeQuestion"</param>
    public void HandleResponse(ConversationSystemMaster.QuestioningOption selectedOption) {

        // Bribe and reward run before the result command, because that command may close and
        // destroy the conversation.
        if (selectedOption.hasBribe()) {
            payForBribe(selectedOption);
        }

        if (selectedOption.hasReward()) {
            giveReward(selectedOption);
        }

        HandleResponse(selectedOption.result);
    }

    public void HandleResponse(string optionCommand) {
        // Every command except the opening one counts as a choice, including the close command and
        // badly formed ones.
        if (!optionCommand.Equals(INTIIAL_OPTION)) {
            numberOfChoicesChosen++;
        }

        if (optionCommand == CLOSE_COMMAND) {
            // Great, we've finished now, so let's escape the dialog and clean up

            // It's possible for us to not get a reward for having an open questioning, and that
            // means we don't load up a prefab, which means we don't get something that extends
            // a HUDElement which means that this line right here: 
            // rewardExplode.GetComponent<RewardExplosion>().SpawnItemFromCharacter(DefinitionLoader.Instance.GetItem(currentQuestioning.reward, true));
            // just blows up, and our conversation system never destroys itself, thus locking players out forever.  
            // in order to fix that, we're going to see if we an reward, before we give ourselves one.  But we should
            // always add the item to the inventory
            if (currentQuestioning.HasReward()) {
                // During the TenthKenzisPackageBlocker tutorial step the reward item is not added,
                // but the explosion below still plays.
                if(TutorialManager.Instance.CurrentTutorialStep != TutorialStep.TenthKenzisPackageBlocker) {
                     InventoryManager.Instance.AddItem(currentQuestioning.reward, 1);
                }

                InformerController[] ic = FindObjectsOfType(typeof(InformerController)) as InformerController[];

                // One explosion spawns for each informer whose interrogationName matches this
                // questioning. With no match, nothing is spawned.
                foreach (InformerController c in ic) {
                    if (c.interrogationName == currentQuestioning.identifier) {
                        GameObject rewardExplode = Instantiate(Resources.Load("Prefabs/RewardExplode") as GameObject) as GameObject;
                        // Maps the informer from world to screen through the main camera, then
                        // back to world through the HUD camera, so the effect appears over the
                        // informer on the HUD.
                        rewardExplode.transform.position = HUDBase.Instance.HUDCamera.ScreenToWorldPoint(Camera.main.WorldToScreenPoint(c.transform.position));
                        RewardExplosion rex = rewardExplode.GetComponent<RewardExplosion>();
                        rex.SpawnItemFromCharacter(DefinitionLoader.Instance.GetItem(currentQuestioning.reward, true));
                    }
                }
            }

            // The questioning itself is added as an item on every completion, with or without a
            // reward.
            InventoryManager.Instance.AddItem(currentQuestioning.identifier, 1);
            AchievementSystem.Instance.IncrementAchievementBlock(21, 1, 5);
            
            // exitConversation destroys this object, so nothing should run after it.
            exitConversation();
        } else if (optionCommand.StartsWith(SHOW_OPTION_COMMAND)) {
            // Extract the number, and send it to our goToOption function
            string subCommand = optionCommand.Substring(SHOW_OPTION_COMMAND.Length);
            // int.Parse throws on a non-numeric suffix such as "goOption_x".
            int option = int.Parse(subCommand);
            goToOption(option);
        } else {
			Debug.LogError("Conversation Sytem given a bad command: " + optionCommand);
        }
    }

    public void OpenPurchaseBribeBox(QuestioningOption optionToOpenWindowFor) {
    }

    private void exitConversation() {
        // Flurry Meassurements
        Dictionary<string, string> dict = FlurryDictionaryCreator.createFlurryDictionary();
        
        questioningEndTime = System.DateTime.Now;

        /// Making a string out of a TimeSpan Object    
        String timeElapsed;
        TimeSpan deltaT = questioningEndTime.Subtract(questioningStartTime);
        // TimeSpan text, e.g. "00:02:15.5000000" for two minutes fifteen and a half seconds.
        timeElapsed = deltaT.ToString();
        
        dict.Add("QuestioningDuration", timeElapsed);
        dict.Add("success", success.ToString());
        
        Dictionary<string, object> dict2 = new Dictionary<string, object>(); 
        dict2.Add("QuestioningDuration", timeElapsed); 
        UnityVeltavikPlugin.SendGeneralEvent("questioning_ended", new object[] { this }, dict2);
        
        FlurryAndroid.endTimedEvent("questioning_session");
        
        // Fade music, or crossfade to the new one.
        if (AreaMap.Instance != null && AreaMap.Instance.areaSound != null) {
            // Area sound is restored only when an area map and its sound exist.
            AreaMap.Instance.areaSound.Play();
        }
        Destroy(this.gameObject);
    }

    void OnGUIButtonClicked(GUIButton b) {
        if (b.name == "btn_stopQuestion") {
            // Stopping early records the questioning as unsuccessful.
            success = false;
            exitConversation();
        }
    }

    void goToOption(int optionNumber) {
        QuestioningStep newStep = currentQuestioning.questioningSeries[optionNumber];

        if (newStep == null) {
            Debug.LogError("We were requested to show option number: " + optionNumber + " but there isn't a conversation option with that number");
            return;
        }

        // newStep.expression must name an Expression value exactly or Enum.Parse throws.
        Expression newExpression = (Expression)System.Enum.Parse(typeof(Expression), newStep.expression);

        // The character prefab is rebuilt only when the speaker or the expression changes.
        // Otherwise only the response text and the buttons are updated.
        if (currentChar != newStep.myChar || currentExpression != newExpression) {

        // Always load a new character / emotional state.  This allows for us to kill the "bounce" thing.
		foreach (Transform child in characterMount) {
			Destroy(child.gameObject);
		}

			GameObject charInstance = Instantiate(newStep.myChar.GetCharacterEmotion(newExpression)) as GameObject;

        CharacterInfo charInfo = charInstance.GetComponent<CharacterInfo>();
        charInfo.SetNameExplicit(newStep.myChar.displayName);

        // A child named _bg on the character is raised 100 units in local Y.
        if (currentQuestioning != null && charInfo.transform.FindChild("_bg") != null) {
            Debug.Log("Moving up!");
            Vector3 pos = charInfo.transform.FindChild("_bg").transform.localPosition;
            pos.y += 100;
            charInfo.transform.FindChild("_bg").transform.localPosition = pos;
        }

        charInstance.transform.parent = characterMount;
        charInstance.transform.localPosition = Vector3.zero;
        charInstance.transform.localEulerAngles = Vector3.zero;

        // Label is the character's base name in capitals followed by " SAYS".
        charNameTextProcessor.OnSetText(newStep.myChar.GetBaseName().ToUpper() + " SAYS");

            currentChar = newStep.myChar;
            currentExpression = newExpression;
        }

        responseBoxTextProcessor.OnSetText(newStep.response);

        // Hide response buttons.  First we update any response buttons we have.  Then, after, we get rid of any
        // that we don't need.
        for (int i = 0; i < responseOptions.Count; i++) {
            if (newStep.questions.Count > i) {
                // A button shown again after being hidden also needs its GUIButton re-enabled.
                if (!responseObjects[i].activeInHierarchy) {
                    responseObjects[i].SetActive(true);
                    responseObjects[i].GetComponentInChildren<GUIButton>().enable();
                }

                responseOptions[i].UpdateDisplay(newStep.questions[i]);
            } else {
                // There are more response GUI Objects than there are questions that we need, so let's
                // disable the rest
                responseObjects[i].SetActive(false);
            }
        }
    }

    public bool canBuyBribeInstantly(ConversationSystemMaster.QuestioningOption optionToPayFor) {
        canBuyBribeInstantlyLastResult = !canBuyBribeInstantlyLastResult;
        return canBuyBribeInstantlyLastResult;
    }

    public void payForBribe(ConversationSystemMaster.QuestioningOption optionToPayFor) {
    }

    public void instantlyPurchaseBribe(ConversationSystemMaster.QuestioningOption optionToPayFor) {
    }

    public void giveReward(ConversationSystemMaster.QuestioningOption optionToGetRewardFrom) {
 
    }
}
