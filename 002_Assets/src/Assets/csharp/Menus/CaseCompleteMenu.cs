/*
 * Fills the completion screen for a finished case or mystery and sends its rewards off when the
 * player dismisses it. Each display method sets the character picture, shrinks the description box
 * below the title, and fills up to five required-item icons and up to two reward icons. It writes
 * the coin total including ally bonuses, then reports the quest complete to QuestManager. The
 * button handler reads those renderers and the coin text back to queue reward-explosion icons.
 * PlayQuipFor plays a short character voice clip after a delay.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class CaseCompleteMenu : MonoBehaviour
{
	public TextProcessor title;
	public TextProcessor description;
	public Renderer[] itemsCollected;
	public Renderer clueRewardItem;
	public Transform phonePicMount;
	public Transform bgMount;
	public TextMesh coinRewardText;
	public Renderer[] itemRewards;
	
	public void OnDisplayCase(Case caseToDisplay)
	{
		//load character into phone pic and setup background if scene file exists
		if(caseToDisplay.character != null)
		{
			GameObject pic;
			NPCController npcController = null;
			// A character with a controller in the current area map uses its live default
			// expression and its background. Otherwise the character's own phone picture is used
			// with no background.
			if(AreaMap.Instance != null)
			{
				npcController = AreaMap.Instance.GetNPCControllerFromScene(caseToDisplay.character);
			}
		
			if(AreaMap.Instance != null && npcController != null)
			{
			    pic = Instantiate(npcController.myCharacter.GetCharacterEmotion(Expression.Default)) as GameObject;
				CharacterInfo c_info = pic.GetComponent<CharacterInfo>();
				if(c_info != null)
				{
					c_info.SetName(npcController.myCharacter.GetBaseName());
				}
				
				//load background
			    GameObject bg = Instantiate(Resources.Load("Backgrounds/Prefabs/" + npcController.backgroundSceneName) as GameObject) as GameObject;
				bg.transform.parent = bgMount;
				bg.transform.localPosition = Vector3.zero;
				bg.transform.localEulerAngles = Vector3.zero;
				bg.transform.localScale = Vector3.one;
			}
			else
			{
				pic = Instantiate(caseToDisplay.character.GetPhonePic()) as GameObject;
			}
			pic.transform.parent = phonePicMount;
			pic.transform.localPosition = Vector3.zero;
			pic.transform.localEulerAngles = Vector3.zero;
			
			// The phone ring plays only when no scene controller was found.
			StartCoroutine(PlayQuipFor(caseToDisplay.character.GetBaseName(), npcController == null)); 
		}
		
		//shorten text based on size
		BoxCollider titleBuff = title.GetComponent<BoxCollider>();
		BoxCollider descriptonBuff = description.GetComponent<BoxCollider>();
		title.OnSetText(caseToDisplay.title);
		// The description box loses the title box's height before its text is set, so the text
		// fits the space left.
		descriptonBuff.size -= new Vector3(0, titleBuff.size.y, 0);
		description.OnSetText(caseToDisplay.description);
		
		
		// The display has five required-item slots; extra items are not shown.
		for(int i = 0;  i < Mathf.Min(5, caseToDisplay.itemsRequired.Count); ++i)
		{
			Item item = caseToDisplay.itemsRequired[i];		
			itemsCollected[i].material.mainTexture = item.GetIcon();
		}
		
		//load reward item icons
		clueRewardItem.renderer.material.mainTexture = caseToDisplay.clueReward.GetIcon();
		
		//load reward coin text
		int bonusCoins = GetBonusCoins();
		if(bonusCoins > 0)
		{
			// Green marks a total that includes an ally bonus.
			coinRewardText.renderer.material.color = Color.green;
		}
		// The format adds group separators, so 12500 shows as "12,500" in a culture that uses
		// commas. The button handler parses this text back.
		coinRewardText.text = string.Format("{0:#,0}", (caseToDisplay.cashReward + bonusCoins));
		
		
		//load item reward icons
		for (int i = 0; i < Mathf.Min(2, caseToDisplay.itemRewards.Count); ++i)
		{
			itemRewards[i].material.mainTexture = caseToDisplay.itemRewards[i].GetIcon();
		}
		// Unused reward slots are deactivated; the button handler later skips inactive ones.
		for(int i = caseToDisplay.itemRewards.Count; i < 2; ++i)
		{
			itemRewards[i].gameObject.SetActive(false);
		}
		
		QuestManager.Instance.OnCompleteQuest(caseToDisplay);
	}
	
	private int GetBonusCoins()
	{
		// Sums bonusAmount over allies that are active and give coins; it returns 0 when there are
		// none.
		int bonus = 0;
		
		IEnumerable<Ally> allies = AllyManager.Instance.GetAllies();
		foreach(Ally ally in allies)
		{
			if(ally.bonus == BonusType.Coins && ally.IsActive)
			{
				bonus += ally.bonusAmount;
			}
		}
		
		return bonus;
	}
	
	
	public void OnDisplayMystery(Mystery mysteryToDisplay)
	{
		//load character into phone pic
		if(mysteryToDisplay.character != null)
		{
			GameObject pic = Instantiate(mysteryToDisplay.character.GetPhonePic()) as GameObject;
			pic.transform.parent = phonePicMount;
			pic.transform.localPosition = Vector3.zero;
			pic.transform.localEulerAngles = Vector3.zero;
		}
		
		//shorten text based on size
		BoxCollider titleBuff = title.GetComponent<BoxCollider>();
		BoxCollider descriptonBuff = description.GetComponent<BoxCollider>();
		title.OnSetText("Mystery Solved!");
		descriptonBuff.size -= new Vector3(0, titleBuff.size.y, 0);
		description.OnSetText(mysteryToDisplay.description);
		
		// Unlike the case version, unused required-item slots are disabled here.
		for(int i = 0;  i < 5; ++i)
		{
			if(i < mysteryToDisplay.itemsRequired.Count)
			{
				Item item = mysteryToDisplay.itemsRequired[i];		
				itemsCollected[i].material.mainTexture = item.GetIcon();
			}
			else
			{
				itemsCollected[i].enabled = false;
			}
		}
		
		
		//load reward item icons
		clueRewardItem.renderer.material.mainTexture = mysteryToDisplay.itemRewards[0].GetIcon();
		
		//load reward coin text
		int bonusCoins = GetBonusCoins();
		if(bonusCoins > 0)
		{
			coinRewardText.renderer.material.color = Color.green;
		}
		coinRewardText.text = string.Format("{0:#,0}", (mysteryToDisplay.cashReward + bonusCoins));
		
		
		//load item reward icons
		for (int i = 0; i < Mathf.Min(2, mysteryToDisplay.itemRewards.Count); ++i)
		{
			itemRewards[i].material.mainTexture = mysteryToDisplay.itemRewards[i].GetIcon();
		}
		for(int i = mysteryToDisplay.itemRewards.Count; i < 2; ++i)
		{
			itemRewards[i].gameObject.SetActive(false);
		}
		
		QuestManager.Instance.OnCompleteQuest(mysteryToDisplay);
	}
	
	
	private void OnGUIButtonClicked(GUIButton b)
	{
		if(b.name == "btn_accept" || b.name == "btn_close")
		{
			MenuButtonClickSound.playButtonSound();
			// Destroy takes effect after the current frame, so the renderers read below are still
			// there.
			Destroy(this.gameObject);
			
			if(TutorialManager.Instance.CurrentTutorialStep == TutorialStep.TenthSealedLetterBlocker)
			{
				// do something different here for the part of the tutorial where the player earns a Sealed Letter!
				GameObject newEx = Instantiate(Resources.Load("Prefabs/RewardExplode")) as GameObject;
	            // The explosion appears where the world origin lands on screen, mapped into the
	            // HUD camera's space.
	            newEx.transform.position = HUDBase.Instance.HUDCamera.ScreenToWorldPoint(Camera.main.WorldToScreenPoint(Vector3.zero));
	            RewardExplosion rExp = newEx.GetComponent<RewardExplosion>();
				rExp.SpawnItemFromCharacter(DefinitionLoader.Instance.GetItem("Sealed Letter", true));
			}
			else
			{
				RewardExplosionManager.Instance.AddExplosionItem(clueRewardItem.material.mainTexture as Texture2D);
	
				for(int i = 0; i < Mathf.Min(2, itemRewards.Length); ++i)
				{
					if(itemRewards[i].gameObject.activeInHierarchy)
					{
						RewardExplosionManager.Instance.AddExplosionItem(itemRewards[i].material.mainTexture as Texture2D);
					}
				}
				
				//add the coin image to the reward explosion
				int coins;
				// Uses the same separators the label was formatted with. The coin icon is added
				// only when the shown total is above zero.
				if(int.TryParse(coinRewardText.text, NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out coins) && coins > 0)
				{
					RewardExplosionManager.Instance.AddExplosionItem(Resources.Load("RewardIcons/Coins") as Texture2D);
				}
			}
		}
	}
	
	private IEnumerator PlayQuipFor(string characterName, bool playPhoneRinging)
	{
		// Play a phone ringing as if we used the call button
		if(playPhoneRinging)
		{
			// some delay to handle how long it takes us to load everything
			yield return new WaitForSeconds(.2f);
			
			AudioClip ring = Resources.Load("Sounds/Effects/ShortPhoneRing") as AudioClip;
			SoundManager.Instance.PlayEffect(ring);
			
			// The wait covers the clip length plus 0.3 seconds, so the quip follows the ring.
			yield return new WaitForSeconds(ring.length + .3f);
		}
		else // Just play a bit of a delay for the quip audio
		{
			yield return new WaitForSeconds(.8f);
		}
		
		// Find complete / request audio example
		string completePath = "Sounds/Quips/" + characterName + "/Complete";
		string requestPath = "Sounds/Quips/" + characterName + "/Mission";
		
		// Clips from the character's Complete and Mission folders go into one pool.
		List<string> results = new List<string>(15);
		
		results.AddRange(ResourcesManifest.Instance.GetFolderContentsFullPath(completePath, false));
		results.AddRange(ResourcesManifest.Instance.GetFolderContentsFullPath(requestPath, false));
		
		if(results.Count > 0)
		{
			// The integer Range excludes its upper bound, so any index in the pool can be chosen.
			int index = UnityEngine.Random.Range(0, results.Count);
			
			AudioClip toPlay = Resources.Load(results[index]) as AudioClip;
			
			SoundManager.Instance.PlayEffect(toPlay);
		}
	}
}
