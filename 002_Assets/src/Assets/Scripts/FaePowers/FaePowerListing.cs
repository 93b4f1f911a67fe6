/*
 * Builds the scrolling list of fae power buttons that are valid for purchase. Start first resizes
 * the scroller's box collider against a right-hand marker. It then fills the list straight away
 * unless the current HUD is a GameHUD or FindSeekHUD, in which case OnGameLoaded must be called
 * separately. OnGameLoaded moves two powers to the front, instantiates one prefab per remaining
 * item, attaches the power component that matches the item name, and keeps only the buttons that
 * report themselves valid here.
 */
using UnityEngine;
using System;

public class FaePowerListing : MonoBehaviour
{
	public Scroller listingScroller;
	public Transform farthestRightExtent;
	
	public GameObject faePowerPrefab;
	
	// Use this for initialization
	void Start () 
	{
		BoxCollider coll = (BoxCollider)listingScroller.scrollCollider.GetComponent<BoxCollider>();
		
		// Example: a collider min x of 100 and a marker x of 0 give 100, so the collider moves 25
		// left and widens by 100.
		float distance_in_pixels = coll.bounds.min.x - farthestRightExtent.position.x;

		Vector3 newPos = coll.transform.position;
		newPos.x -= distance_in_pixels/2.0f - 25;
		coll.transform.position = newPos;

		Vector3 newBoxSize = coll.bounds.size;
		newBoxSize.x += distance_in_pixels;
		coll.size = newBoxSize;
		
		if(null == HUDBase.Instance as GameHUD && null == HUDBase.Instance as FindSeekHUD)
			OnGameLoaded();
	}

	public void OnGameLoaded()
	{
		Item[] items = DefinitionLoader.Instance.GetItemsOfType(ItemType.Power).ToArray();

		// Dream Visions and Wolf Sense first, the rest keep their order
		int[] sortingKeys = new int[items.Length];
		for(int i = 0; i < items.Length; ++i) {
			switch(items[i].name) {
			case "Dream Visions":
			case "Wolf Sense":
				sortingKeys[i] = 0;
				break;
			default:
				sortingKeys[i] = i + 1;
				break;
			}
		}
		// Array.Sort reorders items by the parallel keys. All other items get distinct keys of
		// i+1, so they keep their relative order. Example: [A, Wolf Sense, B] gives keys [1,0,3]
		// and the order Wolf Sense, A, B. Array.Sort is not stable, so the two zero-keyed powers
		// have no fixed order between them.
		Array.Sort(sortingKeys, items);

		foreach (Item item in items) 
		{
			if(!CharacterManager.Instance.IsFaePowerValidForPurchase(item)) continue;
			
			bool good = true;
				
			GameObject temp = Instantiate(faePowerPrefab) as GameObject;
			switch (item.name) 
			{		
			case "Accelerated Healing":	temp.AddComponent<AcceleratedHealing>();	break;
			case "Banshee Howl":		temp.AddComponent<BansheeHowl>();			break;
			case "Cat's Eyes":			temp.AddComponent<CatsEyes>();				break;
			case "Clairvoyance":		temp.AddComponent<Clairvoyance>();			break;
			case "Cry of Fury":			temp.AddComponent<CryofFury>();				break;
			case "Dream Visions":		temp.AddComponent<DreamVisions>();			break;
			case "Energy Blast":		temp.AddComponent<EnergyBlast>();			break;
			case "Flash of Light":		temp.AddComponent<FlashOfLight>();			break;
			case "Inhuman Strength":	temp.AddComponent<InhumanStrength>();		break;
			case "Lightning Speed":		temp.AddComponent<LightningSpeed>();		break;
			case "Owl's Vision":		temp.AddComponent<OwlVision>();				break;
			case "Protective Shell":	temp.AddComponent<ProtectiveShell>();		break;
			case "Siren's Song":		temp.AddComponent<SirenSong>();				break;
			case "Sixth Sense":			temp.AddComponent<SixthSense>();			break;
			case "Slow Field":			temp.AddComponent<SlowField>();				break;
			case "Time Walker":			temp.AddComponent<TimeWalker>();				break;
			case "Will o' Wisp":		temp.AddComponent<WillOWisp>();				break;
			case "Wolf Sense":			temp.AddComponent<WolfSense>();				break;
			// A name without a case leaves good false, and its object is destroyed below.
			default:
				good = false;
				break;
			}
			
			if(good)
			{
				FaePowerButton FPB = temp.GetComponent<FaePowerButton>();
				// This runs before IsValidHere and before the component's own Start, so Start
				// finds myItem already set and skips its name lookup.
				FPB.InitializeItem(item);
				
				if(FPB.IsValidHere())
				{
					listingScroller.OnAddEntry(temp);
				}
				else
				{
					Destroy(temp);
				}
			}
			else 
			{
				Destroy(temp);
			}
		}
		listingScroller.OnUpdate(true);
	}
	
	void OnGUIButtonClicked( GUIButton b )
	{
		listingScroller.SendMessage("OnGUIButtonClicked", b);
	}
}
