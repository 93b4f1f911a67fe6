/*
 * Holds the player's coins, gems, credentials and timed bonuses, and passes currency, XP, level
 * and energy changes through property setters. The setters apply ally and timed bonuses, record
 * achievements and analytics, save values and refresh whichever HUD is present. On Start a
 * coroutine signs in with a device-derived guest email and hashed password; on success it loads
 * account state and definitions. OnAccountStateLoaded then reads saved coin and gem counts, and
 * OnDefinitionsLoaded loads sounds and starts the playtime reward loop. Item purchases and ally
 * hiring spend through the Coins and Gems setters, so spending is tracked the same way as any
 * other change.
 */
using VELTAVIK;
using LitJson;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LumenWorks.Framework.IO.Csv;
using System.Linq;

public class PlayerManager : MonoBehaviour
{
	/// <summary>
	/// Set in Awake; Instance is null until this object has awoken.
	/// </summary>
	private static PlayerManager instance;
	
	#region Data
	/// <summary>
	/// This is the raw count. Writing it directly, as BuyCoins and OnAccountStateLoaded do, skips
	/// the bonuses, analytics and achievements that the Coins setter applies.
	/// </summary>
	[VELTAVIKData]
	private int coins;
	
	[VELTAVIKData]
	private string userID = string.Empty;
	[VELTAVIKData]
	private int characterID = -1; //-1 means not set
	private int currentCharacterId;
	
	/// <summary>
	/// While this is true, CharacterID returns characterIDOverride, but assigning CharacterID still
	/// writes characterID.
	/// </summary>
	public bool overrideCharacterID = false;
	public int characterIDOverride = 0;
	
	/// <summary>
	/// Timed bonuses are kept in award order. They are stored as one '*'-joined entry and pruned of
	/// expired ones on every save and load.
	/// </summary>
	public List<GenericBonus> genericBonuses = new List<GenericBonus>();
	
	/// <summary>
	/// The starting value of 60 stays only if the account state has no GEMS entry; otherwise
	/// OnAccountStateLoaded replaces it.
	/// </summary>
	[VELTAVIKData]
	private int gems = 60;
	#endregion
	
	#region Authentication Variables
	/// <summary>
	/// Both credentials come from PlayerPrefs or SetAccountInfo; the password is always the hash of
	/// the email.
	/// </summary>
	private string userPassword = string.Empty;
	private string userEmail = string.Empty;
	#endregion
	
	#region Resources
	private const string GENERIC_BONUSES = "GENERIC_BONUSES";
	#endregion
	
	#region Properties
	public static PlayerManager Instance
	{
		get
		{
			return instance;
		}
	}
	
	public string UserID
	{
		get { return userID; }
	}
	
	public int CharacterID
	{
		get
		{
			if(overrideCharacterID)
			{
				return characterIDOverride;
			}
			
			return characterID;
		}
		set { characterID = value; }
	}
	
	public string deviceID { get; set; }
	
	public string UserEmail
	{
		get { return userEmail; }
	}
	#endregion
	
    /// <summary>
    /// Each call appends a new bonus, even one of a type that is already present, so bonuses of the
    /// same type stack in the Coins and CurrentXP setters.
    /// </summary>
    public void AddNewBonus(BonusType bonusType, int bonusAmount, int duration)
	{
		Debug.Log("adding bonus: " + bonusType.ToString() + " with amount: " + bonusAmount + " for duration: " + duration);
		genericBonuses.Add(new GenericBonus(bonusType, bonusAmount, duration));
		saveGenericBonuses();
	}
	
	public void AddNewBonus(BonusType bonusType, int bonusAmount, int duration, uint timeAwarded)
	{
		genericBonuses.Add(new GenericBonus(bonusType, bonusAmount, duration, timeAwarded));
		saveGenericBonuses();
	}
	
	/// <summary>
	/// Expired bonuses are gathered first and removed in a second pass, because removing from a
	/// List while iterating it with foreach throws.
	/// </summary>
	public void clearExpiredGenericBonuses()
	{
		List<GenericBonus> genericBonusesToRemove = new List<GenericBonus>();
		foreach(GenericBonus bonus in genericBonuses)
		{
			if(bonus.hasExpired())
			{
				Debug.Log("removing bonus: " + bonus.bonusType + " because it has expired");
				genericBonusesToRemove.Add(bonus);
			}
		}
		
		foreach(GenericBonus bonus in genericBonusesToRemove)
		{
			genericBonuses.Remove(bonus);
		}
	}
	
