using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

//VELTAVIK USAGE: add this using statement
using VELTAVIK;

/// <summary>
/// Script that is responsible for running all of the logic revolving around combat.
/// </summary>
public class CombatManager : MonoBehaviour 
{
	//Whether or not we have finished the combat and need to clean up.
	bool done = false;
	bool paused = false;
	
	public CombatInfo combatInfo;
	
	public GameObject attackPrefab;
	public GameObject defendPrefab;
	
	public Transform[] attackSpawnPoints;
	public Transform[] defendSpawnPoints;
	
	public TextMesh playerHPMesh;
	public TextMesh enemyHPMesh;
	
	public GameObject playerHPBar;
	public GameObject enemyHPBar;
	
	//displayed on the GUI
	string enemyDisplayName = String.Empty;
	
	//Models of the player and enemy
	public CharacterModel playerModel;
	GameObject enemyModel;
	
	public Transform playerMount;
	public Transform enemyMount;
	
	//bool for whether player is back or forward
	bool atBack = true;
	
	//Timer for game and movement
	float time = 0.3f;
	
	//Button for starting a round
	public GUIButton startButton;
	
	//Faepower HUD
	GameObject faePowerHud;
	
	//Animation Components
	Animation enemyAnimation;
	Animation playerAnimation;
	
	float crossFadeTimeLen = 0.3f;
	
	int playerHP;
	int enemyHP;
	
	public float damageMultiplier = 1.0f;
	public float damageReductionModifier = 1.0f;
	public float speed = 1.0f;

	
	//Damage indicator
	GameObject damageIndicator;
	
	public int roundsSpeed;
	
	//Transform variables for hand and feet locations
	Transform playerLeftHand,playerRightHand,enemyLeftHand,enemyRightHand;
	Transform playerLeftFoot,playerRightFoot,enemyLeftFoot,enemyRightFoot;

	//initial values to compare to
	int enemyInitialHP = 0;
	int playerInitialHP = 0;
	
	//the AttackSequence we are currently playing
	AttackSequence myAS;
	
	//VELTAVIK
	[VELTAVIKData]
	List<bool> successfulTaps;

	//VELTAVIK
	System.DateTime startTime;
	bool roundEndEventSent = false;
	
	//Audio
	public AudioClip[] blockSounds;
	public AudioClip[] hitSounds;
	public AudioClip[] maleGruntSounds;
	public AudioClip[] femaleGruntSounds;
	public AudioClip[] slashSounds;
	public AudioClip swishSound;
	public AudioClip fallSound;
	public AudioClip winSound;
	public AmbiencePlayer backgroundMusic;

	//Variables for keeping track to play sounds
	enum Gender {Male,Female}
	Gender playerGender = Gender.Male;
	Gender enemyGender = Gender.Male;

	//VELTAVIK
	[VELTAVIKData]
	bool playerEnergyFellToZero = false;

	//Variables for VELTAVIK
	[VELTAVIKData]
	int playerHitsTaken = 0;
	[VELTAVIKData]
	int attackSequenceCount = 0;
	[VELTAVIKData]
	int attackSequenceIndex;
    List<Item> lootedItems;

	//singleton
	static CombatManager _instance;
	public static CombatManager Instance { get { return _instance; } }
	
	List<AttackPrefab> attackList;
	
	//true if they fail the first attack
	bool failed = false;
	bool lost = false;
	
	BuyEnergyMenu buyEnergyMenu;
	ExitMenu quitMenu;
	bool quitCreated = false;
	
	bool knockedDown = false;
	
	//variable for starting the combat
	public bool start = false;
	
	//true if we should rig the combat to lose
	bool shouldLose = false;
	
	//the fae power effect currently playing
	GameObject currFaeEffect;
	
	//positions for jumping in and back
	Vector3 enemyInPos;
	Vector3 playerInPos;
	bool moving = false;
	Vector3 enemyBackPos;
	Vector3 playerBackPos;
	
	/// <summary>
	/// Used to tell the CombatManager not to trigger the combat sequence ends event
	/// </summary>
	public void DontSendCombatSequenceEndsEvent()
	{
		// Pre-marks the current round's event as sent, so none of the round-end paths fire
		// "combat_sequence_ends". FightManager clears the flag at the start of each new round, so
		// this only covers the current round.
		roundEndEventSent = true;
	}
	
	/// <summary>
	/// Use this for initialization.  Sets up enemy information and starts the fight.
	/// </summary> 
	void Awake() 
	{
		// The singleton is assigned first, before anything else in Awake can look it up.
		_instance = this;
		attackList = new List<AttackPrefab>();
        attackSequenceCount = 0;
		
		//Get our combatInfo from ApprehesionManager
		combatInfo = ApprehensionManager.Instance.activeEnemyInfo.myCombatInfo;

		//Play music
		string musicPath = "Music/" + combatInfo.musicTrack;
		AudioClip track = Resources.Load(musicPath) as AudioClip;
		backgroundMusic.backgroundMusic = track;
		backgroundMusic.Play();

		//Load in fall sound clip
		fallSound = Resources.Load("Sounds/Effects/Body Fall") as AudioClip;
		winSound = Resources.Load("Sounds/Effects/Combat Victory") as AudioClip;


		//Setup the player from our saved CharacterConfig
		playerModel.SetConfiguration(CharacterManager.Instance.PlayerConfiguration);
		
		//Setup the enemy CombatModel from the CombatInfo
		GameObject enemyCombatModel = combatInfo.GetEnemyCombatModel();
		
		if (enemyCombatModel != null)
		{
			enemyModel = Instantiate(enemyCombatModel) as GameObject;
			
			enemyModel.transform.parent = enemyMount.transform;
			enemyModel.transform.localPosition = Vector3.zero;
			enemyModel.transform.localScale = Vector3.one;
			enemyModel.transform.localEulerAngles = Vector3.zero;
			
			// Negating the scale and then rotating (0,180,180) amounts to a mirror along the
			// model's local x axis.
			enemyModel.transform.localScale *= -1;
			enemyModel.transform.Rotate(new Vector3(0, 180, 180));
		}
		
		// The enemy's display name and gender are only set for story characters. Every other enemy
		// keeps Gender.Male and the male bone names below.
		playerModel.transform.localScale = Vector3.one;
		
		//get our character's animation component so that we can play animations
		enemyAnimation = enemyModel.GetComponentInChildren<Animation>();
		playerAnimation = playerModel.GetComponentInChildren<Animation>();
		
		playerAnimation["fightidle"].wrapMode = WrapMode.Loop;
		enemyAnimation["fightidle"].wrapMode = WrapMode.Loop;
		
		playerAnimation.CrossFade("fightidle");
		enemyAnimation.CrossFade("fightidle");
		
		//set our initial and final positions
		enemyBackPos = enemyModel.transform.position;
		playerBackPos = playerModel.transform.position;

		// The fighters close 275 units along x. The enemy moves +x and the player −x.
		enemyInPos = enemyBackPos + new Vector3(275,0,0);
		playerInPos = playerBackPos - new Vector3(275,0,0);
		
		//get our references
		faePowerHud = transform.FindChild("faePowersMount/faePowersHUD").gameObject;
		
		//check if our enemy is a story character, and if so, do missions for them
		if(ApprehensionManager.Instance.activeEnemyInfo.myCharacter != null)
		{
			string charFullName = ApprehensionManager.Instance.activeEnemyInfo.myCharacter.name;
			
			// A scripted loss hides the winNow button and sets shouldLose, which blocks all damage
			// to the enemy.
			if(QuestManager.Instance.AmISupposedToLoseTo(charFullName))
			{
				GameObject winNow = faePowerHud.transform.FindChild("BotR/winNow").gameObject;
				winNow.SetActiveRecursively(false);
				shouldLose = true;
			}
			enemyDisplayName = combatInfo.display_name;
			enemyGender = GetEnemyGender(enemyDisplayName);
		}
		
		// Prepare the transforms for the sound positions.
		if(CharacterManager.Instance.PlayerConfiguration.GetBodyType().Equals(BodyType.Female)){
			playerLeftHand = playerModel.transform.Search("Female_Rigged_1_LeftHand");
			playerRightHand = playerModel.transform.Search("Female_Rigged_1_RightHand");
			playerLeftFoot = playerModel.transform.Search("Female_Rigged_1_LeftFoot");
			playerRightFoot = playerModel.transform.Search("Female_Rigged_1_RightFoot");
			playerGender = Gender.Female;
		}else{
			playerLeftHand = playerModel.transform.Search("LeftHand");
			playerRightHand = playerModel.transform.Search("RightHand");
			playerLeftFoot = playerModel.transform.Search("LeftFoot");
			playerRightFoot = playerModel.transform.Search("RightFoot");
			playerGender = Gender.Male;
		}
		
		if(enemyGender.Equals(Gender.Male)){
			enemyLeftHand = enemyModel.transform.Search("LeftHand");
			enemyRightHand = enemyModel.transform.Search("RightHand");
			enemyLeftFoot = enemyModel.transform.Search("LeftFoot");
			enemyRightFoot = enemyModel.transform.Search("RightFoot");
		}else{
			enemyLeftHand = enemyModel.transform.Search("Female_Rigged_1_LeftHand");
			enemyRightHand = enemyModel.transform.Search("Female_Rigged_1_RightHand");
			enemyLeftFoot = enemyModel.transform.Search("Female_Rigged_1_LeftFoot");
			enemyRightFoot = enemyModel.transform.Search("Female_Rigged_1_RightFoot");
		}
		
		//damange indicator
		damageIndicator = transform.Find("screenborder").gameObject;
		damageIndicator.SetActive(false);

		//VELTAVIK
		playerEnergyFellToZero = false;

        // An active assignment with id 15 forces the first apprehension tutorial step. That step
        // also holds FightManager's first round until it changes.
        foreach (Assignment assignment in QuestManager.Instance.getActiveAssignments())
		{
			if(assignment.id == 15)
			TutorialManager.Instance.CurrentTutorialStep = TutorialStep.FifteenApprehensionFirst;
		}
		
		if (TutorialManager.Instance.CurrentTutorialStep == TutorialStep.FifteenApprehensionFirst)
		{
			TutorialManager.Instance.OnSpawnTutorialNoSpotlight(new Vector3(0,0,0),"When words fail, you will occasionally have to fight your way though problems.",false,"Trick", OneOffTutorials.NoOneOffTutorial);
		}
		
		playerInitialHP = PlayerManager.Instance.CurrentEnergy;
		playerHitsTaken = 0;
		
		// VELTAVIK time based success
		// Attack timings are different in combat when "Game Speed" is selected, so keep track of this.
		// This is the start of the round
		startTime = System.DateTime.Now;
		roundEndEventSent = false;
		successfulTaps = new List<bool>();
		
		// StartFight runs last so every reference set above exists when FightManager begins.
		StartFight();
	}
	
