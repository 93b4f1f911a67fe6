/*
 * Applies and shows a level-up when the popup starts. It works out the new level, reports the
 * gains in energy, power and gems, writes the new values into PlayerManager and lists the rooms
 * and fae powers the new level unlocks. The gains are measured against the old level, so FillInfo
 * reads PlayerManager.CurrentLevel before overwriting it. Closing, by button or after a successful
 * Facebook post, grants one upgrade point and queues reward icons for the gains shown.
 */
using UnityEngine;
using System.Collections.Generic;
using static SocialNetworking;

public class LevelUpMenu : MonoBehaviour
{

    public TextProcessor levelNum;
    public TextProcessor levelUpDescription;
    public TextProcessor energy;
    public TextProcessor friendEnergy;
    public TextProcessor gems;
    public Scroller itemsScroller;

    public AudioClip soundEffect;

    public GameObject itemPrefab;

    void Start()
    {
        FillInfo();
    }

    public void FillInfo()
    {
        int oldMaxPower = DefinitionLoader.Instance.GetLevelingInfo(PlayerManager.Instance.CurrentLevel).MaxPower;
        int oldEnergy = CharacterManager.Instance.MaxEnergy;
        int oldMaxEnergy = DefinitionLoader.Instance.GetLevelingInfo(PlayerManager.Instance.CurrentLevel).MaxEnergy;
        // Energy above the level table's maximum carries over, e.g. table max 50 with
        // CharacterManager max 60 gives a bonus of 10; if the new level's table max is 55,
        // newMaxEnergy is 65 and the label reads +5.
        int equipBonus = oldEnergy - oldMaxEnergy;
        int newLvl = CharacterManager.Instance.CalculateCurrentLevel();
        LevelingInfo info = DefinitionLoader.Instance.GetLevelingInfo(newLvl);
        int newMaxEnergy = info.MaxEnergy + equipBonus;

        PlayerManager.Instance.CurrentLevel = newLvl;
        levelNum.OnSetText("" + newLvl);
        levelUpDescription.OnSetText("You've reached level " + newLvl + "! Your Energy and Strength have been fully restored.");
        energy.OnSetText("+" + (newMaxEnergy - oldEnergy));
        friendEnergy.OnSetText("+" + (info.MaxPower - oldMaxPower));

        int gemAmt = info.GemReward;
        
        gems.OnSetText("+" + (gemAmt));

        PlayerManager.Instance.Gems += gemAmt;
        PlayerManager.Instance.MaxEnergy = newMaxEnergy;
        // Energy is refilled to the new maximum rather than raised by the gain.
        PlayerManager.Instance.CurrentEnergy = PlayerManager.Instance.MaxEnergy;

        // Check for any stuff we have unlocked
        List<Room> rooms = DefinitionLoader.Instance.GetRoomsUnlockedAtLevel(newLvl);
        List<string> faePowers = DefinitionLoader.Instance.GetFaePowerAvailabilityAtLevel(CharacterManager.Instance.PlayerConfiguration.faeType, newLvl);
        List<object> unlockedObjects = new List<object>();

        foreach (Room r in rooms) 
		{
			unlockedObjects.Add (r);
        }

        foreach (string faePowName in faePowers)
        {
            // Each newly available fae power is shown at its level 1 spec.
            FaePowerSpec faeSpec = DefinitionLoader.Instance.GetFaePowerSpec(faePowName, 1);
            unlockedObjects.Add(faeSpec);
        }

        foreach (object unlocked in unlockedObjects)
        {
            GameObject prefab = Instantiate(itemPrefab) as GameObject;
            NowAvailableItem nai = prefab.GetComponent<NowAvailableItem>();
            // The entry is chosen by exact runtime type; a fae power is shown through the item its
            // spec names.
            if (unlocked.GetType() == typeof(Room))
            {
                nai.InitializeRoom((Room)unlocked);
            }

            else if (unlocked.GetType() == typeof(FaePowerSpec))
            {
                Item item = DefinitionLoader.Instance.GetItem(((FaePowerSpec)unlocked).power, true);
                nai.InitializeItem(item);
            }
			
			itemsScroller.OnAddEntry(nai.gameObject);
       }

        itemsScroller.OnUpdate(true);

        // Reaching level 2 adds a tutorial arrow at a fixed local position on this popup.
        if (newLvl == 2)
        {
            GameObject tutorialArrow = Instantiate (Resources.Load ("Prefabs/Tutorial/tutorialArrow")) as GameObject;
            tutorialArrow.transform.parent = this.transform;
            tutorialArrow.transform.localPosition = new Vector3 (195f, -270f, 280f);
            tutorialArrow.transform.localEulerAngles = new Vector3 (0f, 0f, 0f);
        }
    }

    private void OnGUIButtonClicked(GUIButton b)
    {
        if (b.name == "btn_X" || b.name == "btn_close")
        {
            MenuButtonClickSound.playButtonSound();
            Close();
        }
        else if (b.name == "btn_share")
        {
            MenuButtonClickSound.playButtonSound();

            FacebookMgr.DisplayComposer();

            // These callbacks are set after the composer is shown and replace any handlers
            // assigned before; a failed post only shows a message and leaves the popup open.
            FacebookMgr.onPostSuccess = delegate ()
            {
                Close();
            };

            FacebookMgr.onPostFail = delegate ()
            {
                DeviceExtensions.DisplaySystemMessage("Post Failed", "Unable to post to Facebook.");
            };
        }
    }

    private void Close()
    {
        // The upgrade-point counter is stored as text, read as 0 when absent, and rises by one on
        // each close.
        int unusedPoint = int.Parse(PlayerStateManager.Instance.GetEntry("unusedUpgradePoints", "0")); 
        PlayerStateManager.Instance.AddEntry("unusedUpgradePoints", "" + ++unusedPoint, true);

        int myEnergyAmount;
        // The gain is read back from the label FillInfo set; int.TryParse accepts the leading plus
        // sign, so "+5" gives 5, while a gain of 0 adds no icon.
        if (int.TryParse(energy.GetComponent<TextMesh>().text, out myEnergyAmount))
        {
            if (myEnergyAmount > 0)
            {
                RewardExplosionManager.Instance.AddExplosionItem(Resources.Load("RewardIcons/energy") as Texture2D);
            }
        }

        int myGemAmount;
        if (int.TryParse(gems.GetComponent<TextMesh>().text, out myGemAmount))
        {
            if (myGemAmount > 0)
            {
                RewardExplosionManager.Instance.AddExplosionItem(Resources.Load("RewardIcons/gem") as Texture2D);
            }
        }

        Destroy(this.gameObject);

    }
}