	/// <summary>
	/// Expired bonuses are pruned before serialising, so the saved entry holds only live ones.
	/// </summary>
	private void saveGenericBonuses()
	{
		clearExpiredGenericBonuses();
		
		string saveString = string.Empty;
		foreach(GenericBonus bonus in genericBonuses)
		{
			// Each part is prefixed with '*', so the save strings of bonuses A and B give "*A*B",
			// which trims to "A*B". A save string must therefore never contain '*' itself.
			saveString += "*" + bonus.makeSaveString();
		}
		//remove the leading *
		if(saveString.Length > 0)
		{
			saveString = saveString.Substring(1);
		}
		
		PlayerStateManager.Instance.AddEntry(GENERIC_BONUSES, saveString, false);
	}
	
	public void LoadGenericBonuses()
	{
		// The list is replaced rather than appended to, so calling this again does not duplicate
		// bonuses.
		genericBonuses = new List<GenericBonus>();
		if(PlayerStateManager.Instance.ContainsEntry(GENERIC_BONUSES))
		{
			string genericBonusesSaveString = PlayerStateManager.Instance.GetEntry(GENERIC_BONUSES);
			if(genericBonusesSaveString.Length > 0)
			{
				string[] bonusSaveStrings = genericBonusesSaveString.Split('*');
				foreach(string saveString in bonusSaveStrings)
				{
					// Empty parts from doubled or trailing separators are skipped instead of being
					// parsed.
					if(saveString.Length > 0)
					{
						genericBonuses.Add(GenericBonus.loadSaveString(saveString));
					}
				}
			}
		}
		
		clearExpiredGenericBonuses();
	}
	
	#region Treasure Binding
	public int Coins
	{	
		get
		{
			return coins;			
		}
		
		set
		{
			// The bonus percentage is the sum over active allies with a coin bonus and active
			// generic coin bonuses. It applies only when coins increase.
			int coinBonusAmount = 0;
			foreach(Ally ally in AllyManager.Instance.GetAllies())
			{
				if(ally.IsActive && ally.bonus == BonusType.Coins)
				{
					coinBonusAmount = coinBonusAmount + ally.bonusAmount;
				}
			}
			
			foreach(GenericBonus bonus in genericBonuses)
			{
				if(bonus.bonusType == BonusType.Coins && bonus.isActive())
				{
					coinBonusAmount = coinBonusAmount + bonus.bonusAmount;
				}
			}
			
			// Example: coins 100, value 150, total bonus 20 gives diff 50 and a stored value of
			// 150 + round(50 × 0.2) = 160.
			int diff = (int)(value - coins);
			int valueToAssign = (int)value;
			
			//Adding Coins
			if(diff > 0)
			{
				Dictionary<string, string> flurryparams = FlurryDictionaryCreator.createFlurryDictionary();
                flurryparams.Add("delta", diff.ToString());
				
				//figure out bonus
				valueToAssign = valueToAssign + Mathf.RoundToInt(diff * ((float)coinBonusAmount / 100f));
				
				FlurryAndroid.logEvent("coins_earned", flurryparams);
				// The hall-of-fame total grows by the pre-bonus diff, not by the bonus coins.
				HallOfFameManager.Instance.Treasures += (int)diff;
			}
			else
			{
				// Spending and zero changes land here, so a zero change adds zero to the
				// spent-coins achievement.
				AchievementSystem.Instance.IncrementAchievementBlock((int)Achievement.SpentCoins, Mathf.Abs(diff));
			}
			
			coins = valueToAssign;
			
			// The bonus-adjusted value is what gets saved, and it is saved before the HUD
			// refreshes.
			AccountStateManager.Instance.AddEntry("COINS", coins.ToString(), true);
			updateHUD();
		}
	}
	
	public int Gems
	{
		get
		{
			return gems;
		}
		set
		{
			// Gems get no bonus: the new value is stored as given, and only increases count toward
			// achievements and treasures.
			int diff = (int)(value - gems);
			gems = value;
			
			//Adding Gems
			if(diff > 0)
			{
				Dictionary<string, string> flurryparams = FlurryDictionaryCreator.createFlurryDictionary();
                flurryparams.Add("delta", diff.ToString());
				
				AchievementSystem.Instance.IncrementAchievementBlock((int)Achievement.UnlockedGems, diff);
				FlurryAndroid.logEvent("gems_earned", flurryparams);
				HallOfFameManager.Instance.Treasures += (int)diff;
			}
			
			AccountStateManager.Instance.AddEntry("GEMS", ((int)value).ToString(), true);
			updateHUD();
		}
	}
	#endregion
	