	/// <summary>
	/// Gets the enemy's gender from their first name
	/// </summary>
	Gender GetEnemyGender(string charName)
	{
		// This is an exact, case-sensitive match on the display name. Any other name counts as
		// male.
		if(charName.Equals("Bo") 			|| 
		   charName.Equals("Assassin") 		|| 
		   charName.Equals("Red Betty")		|| 
		   charName.Equals("Jaeri")			|| 
		   charName.Equals("Una Mens")		||
		   charName.Equals("Kenzi"))
		{
			return Gender.Female;
		}
		else return Gender.Male;
	}
	
	//update the gui
	void Update()
	{
		//this is for the fully dead script
		if (failed && null == buyEnergyMenu && !lost)
		{
			// The fight resumes only with more than 10 energy. Exactly 10 falls through to the
			// run-away path.
			if (PlayerManager.Instance.CurrentEnergy > 10)
			{
				failed = false;
				
				playerHP = PlayerManager.Instance.CurrentEnergy;
				playerHPMesh.text = string.Empty + playerHP + "/" + PlayerManager.Instance.MaxEnergy;
				
				Vector2 offset1 = playerHPBar.renderer.material.mainTextureOffset;
				offset1.x = (float)playerHP / (float)PlayerManager.Instance.MaxEnergy * 0.5f;
				playerHPBar.renderer.material.mainTextureOffset = offset1;
				
				start = false;
				
				// knockedDown makes the next FightManager round play "manup" before the idle
				// stance.
				knockedDown = true;
				
				//play fall sound
				StartCoroutine(DelayedFallSound(false,playerAnimation["fall"].length/2));
				
				enemyAnimation.CrossFade("fightidle");
				playerAnimation.CrossFade("fightidle");
				faePowerHud.animation.Play("faePowers_in");
				foreach (FaePowerButton b in faePowerHud.GetComponentsInChildren<FaePowerButton>(true))
				{
					b.gameObject.SetActive(true);
				}
				// FightManager was stopped in PlayerGotHit, so a fresh loop is started here. It
				// picks a new random sequence.
				StartCoroutine("FightManager");
			}
			else
			{
				if (PlayerManager.Instance.CurrentEnergy == 0)
				{
					playerEnergyFellToZero = true;
				}
				
				if (!lost)
				{
					// Once lost is set, the start button acts as "RUN AWAY". OnGUIButtonClicked
					// then takes its lost branch.
					lost = true;
					
					startButton.gameObject.transform.Find("title").GetComponent<TextProcessor>().OnSetText("RUN AWAY");
					startButton.gameObject.SetActiveRecursively(true);
					
					//to correct unbattled stance when declining to spend fae energy
					enemyAnimation.CrossFade("fightidle");
				}
			}
		}
		else if (null == quitMenu && quitCreated && paused)
		{
			quitCreated = false;
			TogglePause();
		}
	}

	/// <summary>
	/// If the combat is not over, tells FightManager to stop, and then starts it again.
	/// </summary>
	public void StartFight()
	{
				//flurry
		Dictionary<string, string> param = FlurryDictionaryCreator.createFlurryDictionary();
		param.Add("opponentType",combatInfo.name);
		
		
		TapWatcher.startTapWatcher();
		
		// lootedItems must be non-null before combatOver can run. Win replaces it when the player
		// wins.
		lootedItems = new List<Item>();
		
		UnityVeltavikPlugin.TrackObject(this);
		UnityVeltavikPlugin.SendGeneralEvent("combat_started", 
			new Dictionary<string, object> {
				{"opponentType", combatInfo.name}
			}
		);
		
		FlurryAndroid.logEvent("combat_started",param);
		done = false;

		//setup gui
		UpdatePlayerHealth(PlayerManager.Instance.CurrentEnergy);
		enemyHP = combatInfo.hp;
		
		enemyInitialHP = enemyHP;
		
		StartCoroutine("FightManager");
		
		enemyHPMesh.text = string.Empty + enemyHP + "/" + enemyInitialHP;
		playerHPMesh.text = string.Empty + playerHP + "/" + PlayerManager.Instance.MaxEnergy;
	}

