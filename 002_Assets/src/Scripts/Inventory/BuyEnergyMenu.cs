/*
 * Energy shop menu. After the tabbed menu's own Start, it creates one scroller under
 * inventoryMenuRoot, adds a BuyEnergyDisplay for each energy item, refreshes the scroller and then
 * runs three one-off tutorials in order. getPositionForEnergyBar works out where the energy
 * readout sits, using the player health bar in a fight and the energy button on the map.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BuyEnergyMenu : TabbedScrollerMenu
{
    protected override void Start()
    {
        base.Start();

        List<Item> items = DefinitionLoader.Instance.GetItemsOfType(ItemType.Energy);
        
        GameObject goNewScroller = Instantiate(scrollerPrefab) as GameObject;
        goNewScroller.transform.parent = inventoryMenuRoot;
        goNewScroller.transform.localPosition = Vector3.zero;
        goNewScroller.transform.localEulerAngles = Vector3.zero;

        for( int a = 0; a < items.Count; a++ )
        {
            GameObject goNewDisplay = Instantiate(Resources.Load("Menus/BuyEnergyDisplay")) as GameObject;
            BuyEnergyDisplay display = goNewDisplay.GetComponent<BuyEnergyDisplay>();
            display.OnDisplayItem(items[a]);
            
            // Each pass fetches the same Scroller, so every display lands in the one new scroller.
            currentScroller = goNewScroller.GetComponent<Scroller>();
            currentScroller.OnAddEntry(goNewDisplay);
        }
        
        currentScroller.OnUpdate(true);

        StartCoroutine(handleTutorials());
	}

    private IEnumerator handleTutorials()
    {
        // Waits one frame before the first tutorial spawns.
        yield return null;

        if (TutorialManager.Instance.hasntSeenOneOffTutorial(OneOffTutorials.OutOfEnergyTutorialOne))
        {
            TutorialManager.Instance.OnSpawnTutorialNoSpotlight(Vector3.zero, "All of your activities, such as searching a new location, drain an amount of your Fae Energy.", false, "Trick", OneOffTutorials.OutOfEnergyTutorialOne);
        }

        // Polls every 0.1 seconds until the first tutorial is marked seen, so the second can't
        // appear until the player is done with the first; the same holds between the second and
        // the third.
        while (TutorialManager.Instance.hasntSeenOneOffTutorial(OneOffTutorials.OutOfEnergyTutorialOne))
        {
            yield return new WaitForSeconds(0.1f);
        }

        if (TutorialManager.Instance.hasntSeenOneOffTutorial(OneOffTutorials.OutOfEnergyTutorialTwo))
        {
            TutorialManager.Instance.OnSpawnTutorialNoSpotlight(Vector3.zero, "Your Fae Energy recharges over time, usually at about 1 point every 3 minutes.", false, "Trick", OneOffTutorials.OutOfEnergyTutorialTwo);
        }

        while (TutorialManager.Instance.hasntSeenOneOffTutorial(OneOffTutorials.OutOfEnergyTutorialTwo))
        {
            yield return new WaitForSeconds(0.1f);
        }

        if (TutorialManager.Instance.hasntSeenOneOffTutorial(OneOffTutorials.OutOfEnergyTutorialThree))
        {
            TutorialManager.Instance.OnSpawnTutorialNoSpotlight(Vector3.zero, "If you don't want to wait for your Fae Energy to recharge, you can use a Fae Energy Item. Purchase one from the shop and use it to recover some Fae Energy and keep on moving!", false, "Trick", OneOffTutorials.OutOfEnergyTutorialThree);
        }
    }

	
	private Vector3 getPositionForEnergyBar()
	{		
		GameObject mapItem = GameObject.Find("btn_energy");
		// This local hides the component's own transform property inside the method.
		Transform transform;
		Vector3 tempPosition;
		if (mapItem == null)
		{
			Debug.Log("in fight");

			mapItem = GameObject.Find("healthBar_player");
			transform = mapItem.transform;
			
			// In a fight, the health bar is projected through the popup camera to the screen and
			// back into HUD camera space, then divided by the ratio of the HUD and popup
			// orthographic sizes; with sizes 10 and 5 the point is halved.
			tempPosition = HUDBase.Instance.HUDCamera.ScreenToWorldPoint(PopupManager.Instance.GetActivePopupCamera().WorldToScreenPoint(transform.position));
			tempPosition = tempPosition/(HUDBase.Instance.HUDCamera.orthographicSize/PopupManager.Instance.GetActivePopupCamera().orthographicSize);
		}
		else
		{
			Debug.Log("on map");

			transform = mapItem.transform;
			Debug.Log("objectTransform.position = " + transform.position);
			Debug.Log("PopupManager.Instance.GetActivePopupCamera().gameObject.name = " + PopupManager.Instance.GetActivePopupCamera().gameObject.name);
			
			tempPosition = transform.position;
			// On the map, the button's world position is used directly, flattened to z 0.
			tempPosition.z = 0f;
		}
		
		return tempPosition;
	}
	

}