	#region In-App Purchasing
	public void BuyCoins(int amnt)
	{
		Dictionary<string, string> flurryParams = FlurryDictionaryCreator.createFlurryDictionary();
		flurryParams.Add("delta", amnt.ToString());
        // This adds to the field directly, so bought coins get no bonus and are not counted in the
        // hall of fame or coins_earned.
        coins += amnt;
		AccountStateManager.Instance.AddEntry("COINS", Coins.ToString(), false);
		updateHUD();
		
		UnityVeltavikPlugin.SendGeneralEvent("buy_coins",
			new Dictionary<string, object>
			{
				{"delta", amnt}
			});
		
		FlurryAndroid.logEvent("buy_coins", flurryParams);
	}
	
	public void BuyGems(int amnt)
	{
		Dictionary<string, string> flurryParams = FlurryDictionaryCreator.createFlurryDictionary();
		flurryParams.Add("delta", amnt.ToString());
        // This goes through the Gems setter, so bought gems do count toward achievements,
        // treasures and gems_earned.
        Gems += amnt;
		
		UnityVeltavikPlugin.SendGeneralEvent("buy_gems",
			new Dictionary<string, object>
			{
				{"delta", amnt}
			});
		
		FlurryAndroid.logEvent("buy_gems", flurryParams);
	}
	#endregion

	#region Character Info
    public string Username
	{		
		get
		{ 
			return CharacterManager.Instance.PlayerConfiguration.name; 
		}
        set
		{
            // Renaming saves the whole player configuration right away.
            CharacterManager.Instance.PlayerConfiguration.name = value;
			CharacterManager.Instance.SavePlayerConfiguration();
            updateHUD();
		}	
	}
	
	/// <summary>
	/// A null-guarded read for the data attribute that returns "N/A" before the character manager
	/// or configuration exists, where the Username getter would throw.
	/// </summary>
	[VELTAVIKData("username", false, "*")]
	private string getCurrentUserName()
	{
		if(CharacterManager.Instance == null)
		{
			return "N/A";
		}
		if(CharacterManager.Instance.PlayerConfiguration == null)
		{
			return "N/A";
		}
		return CharacterManager.Instance.PlayerConfiguration.name;
	}
	
	public int CurrentLevel
	{		
		get
		{ 
			return CharacterManager.Instance.CurrentLevel;	
		}
        set
		{
            CharacterManager.Instance.CurrentLevel = value;
			CharacterManager.Instance.SavePlayerConfiguration();
            updateHUD();
		}	
	}
	
	public int CurrentXP
	{		
		get
		{ 
			return CharacterManager.Instance.CurrentXP;			
		}
        set
		{					
			// Unlike Coins, this sums every ally with an experience bonus without checking
			// IsActive. Active generic experience bonuses are added as well.
			int xpBonusAmount = 0;
			foreach(Ally ally in AllyManager.Instance.GetAllies())
			{
				if(ally.bonus == BonusType.Experience)
				{
					xpBonusAmount = xpBonusAmount + ally.bonusAmount;
				}
			}
			
			foreach(GenericBonus bonus in genericBonuses)
			{
				if(bonus.bonusType == BonusType.Experience && bonus.isActive())
				{
					xpBonusAmount = xpBonusAmount + bonus.bonusAmount;
				}
			}

			// Example: CurrentXP 200, value 300, bonus 10 gives xpDiff 100 and assigns 300 +
			// round(100 × 0.1) = 310; a decrease is assigned as given.
			int xpDiff = (int)(value - CharacterManager.Instance.CurrentXP);
			int valueToAssign = (int)value;
			
			if(xpDiff > 0)
			{
				valueToAssign = valueToAssign + Mathf.RoundToInt(xpDiff * ((float)xpBonusAmount / 100f));
			}
			
			CharacterManager.Instance.CurrentXP = valueToAssign; 
            updateHUD();
		}	
	}
	#endregion

	#region Energy Binding
	public int MaxEnergy
	{
		get { return (int)CharacterManager.Instance.MaxEnergy; }
		set { CharacterManager.Instance.MaxEnergy = value; updateHUD(); }
	}
	
	public int CurrentEnergy
	{
		get { return (int)CharacterManager.Instance.CurrentEnergy; }
		// The value is capped at MaxEnergy only; there is no lower bound.
		set { CharacterManager.Instance.CurrentEnergy = Mathf.Min(value, CharacterManager.Instance.MaxEnergy); updateHUD(); }
	}

    public int costToChangeName = 5;
	#endregion

	void Awake()
    {
		instance = this;	
    }