	/// <summary>
	/// Main fight logic function, its a while loop running forever in the background until completion
	/// </summary>
	/// <returns>Nothing</returns>
	IEnumerator FightManager()
	{	
        // attackSequences must contain at least one entry, because index 0 is read at the top of
        // the loop.
        attackSequenceIndex = UnityEngine.Random.Range(0, combatInfo.attackSequences.Count);
        
		while (!done)
		{
			// roundEndEventSent guards the single "combat_sequence_ends" event per round. The
			// event can come from the round end, Win, Lose or the player dropping to zero.
			roundEndEventSent = false;
			attackSequenceCount++;
			successfulTaps = new List<bool>();
			
			myAS = combatInfo.attackSequences[attackSequenceIndex];

			// Make sure we don't cross-talk with the other tutorials, which are off sprung in the middle of the game loop.
			while (TutorialManager.Instance.CurrentTutorialStep == TutorialStep.FifteenApprehensionFirst)
			{
				yield return new WaitForSeconds(0.1f);
			}
			
			if (TutorialManager.Instance.CurrentTutorialStep == TutorialStep.FifteenApprehensionSecond)
			{
				// Tutorial damage to the enemy is 15 * 4 = 60 per successful hit.
				damageMultiplier = 4;
				myAS = new AttackSequence();
				myAS.attackList = new List<Attack>();
				for(int i = 0; i < 2; i++)
				{
					Attack tempAttack = new Attack();
					tempAttack.move = new Move();
					
					// Make the move height (H/M) either High or Mid
					int moveId = UnityEngine.Random.Range(1,6);
					if(moveId < 3) tempAttack.move.identifier = "High";
					else tempAttack.move.identifier = "Mid";
					// Make the move width (L/R) either Left or Right
					if(moveId % 2 == 0) tempAttack.move.identifier += "Left";
					else tempAttack.move.identifier += "Right";
					// Make half of the attacks be defense moves, and half be attack moves
					if(i % 2 == 1) tempAttack.move.attacker = AttackOwner.Player;
					else{
						tempAttack.move.attacker = AttackOwner.Enemy;
						tempAttack.move.identifier += "_";
					}
					// Give it some hard coded values for the tutorial
					tempAttack.move.damage = 15;
					tempAttack.spawnPoint = moveId;
					
					// Add it to the attack list
					myAS.attackList.Add(tempAttack);
				}
			}
			
			//unbattled stance sequence is crossfaded in when needed so long as the enemy and player animations are in battled stance
			if (knockedDown)
			{
				playerAnimation.CrossFade("manup");
				
				playerAnimation.CrossFadeQueued("fightidle", crossFadeTimeLen, QueueMode.CompleteOthers);
				
				yield return new WaitForSeconds(playerAnimation["manup"].length);
				
				knockedDown = false;
			}
			
			#region Jump Forward or back...
			// A round always starts from the back area. A jump back left over from the last round
			// is waited out here.
			if (!atBack)
			{
				StartCoroutine("JumpBack");
				yield return new WaitForSeconds(playerAnimation["jumpforward"].length);
			}
			#endregion

			playerAnimation.CrossFade("fightidle");
			
			enemyAnimation.CrossFade("fightidle");
			
			startButton.gameObject.SetActiveRecursively(true);
			
			#region Start Button Prompt
			if (TutorialManager.Instance.CurrentTutorialStep == TutorialStep.FifteenApprehensionSecond)
			{
				TutorialManager.Instance.OnSpawnTutorial(startButton.transform.position,new Vector3(4,1.5f,1.5f),0,20,new Vector3(0,-100,0),"To begin a round of fighting, tap this button.",true,false,false,OneOffTutorials.NoOneOffTutorial,"Trick");
			}
			
			while (TutorialManager.Instance.CurrentTutorialStep == TutorialStep.FifteenApprehensionSecond)
			{
				yield return new WaitForSeconds(0.1f);
			}
			#endregion
			
			// The start flag is set by the start button and cleared at the end of each round.
			while (!start)
			{
				yield return new WaitForSeconds(0.1f);
			}

			faePowerHud.animation.Play("faePowers_out");
			foreach (FaePowerButton fpb in faePowerHud.GetComponentsInChildren<FaePowerButton>(true))
			{
				fpb.gameObject.SetActive(false);
			}
			
			#region special move routine
			// Special-move rounds never jump in, which is why the jump back after the round is
			// skipped for them too.
			if (myAS is SpecialMove)
			{
				// The resource name and the switch in EnemyUsePower use the name without spaces,
				// for example "Cry Of Fury" becomes "CryOfFury".
				yield return StartCoroutine(EnemyUsePower((myAS as SpecialMove).specialName.Replace(" ", String.Empty)));
			}
			else
			{
				// Move to the front, since we're about to fight.
				StopCoroutine("JumpBack");
				StartCoroutine("JumpIn");
				yield return new WaitForSeconds(playerAnimation["jumpforward"].length);
			
				for (int attIndex = 0; attIndex < myAS.attackList.Count; attIndex++)
				{
					Attack step = myAS.attackList[attIndex];
					
					//Make sure not to spawn attacks on the same hand or foot
					Move attackInfo = step.move;
					
					// spawnPoint is 1-based, so 1 maps to element 0. The arrays need at least as
					// many entries as the highest spawnPoint used; the tutorial uses up to 5. If
					// that hand or foot already holds a prefab, this attack is skipped outright,
					// not delayed.
					if ((attackSpawnPoints[step.spawnPoint - 1].childCount == 0 && attackInfo.attacker == AttackOwner.Player)
						|| (defendSpawnPoints[step.spawnPoint - 1].childCount == 0 && attackInfo.attacker == AttackOwner.Enemy))
					{
						yield return new WaitForSeconds(0.4f);
						
						//this is where the attack is spawned.
						
						GameObject go;
						string apString;
						if (attackInfo.attacker == AttackOwner.Player)
						{
							go = Instantiate(attackPrefab) as GameObject;
							
							go.transform.parent = attackSpawnPoints[step.spawnPoint - 1];
							apString = "You will also need to be aggressive to win. Tap on the fist to hit your opponent.";
						}
						else
						{
							go = Instantiate(defendPrefab) as GameObject;
							
							go.transform.parent = defendSpawnPoints[step.spawnPoint - 1];
							apString = "You will need to respond to your enemy's patterns. Tap on the crossed arms to block your opponent.";
						}
						
						//AttackPrefab can be the attackPrefab OR the defendPrefab
						AttackPrefab ap = go.GetComponent<AttackPrefab>();
						
						go.transform.localPosition = Vector3.zero;
						go.transform.localEulerAngles = Vector3.zero;
						
						//this array is traversed to ensure that only one attack prefab of each type happens at a time
						attackList.Add(ap);

						//this is where the Easy, Medium, Hard Game speed crap comes in.  

                        //Basically 1 / (P(challengelevel)) = speed.  So higher challengelevel yields faster speed.
						float dur = 30.0f / (25.0f + ApprehensionManager.Instance.activeEnemyInfo.myCombatInfo.challengeLevel * 2.0f);
						dur = Mathf.Clamp(dur * speed, 0.5f, 1.5f);
						
						if (ApprehensionManager.Instance.activeEnemyInfo.myCombatInfo.challengeLevel == 1)
						{
							dur *= 2;
						}
						
						// speed is applied again here after the clamp. With speed 2 at level 5 the
						// prefab receives 1.5 * 2 = 3.0 seconds. With speed 1 it receives 0.857.
						// Level 1 is doubled first, so at speed 1 it receives 2.22.
						ap.StartAttack(dur * speed, attackInfo.damage, attackInfo.identifier);
	
						#region Tutorial Second thru Fourth
						if (TutorialManager.Instance.CurrentTutorialStep == TutorialStep.FifteenApprehensionSecond 		||
							TutorialManager.Instance.CurrentTutorialStep == TutorialStep.FifteenApprehensionThird		||
							TutorialManager.Instance.CurrentTutorialStep == TutorialStep.FifteenApprehensionFourth		||
							TutorialManager.Instance.CurrentTutorialStep == TutorialStep.FifteenApprehensionFifth		||
							TutorialManager.Instance.CurrentTutorialStep == TutorialStep.FifteenApprehensionSixth)
						{
							TutorialManager.Instance.OnSpawnTutorialCustomArrow(startButton.transform.position, new Vector3(6.0f,5.0f,6.0f), ap.transform.position,0,20,new Vector3(0,-100,0),apString,true,false,false,false,OneOffTutorials.NoOneOffTutorial,"Trick");
							
							yield return new WaitForSeconds(0.4f);
							
							TogglePause();
						
							// Waits for the tutorial to advance. PlayerAttackSuccessful and
							// PlayerBlock clear it and toggle the pause back.
							while (TutorialManager.Instance.CurrentTutorialStep == TutorialStep.FifteenApprehensionFourth)
							{
								yield return new WaitForSeconds(0.1f);
							}
							
							while (TutorialManager.Instance.CurrentTutorialStep == TutorialStep.FifteenApprehensionThird)
							{
								yield return new WaitForSeconds(0.1f);
							}
							
							while (TutorialManager.Instance.CurrentTutorialStep == TutorialStep.FifteenApprehensionSecond)
							{
								yield return new WaitForSeconds(0.1f);
							}
						}
						#endregion
						
						//this guards against successive attacks from the same prefab being spawned at the same time
						//DestroyNow will set attackPrefab to null when the fight area is clicked or the attack gets destroyed
						while (null != ap)
						{
							yield return new WaitForSeconds(0.1f);
						}
					}
				}
			}
			#endregion
				
			//wait until all of the attack prefabs are destroyed
			while (attackList.Count > 0)
			{
				yield return new WaitForSeconds(0.1f);
				
				//this removes all nulls from attackList
				attackList.RemoveAll(a => a == null);
			}
		
			Debug.Log("ROUND END - end of attack sequence");
			if (!roundEndEventSent)
			{
				roundEndEventSent = true;
				UnityVeltavikPlugin.SendGeneralEvent("combat_sequence_ends", new object[] { this }, null);
				FlurryAndroid.logEvent("combat_sequence_ends", FlurryDictionaryCreator.createFlurryDictionary());
			}
			
			//small break before next run through, for feel
			yield return new WaitForSeconds(0.75f);
			
			//Return to back area and run through combat again
            if (!(myAS is SpecialMove))
            {
                StopCoroutine("JumpIn");
                StartCoroutine("JumpBack");
            }
			
			playerAnimation.CrossFade("fightidle");
			enemyAnimation.CrossFade("fightidle");
			
			// When there is more than one sequence, the next round never repeats the one just
			// played.
			attackSequenceIndex = GetRandomAttackSequence(attackSequenceIndex);

			faePowerHud.animation.Play("faePowers_in");
			foreach (FaePowerButton fpb in faePowerHud.GetComponentsInChildren<FaePowerButton>(true))
			{
				fpb.gameObject.SetActive(true);
			}
			
			#region Energy Blast Tutorial
			if (TutorialManager.Instance.CurrentTutorialStep == TutorialStep.FifteenApprehensionFifth)
			{
				Transform btnTrans = faePowerHud.transform.GetComponentInChildren(typeof(EnergyBlast)).transform;
				TutorialManager.Instance.OnSpawnTutorial(btnTrans.position + new Vector3(0,100,0),new Vector3(1,1,1),0,20,new Vector3(0,0,0),"You can also use your available Fae Powers in combat. Tap this power to unleash an energy blast.",true,false, false, OneOffTutorials.NoOneOffTutorial,"Trick");
			}
			#endregion
			
			start = false;
			
			// Time Based Success 
			// the rounds in fight speed thing
			if(roundsSpeed > 1)
			{
				roundsSpeed--;
			}
			else
			{
				speed = 1;
			}
		}
	}

