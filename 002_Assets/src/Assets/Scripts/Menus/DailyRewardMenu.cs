using UnityEngine;

public class DailyRewardMenu : MonoBehaviour {
    private int rewardDay;
    public GameObject[] secondTierItemProgressIndicators;
    public GameObject secondTierItem;
    public GameObject[] thirdTierItemProgressIndicators;
    public GameObject thirdTierItem;
    public GameObject todaysAwardAmount;
    public GameObject todaysAwardType;

	// Use this for initialization
	private void  Start() {
        rewardDay = DailyRewardManager.Instance.RewardDay;
        //Day 15 should show 5 progress, Day 17 only 2 and so on...
        int tier2Progress = rewardDay % 5 > 0 ? rewardDay % 5 : 5; 
        // Example: day 15 gives 3, day 17 gives 3, day 25 gives 5 and day 26 gives 0.
        int tier3Progress = (rewardDay % 25 > 0 ? rewardDay % 25 : 25) / 5;
        
        // loops through second set of items
        for (int i = 0; i < 5; i++){
            setIconActive(secondTierItemProgressIndicators[i],(i<tier2Progress));
        }

        // loops through 3rd set of items, and sets up the bottom 3rd row images with icons and what not. 
        for (int i = 0; i < 5; i++){

            // gets the item reward
            Item item = DefinitionLoader.Instance.GetItemReward((i+1)*5);
            // find the image associated with this giant reward item from the resources file
            Texture2D textureOfItem = Resources.Load("Items/" + item.type + "/" + item.name) as Texture2D;
            loadTextureIntoIcon(thirdTierItemProgressIndicators[i], textureOfItem);
            
            // sets the icon on the inactive grey item
            setIconActive(thirdTierItemProgressIndicators[i],(i<tier3Progress));
            
            // sets icon for current 3rd tier item
            if ((tier3Progress == i && tier2Progress < 5) || (tier2Progress == 5 && tier3Progress == i+1)) {
                loadTextureIntoIcon(secondTierItem, textureOfItem);
                
                setIconActive(secondTierItem, tier2Progress == 5);
            }
        }

        // get the icon for the new three thousand reward
        Item threeThousand = DefinitionLoader.Instance.GetNextArtifactReward(rewardDay);
        Texture2D threeThousandTexture = Resources.Load("Items/" + threeThousand.type + "/" + threeThousand.name) as Texture2D;
        //the main third tier item in the menu
        thirdTierItem.gameObject.renderer.material.mainTexture = threeThousandTexture;

        //Reward of the day
        DailyReward todaysReward = DefinitionLoader.Instance.GetDailyReward(rewardDay);
        // A coin reward takes precedence, and gems are shown only when there are no coins.
        if (todaysReward.coinReward > 0)
        {
            todaysAwardAmount.gameObject.GetComponent<TextMesh>().text = todaysReward.coinReward.ToString();
            todaysAwardType.gameObject.renderer.material.mainTexture = Resources.Load("RewardIcons/Coins") as Texture2D;
        }
        else
        {
            todaysAwardAmount.gameObject.GetComponent<TextMesh>().text = todaysReward.gemReward.ToString();
            todaysAwardType.gameObject.renderer.material.mainTexture = Resources.Load("RewardIcons/gem") as Texture2D;
        }
	}
    
    // Sets the icon on and off depending onthe state
    private void setIconActive(GameObject obj, bool active) {
        // Child 0 is the active look and child 1 the greyed one, and exactly one is visible.
        obj.gameObject.transform.GetChild(0).gameObject.SetActiveRecursively(active);
        obj.gameObject.transform.GetChild(1).gameObject.SetActiveRecursively(!active);
    }

    //helper method to add the icon to the gameobject
    private void loadTextureIntoIcon(GameObject obj, Texture2D texture) {
        obj.gameObject.transform.GetChild(0).gameObject.renderer.material.mainTexture = texture;
        obj.gameObject.transform.GetChild(1).gameObject.renderer.material.mainTexture = texture;
    }

    #region GUIButton
    /// <summary>
    /// On the press of the close button, destroys this menu.
    /// </summary>
    private void OnGUIButtonClicked(GUIButton b)
    {
        if (b.name == "btn_x")
        {
            MenuButtonClickSound.playButtonSound();
            Destroy(this.gameObject);
        }
        else
        {
            Debug.LogError("Missing GUIButton handler on " + b.name);
        }
    }
    #endregion
}