    void Start()
    {
		// Set to a non-empty placeholder before DoLogin starts, which reads deviceID.
		deviceID = "<blank>";
		StartCoroutine("DoLogin");
    }

    void OnVeltavikInit()
	{
		UnityVeltavikPlugin.TrackObject(this);
	}

    /// <summary>
    /// This method returns a (semi)unique string for a user based on their device identifier. 
    /// </summary>
    /// <remarks>
    /// The results should not be used for anything outside of identifying the user for purposes of establishing a guest account.
    /// 
    /// The value returned is hashed because the value passed into the system for username defines the length
    /// of the username. Since the UDIDs can be different lengths, it needs to be in a consistent format.
    /// </remarks>
	public static string GenerateUserEmail()
	{
		string udid = SecureUDIDInterface.getSecureUDID();
		if(udid == null)
		{
			// Every device without a UDID hashes this same text, so all such devices get the same
			// guest email.
			udid = "super guest, since it will be common to all people";
		}
        
		string udidHash = SecureUDIDInterface.GetMD5Hash(udid);
		
		return udidHash + "@guest2";
	}
	
	/// <summary>
	/// Both values are written to PlayerPrefs and saved at once, so the next launch of DoLogin
	/// reuses them.
	/// </summary>
	public void SetAccountInfo(string email)
	{
		userEmail = email;
		PlayerPrefs.SetString("USER_EMAIL", userEmail);
		
		userPassword = GetPassword(email);
		PlayerPrefs.SetString("USER_PASSWORD", userPassword);
		
		PlayerPrefs.Save();
	}
	
	public static string GetPassword(string email)
	{
		return SecureUDIDInterface.GetMD5Hash(email);
	}
	
	public void Login(System.Action success, System.Action<string> failure)
	{
		// Each Login call regenerates credentials from the device, replacing any stored email. The
		// success callback ignores the returned id, so userID is not set here.
		SetAccountInfo(GenerateUserEmail());
		
		WebRequestManager.Instance.SignIn(userEmail, userPassword, deviceID, true, // register if it doesn't exist
			(id) => 
			{	
				success();
			},
			(error)=>
			{
				Debug.Log(error);
				failure(error);
			});
	}
	
	private IEnumerator DoLogin()
	{		
		// Waits at most 30 frames for deviceID to become non-empty, then signs in regardless.
		int deviceID_kill = 30; //wait 30 frames	
        while(string.IsNullOrEmpty(deviceID) && deviceID_kill-- > 0)
			yield return null;
			
		// Credentials are generated only on first run; after that the stored email and password
		// are used.
		if(!PlayerPrefs.HasKey("USER_EMAIL"))
			SetAccountInfo(GenerateUserEmail());
		
		userPassword = PlayerPrefs.GetString("USER_PASSWORD", userPassword);
		userEmail = PlayerPrefs.GetString("USER_EMAIL", userEmail);
		
		// In the editor, with the flag set, a configured development email replaces the stored
		// one, and the password is derived from it the same way.
		if(Bootloader.Instance.useDevelopmentUserEmail && Application.isEditor)
		{
			userEmail = Bootloader.Instance.developmentUserEmail;
			userPassword = SecureUDIDInterface.GetMD5Hash(userEmail);
		}
		
		WebRequestManager.Instance.SignIn(userEmail, userPassword, deviceID, true, // register if it doesn't exist
			(id) => 
			{	
				// userID is set before account state loads, and definition loading starts only
				// after a successful sign-in; on failure neither happens.
				userID = id;

				AccountStateManager.Instance.Load();
				
				DefinitionLoader.Instance.EarlyLoad();
			},
			(error)=>
			{
				Debug.Log(error);
			});
	}

	private void OnAccountStateLoaded()
	{
		// Stored strings are parsed with int.Parse, which throws on non-numeric text; a missing
		// entry keeps the current field value.
		coins = int.Parse(AccountStateManager.Instance.GetEntry("COINS", coins.ToString()));
		gems = int.Parse(AccountStateManager.Instance.GetEntry("GEMS", gems.ToString()));
	}
	
    //Audio
    AudioClip buyWithCoinSound;
    AudioClip buyWithGemSound;
    AudioClip recruitAllySound;

	
	private void OnDefinitionsLoaded()
	{
        buyWithCoinSound = Resources.Load("Sounds/Effects/Gems and Coins/Purchase Item With Coins") as AudioClip;
        buyWithGemSound = Resources.Load("Sounds/Effects/Gems and Coins/Purchase Item With Gems") as AudioClip;
        recruitAllySound = Resources.Load("Sounds/Effects/Recruit Ally") as AudioClip;
		// The playtime loop starts once definitions have loaded, along with the purchase and
		// recruit sounds used later.
		StartCoroutine("AwardForGameplayTime");
	}
	