    //get a random int greater that below size count and not index
    int GetRandomAttackSequence(int index)
    {
        if(combatInfo.attackSequences.Count == 1)
            return index;

        int rand = index;

        // Rerolls until a different index comes up. This only terminates because the Count == 1
        // case is handled above, so Count must be at least 2 when the loop is reached.
        while (rand == index)
        {
            rand = UnityEngine.Random.Range(0, combatInfo.attackSequences.Count);
        }

        return rand;
    }
    [VELTAVIKData]
    List<string> LootedItems()
    {
        List<string> returnValue = new List<string>();

        foreach (Item item in lootedItems)
        {
            returnValue.Add(item.name);
        }

        return returnValue;
    }

    /// <summary>
    /// performs win condition procedure.
    /// Destroys attack prefabs (to prevent you from trying to hit them after you win),
    /// ends combat.
    /// pops up the winner menu.
    /// 
    /// resets apprehension for next fight.
    /// </summary>
    public void Win()
    {
		faePowerHud.animation.Play("faePowers_out");
		foreach (FaePowerButton fpb in faePowerHud.GetComponentsInChildren<FaePowerButton>(true))
		{
			fpb.gameObject.SetActive(false);
		}
		
		enemyHP = 0;
		
		enemyHPMesh.text = string.Empty + enemyHP + "/" + enemyInitialHP;
		
		Vector2 offset2 = enemyHPBar.renderer.material.mainTextureOffset;
		// With enemyHP at 0 the offset is 0, the empty end of the bar.
		offset2.x = (float)enemyHP / (float)enemyInitialHP * 0.5f;
		enemyHPBar.renderer.material.mainTextureOffset = offset2;
		
		// done ends the FightManager loop at its next check and makes later attack callbacks
		// return early.
		done = true;
		
		enemyAnimation["fall"].wrapMode = WrapMode.ClampForever;
		enemyAnimation.Play("fall");
		StartCoroutine(DelayedFallSound(true, playerAnimation["fall"].length/2));
		
		// Win resets the loot list, so only items added below are reported by combatOver and
		// ShowEndMenu.
		lootedItems = new List<Item>();
		
		// Story characters are defeated permanently and may add their combatReward. Other enemies
		// only get the normal defeat.
		if(ApprehensionManager.Instance.activeEnemyInfo.myCharacter != null)
		{
            InventoryManager.Instance.AddApprehensionItem(ApprehensionManager.Instance.activeEnemyInfo.myCharacter.name);
		    
			if (ApprehensionManager.Instance.activeEnemyInfo.myCharacter.combatReward != null)
			{
				Item i = ApprehensionManager.Instance.activeEnemyInfo.myCharacter.combatReward;
				lootedItems.Add(i);
			}
			
			Debug.Log("We win, marking special story character enemy as defeated");
			
			ApprehensionManager.Instance.PermanemtlyDefeatCurrentEnemy();
		}
		else {
			ApprehensionManager.Instance.DefeatCurrentEnemy();
		}

        InventoryManager.Instance.AddApprehensionItem(ApprehensionManager.Instance.activeEnemyInfo.myCombatInfo.name);
		
		//add search item to this list of win rewards	
		if (null != SearchManager.Instance.searchItem)
		{
			// findChance is read as a percentage. 25 gives roughly a one in four chance and 0
			// never adds the item.
			float rand = UnityEngine.Random.Range(0.0f,100.0f);
			
			if (rand < SearchManager.Instance.findChance)
			{        
				lootedItems.Add(SearchManager.Instance.searchItem);
			}
		}
		
		//make sure we clear the search button item, so it doesn't get carried over
		SearchManager.Instance.searchItem = null;
		
		Debug.Log("ROUND END - player won");
		if (!roundEndEventSent)
		{
			roundEndEventSent = true;
			UnityVeltavikPlugin.SendGeneralEvent("combat_sequence_ends", new object[] { this }, null);
			FlurryAndroid.logEvent("combat_sequence_ends", FlurryDictionaryCreator.createFlurryDictionary());
		}
		combatOver("true");

		StartCoroutine("ShowEndMenu");
    }

    /// <summary>
    /// Does the player lose procedure
    /// </summary>
    void Lose()
    {
		//add decline item
		if(ApprehensionManager.Instance.activeEnemyInfo.myCharacter != null)
		{
			string name = ApprehensionManager.Instance.activeEnemyInfo.myCharacter.name; 
			string lostItemName = "Lose_" + name;
            InventoryManager.Instance.AddApprehensionItem(lostItemName);
            if(QuestManager.Instance.AmISupposedToLoseTo(name))
				ApprehensionManager.Instance.PermanemtlyDefeatCurrentEnemy();
		}
		
		Debug.Log("You lose... :(");
		
		EndApprehensionMenu loserPopup = (Instantiate(Resources.Load("Menus/EndApprehensionMenu") as GameObject) as GameObject).GetComponent<EndApprehensionMenu>();
		loserPopup.OnFailure(ApprehensionManager.Instance.activeEnemyInfo.myCombatInfo, "You were defeated by "+ combatInfo.display_name+".");
		
		Debug.Log("ROUND END - player lose");
		if (!roundEndEventSent)
		{
			roundEndEventSent = true;
			UnityVeltavikPlugin.SendGeneralEvent("combat_sequence_ends", new object[] { this }, null);
			FlurryAndroid.logEvent("combat_sequence_ends", FlurryDictionaryCreator.createFlurryDictionary());
		}
		combatOver("false");
    }
	
