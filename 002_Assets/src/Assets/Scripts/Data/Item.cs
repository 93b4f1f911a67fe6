/*
 * Item definitions and their lookups: an Item carries store, find and power data, and Treasure and
 * ClothingItem extend it with contents and outfit data. GetIcon runs _GetIcon's chain of Resources
 * paths and DefinitionLoader lookups, and logs an error when every step fails unless the name is
 * in ITEM_IDS_TO_IGNORE. Item names also carry meaning: a ':Use' suffix points at another item,
 * and internal names may hold a 'breach_' prefix, a 'Lose_' part or trailing digits that the icon
 * lookup strips.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Item
{
	
	[VELTAVIK.VELTAVIKDataAttribute()]
	public string name;
	public ItemType type;
	public bool randomBonus;
	public string description;
	public string longDescription;
	public bool inStore = true;
	public bool giftable;
	public List<LocationActivity> findRestrictions = new List<LocationActivity>();
	public string powerString;
	public int appearsAtDifficulty;
	public float chanceToFind;
	public int? coinCost;
	public int? gemCost;
	public int storeQuantity = 1;
	public StoreStatus storeStatus;
	public int levelRestriction;
	public int displayOrder;

	/// <summary>
	/// Names whose missing icon is not logged; filled once by the static constructor.
	/// </summary>
	public static List<string> ITEM_IDS_TO_IGNORE;

	static Item()
	{
		// Each enemy and locked-item entry is a base name with a number appended, e.g.
		// 'Thugg_Enemy10025'.
		List<string> toReturn = new List<string>();
		toReturn.Add("Energy Booster");
		
		// Combat monsters
		toReturn.Add (("Thugg_Enemy" + 10025));
		toReturn.Add (("Thugg_Enemy" + 10026));
		toReturn.Add (("Thugg_Enemy" + 10027));
		toReturn.Add (("Thugg_Enemy" + 10028));
		toReturn.Add (("Thugg_Enemy" + 10029));
		
		toReturn.Add (("Paineater_Enemy" + 10035));
		toReturn.Add (("Paineater_Enemy" + 10036));
		toReturn.Add (("Paineater_Enemy" + 10037));
		toReturn.Add (("Paineater_Enemy" + 10038));
		toReturn.Add (("Paineater_Enemy" + 10039));
		
		toReturn.Add (("Bloody Stripe_Enemy" + 10040));
		toReturn.Add (("Bloody Stripe_Enemy" + 10041));
		toReturn.Add (("Bloody Stripe_Enemy" + 10042));
		toReturn.Add (("Bloody Stripe_Enemy" + 10043));
		toReturn.Add (("Bloody Stripe_Enemy" + 10044));
		
		toReturn.Add (("Ogre_Enemy" + 10045));
		toReturn.Add (("Ogre_Enemy" + 10046));
		toReturn.Add (("Ogre_Enemy" + 10047));
		toReturn.Add (("Ogre_Enemy" + 10048));
		toReturn.Add (("Ogre_Enemy" + 10049));
		
		// Locked Items
		toReturn.Add (("Morrigan's Suit" + 10030));
		toReturn.Add (("Morrigan's Suit" + 10031));
		toReturn.Add (("Morrigan's Suit" + 10032));
		toReturn.Add (("Morrigan's Suit" + 10033));
		toReturn.Add (("Morrigan's Suit" + 10034));

		ITEM_IDS_TO_IGNORE = toReturn;
	}
	

	
	public bool IsQuestItem()
	{
		return (type == ItemType.Trinket || type == ItemType.Internal);
	}
	
	public void setRandomBonus(bool toSet) {
		randomBonus = toSet;
	}
	
	public class ItemDisplayOrder : Comparer<Item>
	{
		/// <summary>
		/// Sorts by ascending displayOrder: 2 against 5 gives -3, so the first item comes first.
		/// </summary>
		public override int Compare (Item x, Item y)
		{
			return x.displayOrder - y.displayOrder;
		}
	}
	
	public bool IsAvailable(LocationActivity currentActivity)
	{
		// An empty restriction list means the item can be found in any activity.
		if (findRestrictions.Count > 0) {
			foreach (LocationActivity level in findRestrictions) {
				if (level == currentActivity) {
					return true;
				}
			}
			return false;
		}
		return true;
	}
	
	public bool IsUsableItem()
	{
		// Any powerString other than the empty string, null included, makes the item usable
		// whatever its type.
		if (powerString != string.Empty) {
			return true;
		}
		
		switch (type) {
			case ItemType.Key:
			case ItemType.Weapon:
			case ItemType.Clothing:
			case ItemType.Internal:
			case ItemType.Power:
			case ItemType.Trinket:
				return false;
			default: 
				return true;
		}
	}
	
	public override string ToString ()
	{
		string toReturn = string.Empty;
		
		toReturn += "Item: ";
		toReturn += "\n\tName: " + name;
		toReturn += "\n\tType: " + type.ToString();
		toReturn += "\n\tDescription: " + description;
		toReturn += "\n\tLong Description: " + longDescription;
		toReturn += "\n\tAppears at Difficulty: " + appearsAtDifficulty;
		toReturn += "\n\tChance To Find: " + chanceToFind;
		toReturn += "\n\tFind Restrictions: ";
		foreach (LocationActivity level in findRestrictions) {
			toReturn += "\n\t\t" + level.ToString();
		}
		toReturn += "\n\tSpecial Power: " + powerString;
		toReturn += "\n\tGold Cost: " + coinCost;
		toReturn += "\n\tGem Cost: " + gemCost;
		toReturn += "\n\tStore Quantity: " + storeQuantity;
		toReturn += "\n\tStore Status: " + storeStatus;
		
		return toReturn;
	}
	
	public Texture2D GetIcon()
	{
		Texture2D toReturn = _GetIcon();
		
		if (toReturn == null && !ITEM_IDS_TO_IGNORE.Contains(name))
		{
			Debug.LogError("Icon was not found for item: " + name + " of type: " + type.ToString());
		}
		
		return toReturn;
	}
	
	private Texture2D _GetIcon()
	{
		// A ':Use' internal item borrows the icon of the item named without the suffix, through
		// that item's full GetIcon, which can log on its own.
		if (type == ItemType.Internal && name.EndsWith(":Use")) 
		{
			Item referenced = DefinitionLoader.Instance.GetItem(GetDisplayName(), true);
			if (referenced != null)
				return referenced.GetIcon ();
		}
		if (type == ItemType.Internal && name.StartsWith("breach_"))
		{
			return Resources.Load("Items/Internal/Breach") as Texture2D;
		}
		
		Texture2D returnImage = Resources.Load("Items/" + type.ToString() + "/" + name) as Texture2D;
		
		if (returnImage == null && type == ItemType.Internal) {
			BaseCharacter character = DefinitionLoader.Instance.GetCharacterInstance(name, false);
			if (character != null)
			{
				returnImage = character.GetIcon();
			} 
			else 
			{
				// Removes every 'Lose_' and then trailing digits, keeping at least one character:
				// 'Lose_Ogre12' becomes 'Ogre'.
				string internalName = name;
				internalName = internalName.Replace("Lose_", string.Empty);
				while (internalName.Length > 1 && Char.IsNumber(internalName, internalName.Length - 1)) {
					internalName = internalName.Remove(internalName.Length - 1);
				}
				
				Character internalCharacter = DefinitionLoader.Instance.GetCharacterInstance(internalName, false);
				if (internalCharacter != null)
				{
					returnImage = internalCharacter.myCombatInfo.GetIcon();
				}
				else
				{
					CombatInfo combatInfo = DefinitionLoader.Instance.GetCombatInfo(internalName, false);
					if (combatInfo != null)
					{
						returnImage = combatInfo.GetIcon();
					}
				}
			}
		}
		
		// Last resort for any item type; null here makes GetIcon log.
		if (returnImage == null)
			returnImage = Resources.Load("Locations/Small/" + name) as Texture2D;
		
		return returnImage;
	}
	
	public string GetDisplayName()
	{
		// Drops the four characters of ':Use': 'Key:Use' gives 'Key'.
		if (name.EndsWith(":Use")) {
			return name.Substring(0, name.Length - 4);
		} else {
			return name;
		}
	}
}

public class Treasure : Item
{
	public TreasureType treasureType;
	public int numberOfItems;
	
	public List<Item> containedItems = new List<Item>();
}

public class ClothingItem : Item
{
	public ClothingType clothingType;
	public BodyType? bodyRestriction;
	public string assetName;
	
	public string armName = null;
	public string legName = null;
	public string footName = null;
	
	public Dictionary<ClothingType, string> clothingOverride;
	public Dictionary<ClothingType, string> clothingSuffix;
	
	/// <summary>
	/// Both override dictionaries start empty, so callers can add to them without null checks.
	/// </summary>
	public ClothingItem ()
	{
		clothingOverride = new Dictionary<ClothingType, string>();
		clothingSuffix = new Dictionary<ClothingType, string>();
	}
}