	private IEnumerator AwardForGameplayTime()
	{
		while(true)
		{
			yield return new WaitForSeconds(60);
			// Adds 1/60 every 60 seconds, which comes to one unit per hour of play.
			AchievementSystem.Instance.IncrementAchievementBlock((int)Achievement.HugeGrind, 1d / 60d);
		}
	}
	
	#region Display Helpers
	private MapHUD currentMapHUD;
	private void updateHUD()
	{
		// The MapHUD lookup is cached once found; the CharacterSelector fallback is searched for
		// on every call.
		if(currentMapHUD == null)
		{
			currentMapHUD = FindObjectOfType(typeof(MapHUD)) as MapHUD;
		}
		
		if(currentMapHUD != null)
		{
			currentMapHUD.OnUpdatePlayerInfo();
		}
		else //then it might be the wardrobe
		{
			var characterSelector = FindObjectOfType(typeof(CharacterSelector)) as CharacterSelector;
			if(null != characterSelector)
			{
				characterSelector.OnUpdatePlayerInfo();
			}
		}
	}
	#endregion
    #region Item Purchasing
    private bool PurchaseItem(Item item)
    {
        // A coin price takes precedence: if coinCost is set, gemCost is never considered, even
        // when the player cannot afford the coin price.
        if (item.coinCost != null)
        {
            if (Instance.Coins >= (int)item.coinCost)
            {
                //Sound
                SoundManager.Instance.PlayEffect(buyWithCoinSound);

                InventoryManager.Instance.AddItem(item, (int)item.storeQuantity, true);
                // Spending through the Coins setter gives a negative diff, so the spent-coins
                // achievement is updated.
                Instance.Coins -= (int)item.coinCost;
                return true;
            }
            return false;
        }
        if (item.gemCost != null)
        {
            if (Instance.Gems >= (int)item.gemCost)
            {
                //Sound
                SoundManager.Instance.PlayEffect(buyWithGemSound);

                InventoryManager.Instance.AddItem(item, (int)item.storeQuantity, true);
                Instance.Gems -= (int)item.gemCost;
                return true;
            }
            return false;
        }
        return false;
    }
	
	/// <summary>
	/// Achievements are counted only after a successful purchase, and charm and weapon counts are
	/// added on top of the general item count.
	/// </summary>
	public bool OnAttemptItemPurchase(Item item)
    {
        if (PurchaseItem(item))
        {
            AchievementSystem.Instance.IncrementAchievementBlock((int)Achievement.ItemsBought, 1);
            if (item.type == ItemType.Charm)
            {
                AchievementSystem.Instance.IncrementAchievementBlock((int)Achievement.CharmsBought, 1);
            }
            if (item.type == ItemType.Weapon)
            {
                AchievementSystem.Instance.IncrementAchievementBlock((int)Achievement.WeaponBought, 1);
            }
            return true;
        }
        return false;
    }
	#endregion
	
	#region Ally Recruitment
    /// <summary>
    /// Story characters skip both the coin check and the ally-limit check, which compares the ally
    /// count with CurrentFriendEnergy, but their coinCost is still deducted.
    /// </summary>
    public Ally OnAttemptAllyHire(Ally allyToHire)
    {
        //Check if it is a story character
        if (allyToHire.isStoryCharacter || (Instance.Coins >= (int)allyToHire.coinCost && AllyManager.Instance.GetAllyCount() < (int)CharacterManager.Instance.CurrentFriendEnergy))
        {
            //Sound
            SoundManager.Instance.PlayEffect(recruitAllySound);

            Instance.Coins -= (int)allyToHire.coinCost;

            return AllyManager.Instance.OnAddAlly(allyToHire);
        }
        return null;
    }

    public Ally OnAttemptAllyRehire(Ally allyToHire)
    {
        // The rehire price is coinCost × ALLY_REFRESH_DISCOUNT truncated to int; for example, a
        // cost of 100 with a discount of 0.5 charges 50.
        if (Instance.Coins >= (int)(allyToHire.coinCost * AllyManager.Instance.ALLY_REFRESH_DISCOUNT))
        {
            Instance.Coins -= (int)(allyToHire.coinCost * AllyManager.Instance.ALLY_REFRESH_DISCOUNT);
            return AllyManager.Instance.OnRehireAlly(allyToHire);
        }
        return null;
    }
	#endregion
}