	///<summary>
	/// Ends the combat.
	/// Send specific flurry and veltavik events.
	/// Callable from FightManager and energymenulost.
	///</summary>
	public void combatOver(string success)
	{
		//determine how much damage the player takes (could be -value for health potions, etc.)
		int totalDamageTaken = playerInitialHP - playerHP;
		
		//flurry and veltavik vars
		string item;
		
		Dictionary<string,string> param = new Dictionary<string,string>();
	   	Dictionary<string, object> generalEventParam = new Dictionary<string,object>();
		
		item = String.Empty;
		param = FlurryDictionaryCreator.createFlurryDictionary();
		param.Add("duration", getElapsedTime().ToString());
		param.Add("success",success);
		param.Add("totalDamageTaken", totalDamageTaken.ToString());
		param.Add("playerHitsTaken", playerHitsTaken.ToString());
		
		foreach (Item i in lootedItems)
		{
			// Produces entries like "name_chance:X$" with no separator other than the trailing
			// "$". An empty loot list yields an empty string.
			item += i.name + "_chance:" + i.chanceToFind + "$";
		}
			
		param.Add("LootedItems", item);
		
		if (null != CharacterManager.Instance)
		{
			param.Add("currentEnergy", CharacterManager.Instance.CurrentEnergy.ToString());
		}
		
		//VELTAVIK
		UnityVeltavikPlugin.SendGeneralEvent("combat_ended",
			new object[] {
				this,
				combatInfo
			},
			new Dictionary<string, object> {
				{"duration", getElapsedTime().ToString()},
				{"success", success},
				{"percentPlayerHP", (((float)playerHP * 100) / PlayerManager.Instance.MaxEnergy)},
				{"totalDamageTaken", totalDamageTaken}
			}
		);
		
		UnityVeltavikPlugin.UntrackObject(this);
		
		TapWatcher.endTapWatcher();
		
		//flurry
		FlurryAndroid.logEvent("combat_ended",param);
		
		Debug.Log("combat is over, Successful: " + success);
		CleanUp();
	}

	/// <summary>
	/// Either a defend(animation) or attack(animation) or player taps before prefab fades away.
	/// Destroy the attack prefab, keep track on our HUD.
	/// and tells the enemy to play their "__Hit" animation, so they know 
	/// they get hit and play a animation reaction 
	/// </summary>
	/// <param name="damage">damage an attack does</param>
	public void PlayerAttackSuccessful(int damage, string moveName)
	{
		// The tap is recorded before the done check, so taps after the fight has ended are still
		// counted.
		successfulTaps.Add(true);
		if (done)
		{
			return;
		}
		
		if (moveName != string.Empty)
		{
			playerAnimation.CrossFade(moveName);
			
			Transform trans;
			
			switch (moveName)
			{
				case "HighLeft":
					enemyAnimation.CrossFade("HighHit");
					trans = playerLeftHand;
					break;
				case "HighRight":
					enemyAnimation.CrossFade("HighHit");
					trans = playerRightHand;
					break;
				case "MidLeft":
					enemyAnimation.CrossFade("MidHit");
					trans = playerLeftHand;
					break;
				case "MidRight":
					enemyAnimation.CrossFade("MidHit");
					trans = playerRightHand;
					break;
				case "LowLeft":
					enemyAnimation.CrossFade("LowHit");
					trans = playerLeftFoot;
					break;
				default:
					enemyAnimation.CrossFade("LowHit");
					trans = playerRightFoot;
					break;
			}
			
			StartCoroutine(DelayedFightEffect(true,false,trans,playerAnimation[moveName].length * 0.45f));
			StartCoroutine(DelayedAttackSound(false,enemyGender.Equals(Gender.Male),(playerAnimation[moveName].length/2)));
		}
		else
		{
			enemyAnimation.CrossFade("MidHit");
		}

		enemyAnimation.CrossFadeQueued("fightidle", crossFadeTimeLen, QueueMode.CompleteOthers);	
		playerAnimation.CrossFadeQueued("fightidle", crossFadeTimeLen, QueueMode.CompleteOthers);		

        //do damage
        if(shouldLose)
            return;
        // The product is truncated, for example damage 7 * 1.5 = 10.5 becomes 10. The clamp keeps
        // enemyHP within 0..enemyInitialHP, so negative damage cannot heal past the start value.
        enemyHP -= (int)(damage * damageMultiplier);
		enemyHP = Mathf.Clamp(enemyHP, 0, enemyInitialHP);

        enemyHPMesh.text = string.Empty + enemyHP + "/" + enemyInitialHP;
		
		Vector2 offset1 = enemyHPBar.renderer.material.mainTextureOffset;
		offset1.x = (float)enemyHP / (float)enemyInitialHP * 0.5f;
		enemyHPBar.renderer.material.mainTextureOffset = offset1;

		
		#region Tutorial Second thru Fourth
		if (TutorialManager.Instance.CurrentTutorialStep == TutorialStep.FifteenApprehensionSecond 	||
			TutorialManager.Instance.CurrentTutorialStep == TutorialStep.FifteenApprehensionThird	||
			TutorialManager.Instance.CurrentTutorialStep == TutorialStep.FifteenApprehensionFourth	||
			TutorialManager.Instance.CurrentTutorialStep == TutorialStep.FifteenApprehensionFifth	||
			(TutorialManager.Instance.CurrentTutorialStep == TutorialStep.FifteenApprehensionSixth && enemyHP > 0))
		{
			TutorialManager.Instance.OnClearTutorial();
			TogglePause();
		}
		#endregion
		
		if (enemyHP <= 0)
		{
			Win();
		}
	}

    /// <summary>
    /// Unsuccessful attack, hits back.
    /// </summary>
    public void PlayerAttackUnsuccessful(string moveName)
    {
		successfulTaps.Add(false);
		if (done)
		{
			return;
		}
		
		playerAnimation.CrossFade(moveName);
		
		Transform trans;
		
		switch (moveName)
		{
			case "HighLeft":
				enemyAnimation.CrossFade("HighMiss");
				trans = playerLeftHand;
				break;
			case "HighRight":
				enemyAnimation.CrossFade("HighMiss");
				trans = playerRightHand;
				break;
			case "MidLeft":
				enemyAnimation.CrossFade("MidMiss");
				trans = playerLeftHand;
				break;
			case "MidRight":
				enemyAnimation.CrossFade("MidMiss");
				trans = playerRightHand;
				break;
			case "LowLeft":
				enemyAnimation.CrossFade("LowMiss");
				trans = playerLeftFoot;
				break;
			default:
				enemyAnimation.CrossFade("LowMiss");
				trans = playerRightFoot;
				break;
		}
		
		StartCoroutine(DelayedFightEffect(false,false,trans,playerAnimation[moveName].length * 0.45f));
		
		enemyAnimation.CrossFadeQueued("fightidle", crossFadeTimeLen, QueueMode.CompleteOthers);	
		playerAnimation.CrossFadeQueued("fightidle", crossFadeTimeLen, QueueMode.CompleteOthers);	
		// The block sound timing is based on the "MidLeft" clip length whatever move was missed.
		StartCoroutine(DelayedBlockSound(false,playerAnimation["MidLeft"].length/2));
	}

