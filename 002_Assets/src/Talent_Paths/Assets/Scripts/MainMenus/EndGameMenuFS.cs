/*
 * Fills in the end-of-challenge screen for a location. The caller picks OnSuccess or OnFailure.
 * Both set the overlay, title, reward texts and progress bar, credit XP and coins to
 * PlayerManager, and end in SetupCommonComponents. On success, AnimateSlider moves the progress
 * texture and handles a rank-up when the bar overflows. OnGUIButtonClicked later reads the stored
 * location and items to queue reward icons, load the area scene and destroy the screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EndGameMenuFS : MonoBehaviour 
{
	public 	GameObject successOverlay;
	public 	GameObject failureOverlay;
	public Renderer		locationImage;
	public	TextProcessor 	title;
	public 	TextProcessor 	results;
	public  TextProcessor 	currentLevelTitle;
	public	TextProcessor	levelGainDisplay;
	public 	Renderer		currentLevelIcon;
	public 	Renderer		currentLevelSlider;
	public 	Renderer		progressGainedSlider;
	public 	TextProcessor 	timeSpent;
	public 	TextProcessor 	rewardXP;
	public 	TextProcessor 	rewardCoins;
	public 	TextProcessor	itemsFoundText;
	
	public	Scroller			itemsScroller;
	public	GameObject			itemPrefab;
	public 	GameObject			rankLevelUpParticlePrefab;
	public 	Transform			rankLevelUpMount;
	/// <summary>
	/// OnSuccess or OnFailure sets this; AnimateSlider and OnGUIButtonClicked read it, so one of
	/// those must run first.
	/// </summary>
	private	Location 			currentLocation;
	
	public AudioClip			rankUpSound;
	
	/// <summary>
	/// This is the duration in seconds of AnimateSlider, which divides by it to get its lerp rate.
	/// </summary>
	public float sliderAnimateTime = 1.0f;
	
	private List<Item> foundItems = new List<Item>();	// Used for when a player clicks the close button.
	
	/// <summary>
	/// success
	/// Sets up the end game screen when the player was able to fight the challenge.
	/// </summary>
	/// <param name="loc">
	/// A <see cref="Location"/>
	/// </param>
	/// <param name="textToDisplay">
	/// A <see cref="System.String"/>
	/// </param>
	public virtual void OnSuccess(Location loc, string textToDisplay, 
		List<Item> foundInventoryItems, string noItemFoundText = "")
	{
		currentLocation = loc;
		foundItems = foundInventoryItems;
		
		// Display the proper overlay
		successOverlay.SetActive(true);
		failureOverlay.SetActive(false);
		title.OnSetText("SUCCESS");
		
		// Sums bonusAmount over active allies, separately for the Experience and Coins bonus
		// types, giving percentages used below.
		int coinBonus = 0;
		int expBonus = 0;
		foreach (Ally ally in AllyManager.Instance.GetAllies()){
			if (ally.bonus == BonusType.Experience && ally.IsActive){
				expBonus += ally.bonusAmount;
			}
			if (ally.bonus == BonusType.Coins && ally.IsActive){
				coinBonus += ally.bonusAmount;
			}
		}
		if (coinBonus > 0) rewardCoins.MyTextRenderer.material.color = Color.green;
		if (expBonus > 0) rewardXP.MyTextRenderer.material.color = Color.green;
		
		// The shown reward is the base value times (bonus + 100) / 100, rounded, so 40 XP with a
		// bonus of 25 shows 50.
		rewardXP.OnSetText( Mathf.RoundToInt(loc.GetCurrentXPValue() * ((expBonus + 100.0f)/ 100.0f)).ToString() );
		rewardCoins.OnSetText( Mathf.RoundToInt(loc.GetCurrentCoinValue() * ((coinBonus + 100.0f)/ 100.0f)).ToString() );
		// These amounts credited to the player are the location's base values, without the ally
		// bonus factor.
		PlayerManager.Instance.CurrentXP += loc.GetCurrentXPValue();
		PlayerManager.Instance.Coins += loc.GetCurrentCoinValue();
		
		// This is the share of the bar left before 100%; progress 90 leaves 10.
		int percentForNextLevelUp = (100 - loc.CurrentProgressPercent);
		levelGainDisplay.OnSetText("+" + loc.progressPercentagePerPlay[loc.CurrentLevel].ToString() + "%");
		// At the top levels the shown gain is capped at what remains: progress 90 with a per-play
		// gain of 15 shows +10%, and progress 100 shows MAX. Below that the full gain is shown,
		// because any overflow becomes a rank-up.
		if (loc.CurrentLevel >= Location.MAX_LEVEL -1 &&
			percentForNextLevelUp < loc.progressPercentagePerPlay[loc.CurrentLevel]
			)
		{
			//in this condition, we need the condition to display an increase of zero because you can't go over 100% in a challenge
			
			if (percentForNextLevelUp == 0)
			{
				levelGainDisplay.OnSetText("MAX");
			}
			else
			{
				levelGainDisplay.OnSetText("+" + percentForNextLevelUp.ToString() + "%");
			}
		}
		else
		{
			levelGainDisplay.OnSetText("+" + loc.progressPercentagePerPlay[loc.CurrentLevel].ToString() + "%");		
		
		}
		levelGainDisplay.renderer.material.color = Color.green;
		
		// Setting up the found items text
		if (foundInventoryItems.Count > 0){
			// When items were found the message is cleared and the scroller lists them; otherwise
			// the caller's noItemFoundText is shown.
			itemsFoundText.OnSetText(string.Empty);
		}
		else{
			itemsFoundText.OnSetText(noItemFoundText);
		}
		
		// Add the items to the player's inventory
		foreach (Item i in foundInventoryItems){
			InventoryManager.Instance.AddItem(i,1, false);
		}
		
		// Add the items to the scroller
		foreach (Item i in foundInventoryItems){
			// Each found item gets a row from itemPrefab, with its child named icon showing the
			// item's texture.
			GameObject itemEntry = Instantiate(itemPrefab) as GameObject;
			itemEntry.transform.Find("icon").renderer.material.mainTexture = i.GetIcon();
			itemsScroller.OnAddEntry(itemEntry);
		}
		itemsScroller.OnUpdate(true); // Force the scroller to update it's contents in the scroll list
		
		// Set the slider's initial value
		currentLevelSlider.material.mainTextureOffset = new Vector2(loc.CurrentProgressPercent/100.0f - 0.5f,0.0f);
		// Both sliders start at the progress before this play. Offsets run from -0.5 at 0% to 0.5
		// at 100%, so 40% maps to -0.1.
		progressGainedSlider.material.mainTextureOffset = new Vector2(loc.CurrentProgressPercent/100.0f - 0.5f,0.0f);
		// Setup the animation
		
		
		float startPercentage = loc.CurrentProgressPercent;
		// Below the top level the end may pass 100, such as 80 + 30 = 110, which AnimateSlider
		// shows as a wrap into the next rank. These values are taken before GainProgress runs.
		float endPercentage   = loc.CurrentProgressPercent + loc.progressPercentagePerPlay[loc.CurrentLevel];
		if (loc.CurrentLevel >= Location.MAX_LEVEL - 1)	endPercentage = Mathf.Clamp(endPercentage, 0.0f, 100.0f);
		
		// Shows the rank before the gain; AnimateSlider reads CurrentLevel again after
		// GainProgress has run.
		currentLevelTitle.OnSetText( ((ChallengeLevels)currentLocation.CurrentLevel).ToString() );
		currentLevelIcon.material.mainTexture = currentLocation.GetRankIcon();
		       
        // Gain the progress for the location
		loc.GainProgress();

		
		// Play the animation
		StartCoroutine(AnimateSlider(progressGainedSlider, startPercentage, endPercentage));
		
		
		
		// We just won our first game. Show the final tutorial. 
		if (TutorialManager.Instance.CurrentTutorialStep == TutorialStep.FirstTwoItemArrows){
			// Runs only on the FirstTwoItemArrows step, and the increment below moves the tutorial
			// past it.
			GameObject arrow = Instantiate(Resources.Load ("Prefabs/Tutorial/tutorialArrow")) as GameObject;
			arrow.transform.parent = this.transform;
			arrow.transform.localPosition = new Vector3(-15.0f,-270.0f,500.0f);
			arrow.transform.localEulerAngles = new Vector3(0.0f, 0.0f, 0.0f);
			
			TutorialManager.Instance.IncrementTutorialStep();
			
		}
		
		SetupCommonComponents(loc, textToDisplay);
		
		AchievementSystem.Instance.IncrementAchievementBlock(8, 1, 5);
		// This check runs after GainProgress, so it sees the level reached by this play.
		if(loc.CurrentLevel == Location.MAX_LEVEL)
			AchievementSystem.Instance.IncrementAchievementBlock(23, 1, 5);
	}
	
	/// <summary>
	/// Failure rewards scale with items found: a base of 10 XP with 3 items gives 30. No ally
	/// bonus, progress gain or slider animation applies. foundItems is not set here, so the close
	/// button uses whatever list it already holds.
	/// </summary>
	public virtual void OnFailure(Location loc, string textToDisplay, int numItemsFound)
	{
		currentLocation = loc;
		
		// Display the proper overlay
		successOverlay.SetActive(false);
		failureOverlay.SetActive(true);
		title.OnSetText("FAILURE");
		
		
		rewardXP.OnSetText( (loc.baseXPReward * numItemsFound).ToString() );
		rewardCoins.OnSetText( (loc.baseCoinReward * numItemsFound).ToString() );
		PlayerManager.Instance.CurrentXP += loc.baseXPReward * numItemsFound;
		PlayerManager.Instance.Coins += loc.baseCoinReward * numItemsFound;
		levelGainDisplay.OnSetText("+0%");
		levelGainDisplay.renderer.material.color = Color.red;
		
		// Set the slider's initial value
		currentLevelSlider.material.mainTextureOffset = new Vector2(loc.CurrentProgressPercent/100.0f - 0.5f,0.0f);
		
		SetupCommonComponents(loc, textToDisplay);
		AchievementSystem.Instance.IncrementAchievementBlock(9, 1, 5);

	}
	
	/// <summary>
	/// Shared by both results: sets the result text, the game HUD timer as mm:ss, and the location
	/// image, preferring SearchManager's image when set. HUDBase.Instance must be a GameHUD, or the
	/// cast throws.
	/// </summary>
	private void SetupCommonComponents(Location loc, string textToDisplay)
	{
		results.OnSetText(textToDisplay);
		timeSpent.OnSetText( GetFormattedTimeStr( ((GameHUD)HUDBase.Instance).myTimer.GetElapsedTime() ) );
		locationImage.material.mainTexture = SearchManager.Instance.locationImage == null ? loc.GetImage() : SearchManager.Instance.locationImage;
	}
	
	/// <summary>
	/// Moves the slider's texture offset from startPercent to endPercent over sliderAnimateTime
	/// seconds, one step per frame end.
	/// </summary>
	private	IEnumerator AnimateSlider(Renderer slider, float startPercent, float endPercent)
	{
		// The lerp parameter is elapsed time times this rate, so it reaches 1 after
		// sliderAnimateTime seconds, where Mathf.Lerp clamps it.
		float timeFactor = 1.0f /sliderAnimateTime;
		float elapsedTime = 0.0f;
		
		
		float			startPos = startPercent/100.0f - 0.5f;
		float			targetPos = endPercent/100.0f - 0.5f;
		
		slider.material.mainTextureOffset = new Vector2(startPos,0.0f) ;
		
		// The loop ends on game time, and the last line after it snaps to targetPos in case the
		// final frame fell short.
		float endTime = Time.time + sliderAnimateTime;
		Vector2 offset = Vector2.zero;
		while (Time.time < endTime){
			
			elapsedTime += Time.deltaTime;
			
			offset = new Vector2( Mathf.Lerp(startPos, targetPos, (elapsedTime * timeFactor)),0.0f);

			
			//This happens once, since we will be more than 0.5f away.
			if (offset.x >= 0.5f)
			{
				// On a rank-up, restarts from empty and shifts the target down one full bar. Going
				// from 80% to 110%, target 0.6 becomes -0.4, so the bar refills to 10%.
				startPos = -0.5f;
				targetPos -= 1;
				elapsedTime = 0.0f;
				
				currentLevelTitle.OnSetText( ((ChallengeLevels)currentLocation.CurrentLevel).ToString() );
				currentLevelIcon.material.mainTexture = currentLocation.GetRankIcon();
				
				GameObject  particle = (GameObject)Instantiate(rankLevelUpParticlePrefab);
				particle.transform.parent = rankLevelUpMount;
				particle.transform.localPosition = Vector3.zero;
				particle.transform.localEulerAngles = Vector3.zero;

				// Empties the before-play bar to match the new rank.
				currentLevelSlider.material.mainTextureOffset = new Vector2(-0.5f,0.0f);
				SoundManager.Instance.PlayEffect(rankUpSound);
				offset = new Vector2( Mathf.Lerp(startPos, targetPos, (elapsedTime * timeFactor)),0.0f);
				if (TutorialManager.Instance.hasntSeenOneOffTutorial(OneOffTutorials.LocationLevelUp)){
					
					//we are getting our button that we want to target to point to in phone, so we have to do extra work here
					if (Bootloader.Instance.IsPhone()){
						// On phones, the HUD camera takes its menu orthographic size only for this
						// conversion and is then set back to the game size.
						HUDBase.Instance.HUDCamera.orthographicSize = Bootloader.Instance.ORTHO_SIZE_PHONE_MENU;
					}
					// Maps the icon mount from the popup camera to screen space and back into HUD
					// world space, and flattens z so the tutorial points at the icon.
					Vector3 btn = HUDBase.Instance.HUDCamera.ScreenToWorldPoint(PopupManager.Instance.GetActivePopupCamera().WorldToScreenPoint(GameObject.Find("currentLevelIconMount").transform.position));
					btn.z = 0.0f;
					if (Bootloader.Instance.IsPhone()){
						HUDBase.Instance.HUDCamera.orthographicSize = Bootloader.Instance.ORTHO_SIZE_PHONE_GAME;
					}
					
					Debug.Log ("btn = " + btn);
					
					TutorialManager.Instance.OnSpawnTutorial(btn, Vector3.one, 0.0f, 30.0f, Vector3.zero, "You have just leveled up this location. Leveling up locations increase their rewards, but also the challenge.", false, true, true, OneOffTutorials.LocationLevelUp, "Trick");
				
				}
			}
			
			slider.material.mainTextureOffset = offset;
			yield return new WaitForEndOfFrame();
		}
		
		if (offset.x >= 0.5f)
		{
			
			GameObject  particle = (GameObject)Instantiate(rankLevelUpParticlePrefab);
			particle.transform.parent = rankLevelUpMount;
			particle.transform.localPosition = Vector3.zero;
			particle.transform.localEulerAngles = Vector3.zero;
		}
		currentLevelTitle.OnSetText( ((ChallengeLevels)currentLocation.CurrentLevel).ToString() );
		currentLevelIcon.material.mainTexture = currentLocation.GetRankIcon();
		slider.material.mainTextureOffset = new Vector2(targetPos,0.0f);    
	}
	
	//------------------------------------------------------------------------
	// Delegate responders
	//------------------------------------------------------------------------
	private void OnGUIButtonClicked(GUIButton b) {
		
        // Either close button loads the location's area scene, queues the found items' icons and
        // the coin and XP icons for the reward explosion, then destroys this screen.
        if(b.name == "btn_close" || b.name == "btn_X") {
			// Send the player back to the proper location
			MenuButtonClickSound.playButtonSound();
			SceneManager.Instance.OnLoadScene(currentLocation.area, true,false,false);
			
			// Award the player their items
			List<Texture2D> images = new List<Texture2D>();
			for(int i = 0; i < foundItems.Count; i++) {
				images.Add(foundItems[i].GetIcon());
			}
			RewardExplosionManager.Instance.AddExplosionItems(images);
			int coinReward;
			// Coin and XP icons are queued only if the shown reward text parses as a positive
			// number, so a failure with no items adds neither.
			if (Int32.TryParse(rewardCoins.GetComponent<TextMesh>().text, out coinReward)) {
				if (coinReward > 0) {
					RewardExplosionManager.Instance.AddExplosionItem(Resources.Load("RewardIcons/Coins") as Texture2D);
				}
			}
			int xpReward;
			if (Int32.TryParse(rewardXP.GetComponent<TextMesh>().text, out xpReward)) {
				if (xpReward > 0) {
					RewardExplosionManager.Instance.AddExplosionItem(Resources.Load("RewardIcons/Experience") as Texture2D);
				}
			}
			
			RewardExplosionManager.Instance.playSoundEffectOnNextRewardExplosion(true);
			
			// Destroy this end game screen
			Destroy(this.gameObject);
			
			// Throw an interstitial, whether or not one actually appears is determined by the events file
			LGW3IManager.Instance.interstitialEventHappened(1);
        }
    }
	
	//------------------------------------------------------------------------
	// Helpers
	//------------------------------------------------------------------------
	private string GetFormattedTimeStr(int timeSpent)
	{
		// Builds mm:ss with zero padding below 10, so 125 seconds gives 02:05. Minutes are not
		// capped, so 6000 seconds gives 100:00.
		string formattedFinalTime = string.Empty;
		int minutes = timeSpent / 60;
		if (minutes < 10) formattedFinalTime += "0";
		formattedFinalTime +=  minutes + ":";
		int seconds = timeSpent % 60;
		if (seconds < 10) formattedFinalTime += "0";
		formattedFinalTime += seconds;
		
		return formattedFinalTime;
	}
}
