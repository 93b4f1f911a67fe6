/*
 * Fills in and runs the results screen shown after an apprehension encounter. OnSuccess or
 * OnFailure is called first to set the overlays, title, rewards and result text; OnSuccess also
 * credits the player's XP, coins and looted items and lists the items in a scroller. The looted
 * list it keeps is read later when a close button is pressed, which queues reward icons for
 * RewardExplosionManager, loads the return location and destroys the menu.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EndApprehensionMenu : MonoBehaviour {

    [HideInInspector]
    private Location currentLocation;

    public GameObject successOverlay;
    public GameObject failureOverlay;

    public Renderer locationImage;
    public TextProcessor title;
    public TextProcessor results;

    public TextProcessor currentLevelTitle;
    public TextProcessor levelGainDisplay;

    public Renderer enemyFaeTypeIcon;
    public TextMesh enemyFaeTypeName;
    public TextMesh challengeLevel;
    public TextProcessor timeSpent;
    public TextProcessor rewardXP;
    public TextProcessor rewardCoins;
    public TextProcessor itemsFoundText;

    public float sliderAnimateTime = 1f;
    public Scroller itemsScroller;
    public GameObject itemPrefab;

    public GameObject rankLevelUpParticlePrefab;
    public Transform rankLevelUpMount;

    private List<Item> lootedItems;

    /// <summary>
    /// lootedItems must not be null here, since its Count is read; noItemFoundText is shown only
    /// when the list has no entries.
    /// </summary>
    public void OnSuccess(CombatInfo info, string textToDisplay, List<Item> lootedItems, string noItemFoundText = "") {

        this.successOverlay.SetActive(true);
        this.failureOverlay.SetActive(false);

        this.title.OnSetText("SUCCESS");

        // texture loading
        string texFilename = "FaeType/" + DefinitionLoader.IdentifierStringToDisplayName(info.faeType);
        Texture tex = Resources.Load(texFilename) as Texture;
        this.enemyFaeTypeIcon.material.mainTexture = tex;
        this.enemyFaeTypeName.text = info.faeType.ToUpper();
        this.challengeLevel.text	= info.challengeLevel.ToString();

        this.lootedItems = lootedItems;

        // check bonuses
        int coinBonus = 0;
        int xpBonus = 0;
        // Bonus percentages from every active ally add up per type; an ally that is inactive or
        // has another bonus type adds nothing.
        foreach (Ally ally in AllyManager.Instance.GetAllies()) {
            if (ally.bonus == BonusType.Experience && ally.IsActive) {
                xpBonus += ally.bonusAmount;
            }
            if (ally.bonus == BonusType.Coins && ally.IsActive) {
                coinBonus += ally.bonusAmount;
            }
        }

        if (coinBonus > 0) {
            rewardCoins.MyTextRenderer.material.color = Color.green;
        }
        if (xpBonus > 0) {
            rewardXP.MyTextRenderer.material.color = Color.green;
        }

        // Integer arithmetic truncates the bonus: an XPreward of 50 with a 15 percent bonus shows
        // 50 + 750/100 = 57.
        this.rewardXP.OnSetText((info.XPreward + (info.XPreward * xpBonus)/100).ToString());
        this.rewardCoins.OnSetText((info.CoinReward + (info.CoinReward * coinBonus)/100).ToString());

        PlayerManager.Instance.CurrentXP += info.XPreward;
        PlayerManager.Instance.Coins += info.CoinReward;

        if (lootedItems.Count > 0) {
            itemsFoundText.OnSetText(string.Empty);
        }
        else {
            itemsFoundText.OnSetText(noItemFoundText);
        }
        // Each entry is added with a count of one, so an item that appears twice in the list is
        // added twice.
        foreach (Item item in lootedItems) {
            InventoryManager.Instance.AddItem(item, 1, false);
        }

        // Each item gets its own cell from itemPrefab, whose child named icon receives the item's
        // texture before the cell is handed to the scroller.
        foreach (Item item in lootedItems) {
            GameObject cell = GameObject.Instantiate(this.itemPrefab) as GameObject;
            cell.transform.FindChild("icon").renderer.material.mainTexture = item.GetIcon();
            itemsScroller.OnAddEntry(cell);
        }

        this.itemsScroller.OnUpdate(true);

        this.SetupCommonComponents(info, textToDisplay);
    }

    /// <summary>
    /// Shows zero rewards and leaves lootedItems as it was, so closing after a failure queues no
    /// item icons unless OnSuccess ran earlier.
    /// </summary>
    public void OnFailure(CombatInfo info, string textToDisplay) {

        this.successOverlay.SetActive(false);
        this.failureOverlay.SetActive(true);

        this.title.OnSetText("FAILURE");

        this.rewardXP.OnSetText("0");
        this.rewardCoins.OnSetText("0");
        this.itemsFoundText.OnSetText("Save up your Fae Energy and come back to get some awesome items!");

        this.SetupCommonComponents(info, textToDisplay);
    }

    private void SetupCommonComponents(CombatInfo info, string textToDisplay) {
        this.results.OnSetText(textToDisplay);
    }

    /// <summary>
    /// Only the two close buttons react. Reward amounts are read back from the displayed text, so
    /// the coin and XP icons are queued only when the shown value parses as a number above zero;
    /// after a failure the "0" text adds neither.
    /// </summary>
    private void OnGUIButtonClicked(GUIButton b) {
        if (b.name == "btn_close" || b.name == "btn_X") {
            List<Texture2D> icons = new List<Texture2D>();
            // lootedItems is still null if OnSuccess never ran.
            if (lootedItems != null) {
                for (int i = 0; i < lootedItems.Count; ++i) {
                    icons.Add(lootedItems[i].GetIcon());
                }
            }

            RewardExplosionManager.Instance.AddExplosionItems(icons);

            int rewardCoinReward = 0;
            if (int.TryParse(rewardCoins.GetComponent<TextMesh>().text, out rewardCoinReward) && rewardCoinReward > 0) {
                RewardExplosionManager.Instance.AddExplosionItem(Resources.Load("RewardIcons/Coins") as Texture2D);
            }

            int rewardXPReward = 0;
            if (int.TryParse(rewardXP.GetComponent<TextMesh>().text, out rewardXPReward) && rewardXPReward > 0) {
                RewardExplosionManager.Instance.AddExplosionItem(Resources.Load("RewardIcons/Experience") as Texture2D);
            }

            SceneManager.Instance.OnLoadScene(ApprehensionManager.Instance.returnLocation, true, false, false);
            GameObject.Destroy(this.gameObject);
        }
    }

    /// <summary>
    /// Formats seconds as minutes:seconds, padding each part to two digits; 125 gives 02:05, and
    /// minutes are not capped, so 6000 gives 100:00.
    /// </summary>
    private string GetFormattedTimeStr(int timeSpent) {
        string timeToCompleteStr = string.Empty;
        int minutes = (int) (timeSpent/60);
        if (minutes < 10) {
            timeToCompleteStr += "0";
        }
        timeToCompleteStr += minutes.ToString() + ":";
        int seconds = timeSpent % 60;
        if (seconds < 10) {
            timeToCompleteStr += "0";
        }
        timeToCompleteStr += seconds.ToString();

        return timeToCompleteStr;
    }
}