    /// <summary>
    /// Player gets hit/damaged, upate gui.
    /// 
    /// If we're dead, probably should create a new respawn replacement window, 
    /// asking the player to turn on AutoEnergy or Energize.
    /// 
    /// If we are very dead... Scold them.  Create another window asking them to 
    /// restart their game.
    /// but show a space pic for the isle of misfit toys paradise.
    /// </summary>
    /// <param name="damage">damage amount</param>
    public void PlayerGotHit(int damage, string moveName)
    {
		successfulTaps.Add(false);
		
		Transform trans;
		
		switch (moveName)
		{
			case "HighLeft":
				playerAnimation.CrossFade("HighHit");
				trans = enemyLeftHand;
				break;
			case "HighRight":
				playerAnimation.CrossFade("HighHit");
				trans = enemyRightHand;
				break;
			case "MidLeft":
				playerAnimation.CrossFade("MidHit");
				trans = enemyLeftHand;
				break;
			case "MidRight":
				playerAnimation.CrossFade("MidHit");
				trans = enemyRightHand;
				break;
			case "LowLeft":
				playerAnimation.CrossFade("LowHit");
				trans = enemyLeftFoot;
				break;
			default:
				playerAnimation.CrossFade("LowHit");
				trans = enemyRightFoot;
				break;
		}			
		
		playerHitsTaken++;
		
		StartCoroutine(DelayedFightEffect(true,true,trans,playerAnimation[moveName].length * 0.4f));
		
		enemyAnimation.CrossFade(moveName);	
		enemyAnimation.CrossFadeQueued("fightidle", crossFadeTimeLen, QueueMode.CompleteOthers);	
		playerAnimation.CrossFadeQueued("fightidle", crossFadeTimeLen, QueueMode.CompleteOthers);
		// These two enemies use the slash sound for high and mid moves. Low moves keep the normal
		// hit sound.
		bool isLongSword = (enemyDisplayName.Equals("Assassin") || enemyDisplayName.Equals("Ogre")) && !(moveName.Equals("LowLeft") || moveName.Equals("LowRight"));
		StartCoroutine(DelayedAttackSound(isLongSword,playerGender.Equals(Gender.Male),enemyAnimation["MidLeft"].length/2));

		// For example, damage 20 with damageReductionModifier 0.5 removes 10. UpdatePlayerHealth
		// clamps the result at 0, so playerHP is never negative below.
		int playerHP_ = playerHP - (int)(damage * damageReductionModifier); 
		
		UpdatePlayerHealth(playerHP_);
			
		if (playerHP <= 0)
		{
			// PlayNow starts the fall at once, not after the hit reaction.
			playerAnimation.CrossFadeQueued("fall", crossFadeTimeLen, QueueMode.PlayNow);
			
			PauseGame();
			
			// StopCoroutine by name only stops coroutines that were started by that same string.
			// That is why FightManager, JumpIn and JumpBack are always started with a string.
			StopCoroutine("FightManager");
			
			// Destroys the prefabs still on screen, so no pending attack resolves after the player
			// has fallen.
			TryCleanList();  //this way the only attack type of uncompleted attacks will get ignored
			
			if (!roundEndEventSent)
			{
				roundEndEventSent = true;
				UnityVeltavikPlugin.SendGeneralEvent("combat_sequence_ends", new object[] { this }, null);
				FlurryAndroid.logEvent("combat_sequence_ends", FlurryDictionaryCreator.createFlurryDictionary());
			}
			
			StartCoroutine("ShowEnergyMenu");
		}
    }

    /// <summary>
    /// If user successfuly fails to press the attack button
    /// </summary>
    public void PlayerBlock(string moveName)
    {
		successfulTaps.Add(true);
		
		#region Tutorial Second thru Fourth
		if (TutorialManager.Instance.CurrentTutorialStep == TutorialStep.FifteenApprehensionSecond 	||
			TutorialManager.Instance.CurrentTutorialStep == TutorialStep.FifteenApprehensionThird	||
			TutorialManager.Instance.CurrentTutorialStep == TutorialStep.FifteenApprehensionFourth	||
			TutorialManager.Instance.CurrentTutorialStep == TutorialStep.FifteenApprehensionFifth	||
			TutorialManager.Instance.CurrentTutorialStep == TutorialStep.FifteenApprehensionSixth)
		{
			TutorialManager.Instance.OnClearTutorial();
			TogglePause();
		}
		#endregion
		
		Transform trans;
		
		switch (moveName)
		{
			case "HighLeft":
				playerAnimation.CrossFade("HighMiss");
				trans = enemyLeftHand;
				break;
			case "HighRight":
				playerAnimation.CrossFade("HighMiss");
				trans = enemyRightHand;
				break;
			case "MidLeft":
				playerAnimation.CrossFade("MidMiss");
				trans = enemyLeftHand;
				break;
			case "MidRight":
				playerAnimation.CrossFade("MidMiss");
				trans = enemyRightHand;
				break;
			case "LowLeft":
				playerAnimation.CrossFade("LowMiss");
				trans = enemyLeftFoot;
				break;
			default:
				playerAnimation.CrossFade("LowMiss");
				trans = enemyRightFoot;
				break;
		}			
		
		StartCoroutine(DelayedFightEffect(false,true,trans,playerAnimation[moveName].length * 0.4f));
		
		enemyAnimation.CrossFade(moveName);
		bool isLongSword = (enemyDisplayName.Equals("Assassin") || enemyDisplayName.Equals("Ogre")) && !(moveName.Equals("LowLeft") || moveName.Equals("LowRight"));
		StartCoroutine(DelayedBlockSound(isLongSword,enemyAnimation["MidLeft"].length/2));	
		
		enemyAnimation.CrossFadeQueued("fightidle", crossFadeTimeLen, QueueMode.CompleteOthers);	
		playerAnimation.CrossFadeQueued("fightidle", crossFadeTimeLen, QueueMode.CompleteOthers);

    }
	
	/// <summary>
	/// Do an enemy's faepower
	/// </summary>
	public IEnumerator EnemyUsePower(string powerName)
	{
		// Only one fae effect exists at a time. Starting a power destroys any effect still
		// playing.
		if (null != currFaeEffect)
		{
			Destroy(currFaeEffect);
		}
		
		GameObject go = Instantiate(Resources.Load("Apprehension/faePowers/" + powerName), playerModel.transform.position, Quaternion.identity) as GameObject;
		
		go.transform.parent = enemyModel.transform;
		// This effect is parented to the already mirrored enemy and flipped again, so it lines up
		// with the enemy rig.
		go.transform.localScale = Vector3.one * -1;
		go.transform.localEulerAngles = new Vector3(0,0,180);
		go.transform.localPosition = Vector3.zero;
			
		currFaeEffect = go;
		
		Debug.Log("Power Name: " + powerName);
		
		switch (powerName)
		{
			case "CryOfFury":
				enemyAnimation.CrossFade("magic1");
				break;
			case "InhumanStrength":
				enemyAnimation.CrossFade("magic2");
				break;
			case "AcceleratedHealing":
				enemyAnimation.CrossFade("magic3");
				break;
			case "EnergyBlast":
				enemyAnimation.CrossFade("magic4");
				StartCoroutine(DelayedAttackSound(false,playerGender.Equals(Gender.Male),0.4f));
				break;
			case "ProtectiveShell":
				enemyAnimation.CrossFade("magic5");
				break;
			case "SlowField":
				enemyAnimation.CrossFade("magic3");
				break;
		}
		
		enemyAnimation.CrossFadeQueued("fightidle", crossFadeTimeLen, QueueMode.CompleteOthers);
		playerAnimation.CrossFadeQueued("fightidle", crossFadeTimeLen, QueueMode.CompleteOthers);
		
		// The coroutine, and so the enemy's special-move round, lasts until the effect object
		// destroys itself.
		while (null != currFaeEffect)
		{
			yield return new WaitForSeconds(0.1f);
		}
	}
	
	/// <summary>
	/// Do a player's faepower
	/// </summary>
	public IEnumerator PlayerUsePower(string powerName)
	{
		if (null != currFaeEffect)
		{
			Destroy(currFaeEffect);
		}
		
		GameObject go = Instantiate(Resources.Load("Apprehension/faePowers/" + powerName), playerModel.transform.position, Quaternion.identity) as GameObject;
		
		go.transform.parent = playerModel.transform;
		go.transform.localScale = Vector3.one;
		
		currFaeEffect = go;
		
		Debug.Log("Power Name: " + powerName);
		
		switch (powerName)
		{
			case "CryOfFury":
				playerAnimation.CrossFade("magic1");
				break;
			case "InhumanStrength":
				playerAnimation.CrossFade("magic2");
				break;
			case "AcceleratedHealing":
				playerAnimation.CrossFade("magic3");
				break;
			case "EnergyBlast":
				playerAnimation.CrossFade("magic4");
				StartCoroutine(DelayedAttackSound(false,enemyGender.Equals(Gender.Male),0.4f));
				break;
			case "ProtectiveShell":
				playerAnimation.CrossFade("magic5");
				break;
			case "SlowField":
				playerAnimation.CrossFade("magic3");
			
				//schange the speed of the attacks, so the attack is delayed from the attackpower going off
				int powerLevel = CharacterManager.Instance.GetFaePowerLevel("Slow Field");
				
				// A level of 0 still grants one slowed round.
				if (powerLevel == 0) //make 0 power level treated as level 1 instead
				{
					++powerLevel;
				}
				
				Debug.Log("Power Level: " + powerLevel);
				
				roundsSpeed = powerLevel;
				speed = 2.0f;
				
				break;
		}
		
		enemyAnimation.CrossFadeQueued("fightidle", crossFadeTimeLen, QueueMode.CompleteOthers);
		playerAnimation.CrossFadeQueued("fightidle", crossFadeTimeLen, QueueMode.CompleteOthers);
		
		// The start button stays hidden while the player's power effect exists, so a round cannot
		// start mid-effect.
		startButton.gameObject.SetActiveRecursively(false);
		
		while (null != currFaeEffect)
		{
			yield return new WaitForSeconds(0.1f);
		}
		
		startButton.gameObject.SetActiveRecursively(true);	
	}
	
#region Back area
	/// <summary>
	/// Go to the front area
	/// </summary>
	IEnumerator JumpIn()
	{
		// If a jump is already moving the mounts, this one skips the motion and only updates
		// atBack and the idle queue.
		if (!moving)
		{
			playerAnimation["jumpforward"].speed = 1;
			enemyAnimation["jumpforward"].speed = 1;
			
			playerAnimation.CrossFade("jumpforward");
		    enemyAnimation.CrossFade("jumpforward");
			
			yield return new WaitForSeconds(0.4f);
			
			// moving is only raised after the 0.4 second wind-up, so the guard above does not
			// cover that wait.
			moving = true;
			
			float t = 0.0f;
		    while (t < 1.0f)
		    {
		        // Dividing by time makes the move last time seconds (0.3). t may overshoot 1, but
		        // Lerp and Slerp clamp t to 0..1, so the mounts end exactly at the target.
		        t += Time.deltaTime / time;
		        playerMount.gameObject.transform.position = Vector3.Slerp(playerBackPos, playerInPos, t);
				enemyMount.gameObject.transform.position = Vector3.Lerp(enemyBackPos, enemyInPos, t);
		        yield return 0;
		    }
		    
		    t = 0;
			moving = false;
		}
		
		atBack = false;
		
		enemyAnimation.CrossFadeQueued("fightidle", crossFadeTimeLen, QueueMode.CompleteOthers);
		playerAnimation.CrossFadeQueued("fightidle", crossFadeTimeLen, QueueMode.CompleteOthers);
	}

	/// <summary>
	/// Go to the back area
	/// </summary>
	IEnumerator JumpBack()
	{
		if (!moving)
		{
			playerAnimation.CrossFade("JumpBack");
			enemyAnimation.CrossFade("JumpBack");
					
			yield return new WaitForSeconds(0.3f);
			
			moving = true;
			
			float t = 0.0f;
		    while (t < 1.0f)
		    {
		        t += Time.deltaTime / time;
		        playerMount.gameObject.transform.position = Vector3.Lerp(playerInPos, playerBackPos, t);
				enemyMount.gameObject.transform.position = Vector3.Lerp(enemyInPos, enemyBackPos, t);
		        yield return 0;
		    }
		    
		    t = 0;
			moving = false;
		}
	
		atBack = true;
		
		enemyAnimation.CrossFadeQueued("fightidle", crossFadeTimeLen, QueueMode.CompleteOthers);
		playerAnimation.CrossFadeQueued("fightidle", crossFadeTimeLen, QueueMode.CompleteOthers);
	}
	#endregion
	
	/// <summary>
	/// displays buyenergy menu after a small wait
	/// </summary>
	/// <returns></returns>
	public IEnumerator ShowEnergyMenu()
	{
		// The wait is one second longer than the fall clip, so the menu appears after the fall
		// finishes.
		yield return new WaitForSeconds(playerAnimation["fall"].length + 1);
		
		GameObject go = Instantiate(Resources.Load("Menus/BuyEnergyMenu") as GameObject) as GameObject;
		buyEnergyMenu = go.GetComponent<BuyEnergyMenu>();
		
		// Setting failed hands control to Update once the buy menu closes.
		failed = true;
	}
	
	public IEnumerator ShowEndMenu()
	{
		yield return new WaitForSeconds(playerAnimation["fall"].length + 1);
		
		// On the last tutorial step the winner popup waits until the tutorial has been dismissed.
		if (TutorialManager.Instance.CurrentTutorialStep == TutorialStep.FifteenApprehensionSixth)
		{
			TutorialManager.Instance.OnSpawnTutorialNoSpotlight(Vector3.zero, "Congrats, you defeated your opponent! Fights will get harder as you go, so keep your energy up.", false,"Trick", OneOffTutorials.NoOneOffTutorial);
		}
		
		while (TutorialManager.Instance.CurrentTutorialStep == TutorialStep.FifteenApprehensionSixth)
		{
			yield return new WaitForSeconds(0.1f);
		}
		
		//won
		EndApprehensionMenu winnerPopup = (Instantiate(Resources.Load("Menus/EndApprehensionMenu") as GameObject) as GameObject).GetComponent<EndApprehensionMenu>();
		winnerPopup.OnSuccess(ApprehensionManager.Instance.activeEnemyInfo.myCombatInfo,"You defeated " + combatInfo.display_name + "!", lootedItems, "But they didn't have anything on them.");
		
		// activeEnemyInfo is cleared only after the popup has read it. Anything reading it
		// afterwards sees null.
		ApprehensionManager.Instance.activeEnemyInfo = null;
	}

	/// <summary>
	/// Instantiate the fight effect after the given delay.
	/// </summary>
	public IEnumerator DelayedFightEffect(bool hit, bool playerTarget, Transform trans, float playDelay)
	{
		yield return new WaitForSeconds(playDelay);
		
		Vector3 pos = new Vector3(trans.position.x, trans.position.y, trans.position.z + 500);
		
		GameObject go = (Instantiate(Resources.Load("Apprehension/FightEffects/orange_lineburst 1"),pos,Quaternion.identity) as GameObject);
		
		if (hit == true)
		{
			go.GetComponent<ParticleSystem>().startColor = Color.red;
			go.transform.Find("white_orb").gameObject.GetComponent<ParticleSystem>().startColor = Color.red;
			// The screen border flashes only when the player is the one hit.
			if (true == playerTarget)
			{
				damageIndicator.renderer.material.color = Color.red;
				damageIndicator.SetActive(true);
				damageIndicator.animation.Play("fade");
			}
		}
		
		go.transform.localScale = Vector3.one * 20;

		// The effect is removed after 2 seconds.
		Destroy(go,2);
	}
	
	/// <summary>
	/// Delays and plays the attack sound
	/// </summary>
	public IEnumerator DelayedAttackSound(bool usedBlade, bool isMale, float playDelay)
	{
		yield return new WaitForSeconds(playDelay);
		if(usedBlade){
			// The sound arrays must be non-empty. Integer Range excludes the upper bound, so any
			// index can be picked.
			SoundManager.Instance.PlayEffect(slashSounds[UnityEngine.Random.Range(0,slashSounds.Length)]);
		}
		else{
			SoundManager.Instance.PlayEffect(hitSounds[UnityEngine.Random.Range(0,hitSounds.Length)]);
		}
		
		if(isMale){
			SoundManager.Instance.PlayEffect(maleGruntSounds[UnityEngine.Random.Range(0,maleGruntSounds.Length)]);
		}
		else{
			SoundManager.Instance.PlayEffect(femaleGruntSounds[UnityEngine.Random.Range(0,femaleGruntSounds.Length)]);
		}
	}
	
	/// <summary>
	/// Delays and plays the block sound
	/// </summary>
	public IEnumerator DelayedBlockSound(bool usedBlade, float playDelay)
	{
		yield return new WaitForSeconds(playDelay);
		
		if(usedBlade){
			SoundManager.Instance.PlayEffect(swishSound);
		}
		else{
			SoundManager.Instance.PlayEffect(blockSounds[1]);
		}
	}
	
	/// <summary>
	/// Delays and plays the fall sound
	/// </summary>
	public IEnumerator DelayedFallSound(bool isWin, float playDelay)
	{
		yield return new WaitForSeconds(playDelay);
		SoundManager.Instance.PlayEffect(fallSound);
		
		if(isWin){
			yield return new WaitForSeconds(0.25f);
			SoundManager.Instance.PlayEffect(winSound);
		}
	}
	#region Pausing
	public void PauseGame()
	{		
		Debug.Log("Pausing Game!");
		
		paused = true;

		foreach (AttackPrefab attPre in attackList)
		{
			if (null != attPre)
			{
				attPre.paused = true;
		
				Animation anim = attPre.GetComponentInChildren<Animation>();
				if (null != anim)
				{
			    	foreach (AnimationState state in anim)
			    	{
			    	    // Freezes the prefab's animations. UnpauseGame sets every state back to
			    	    // speed 1, whatever speed it had before.
			    	    state.speed = 0.0f;
			    	}
				}
			}
		}
	}

	public void UnpauseGame()
	{
		Debug.Log("UnPausing Game!");
		
		paused = false;
		
		foreach (AttackPrefab attPre in attackList)
		{
			if (null != attPre)
			{
				attPre.paused = false;
		
				Animation anim = attPre.GetComponentInChildren<Animation>();
				if (null != anim)
				{
			    	foreach (AnimationState state in anim)
			    	{
			    	    state.speed = 1.0f;
			    	}
				}
			}
			
		}
	}
	
	public void TogglePause()
	{
		// paused is flipped first so the right branch runs. PauseGame and UnpauseGame set it again
		// to the same value.
		paused = !paused;
		if(paused)
		{
			PauseGame();
		}
		else
		{
			UnpauseGame();
		}
    }
	#endregion
	
	
	private void OnGUIButtonClicked(GUIButton b)
    {	
        switch(b.name)
		{
			//the button that misses all attack prefabs on screen
			case "btn_miss":	
// no misses for tutorial			
				if (TutorialManager.Instance.CurrentTutorialStep != TutorialStep.FifteenApprehensionSecond 	&&
					TutorialManager.Instance.CurrentTutorialStep != TutorialStep.FifteenApprehensionThird	&&
					TutorialManager.Instance.CurrentTutorialStep != TutorialStep.FifteenApprehensionFourth	)
				{
					for (int i = 0; i < attackList.Count; i++)
					{
						if (null != attackList[i])
						{
							attackList[i].ButtonMissed();
						}
					}
				}
				break;
				
			case "btn_start":
				
				// Start is ignored on this tutorial step, so the player has to use the highlighted
				// power first.
				if (TutorialManager.Instance.CurrentTutorialStep == TutorialStep.FifteenApprehensionFifth)
				{
					break;
				}
				
				// While not lost, this starts a round. Once lost, the same button runs away: it
				// records the loss item, reports failure, clears activeEnemyInfo and loads the
				// return scene.
				if (!lost)
				{
					//Tutorial Second
					if (TutorialManager.Instance.CurrentTutorialStep == TutorialStep.FifteenApprehensionSecond)
					{
						TutorialManager.Instance.OnClearTutorial();
					}
					
					start = true;
					startButton.gameObject.SetActiveRecursively(false);
				}
				else
				{
					if (ApprehensionManager.Instance.activeEnemyInfo.myCharacter != null)
					{
						string name = ApprehensionManager.Instance.activeEnemyInfo.myCharacter.name;
						string lostItemName = "Lose_" + name;
                        InventoryManager.Instance.AddApprehensionItem(lostItemName);
                        if(QuestManager.Instance.AmISupposedToLoseTo(name))
							ApprehensionManager.Instance.PermanemtlyDefeatCurrentEnemy();
					}
					
					combatOver("false");
					
					Debug.Log("Run away!!!!!!!!!!!");
					
					ApprehensionManager.Instance.activeEnemyInfo = null;
								
					SceneManager.Instance.OnLoadScene(ApprehensionManager.Instance.returnLocation, true, false, false);
				}
				
				break;
				
			case "btn_pause":
				Debug.Log("Pause button");
				TogglePause();
				
				break;
				
			case "btn_back":
				Debug.Log("Back button");
				TogglePause();
				
				// Update unpauses once this menu has been destroyed.
				quitMenu = (Instantiate(Resources.Load("Menus/ExitMenu") as GameObject) as GameObject).GetComponent<ExitMenu>();
				quitCreated = true;
				
				break;
			
			case "btn_menu":
				TogglePause();				
				Instantiate(Resources.Load("Menus/OptionsMenu"));
				break;
			
				
		}
        Debug.Log("Button pressed!");
    }
	
	
	/// <summary>
	/// Update our health to reflect current health and keep it in bounds.  also updates the textmesh above the hud.
	/// </summary>
	/// <param name="newHP">The new health value (kept between 0 and max energy)</param>
	public void UpdatePlayerHealth(int newHP)
	{
		// For example, −5 becomes 0 and anything above MaxEnergy becomes MaxEnergy. The clamped
		// value is also written back to PlayerManager.
		playerHP = Mathf.Clamp(newHP, 0, PlayerManager.Instance.MaxEnergy);
		
		playerHPMesh.text = string.Empty + playerHP + "/" + PlayerManager.Instance.MaxEnergy;
		
		Vector2 offset1 = playerHPBar.renderer.material.mainTextureOffset;
		// The bar's texture offset runs from 0.5 at full to 0 at empty. For example, 50 of 100
		// gives 0.25.
		offset1.x = (float)playerHP / (float)PlayerManager.Instance.MaxEnergy * 0.5f;
		playerHPBar.renderer.material.mainTextureOffset = offset1;
		
		//used for flurry tracking, and for character menu health
		PlayerManager.Instance.CurrentEnergy = playerHP;
	}
	
	/// <summary>
	/// Destroys all attack prefabs in attackList.  Should be called when all attacks sequences are complete.
	/// </summary>
	void TryCleanList()
	{
		foreach (AttackPrefab attackPrefab in attackList)
		{
			if (null != attackPrefab)
			{
				Destroy(attackPrefab.gameObject);
			}
		}
    } 

	/// <summary>
	/// Delete anything related to Combat scene.
	/// </summary>
	void CleanUp()
	{
		Debug.Log("Cleaning up the combat manager.");
		
		done = true;

		// Stopping FightManager by name matches how it was started, so the loop ends even
		// mid-yield.
		StopCoroutine("FightManager");

		//delete any attack prefabs
		foreach (AttackPrefab attackPrefab in attackList)
		{
			if (null != attackPrefab)
			{
				Destroy(attackPrefab.gameObject);
			}
		}
    } 

	/// <summary>
	/// Property to check if this one is over.
	/// </summary>
	/// <returns></returns>
	public bool CurrentlyInFight()
	{
		return !done;
	}	
	

	/// <summary>
	/// gets the elapsed time in combat, basically time since user pressed start to the current time
	/// </summary>
	/// <returns>A System.Timespan object representing the elapsed time</returns>
    public TimeSpan getElapsedTime()
    {
        // Measured from startTime, which is set once in Awake.
        return System.DateTime.Now.Subtract(startTime);
    }
}
