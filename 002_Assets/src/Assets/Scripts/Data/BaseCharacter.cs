/*
 * Character data and asset lookup: BaseCharacter turns a base name into Resources paths for icons,
 * phone pictures, expression prefabs and lens images. CharacterConfiguration holds one generated
 * character's name, appearance strings and outfit. A configuration is either built from a fae
 * type, which draws a random name, or rebuilt from the colon-separated string that its ToString
 * writes. Clothing is keyed by ClothingType, so a character holds at most one item per slot. The
 * string form stores only item names, which are matched back against the clothing definitions from
 * DefinitionLoader.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


public class BaseCharacter
{
	[VELTAVIK.VELTAVIKDataAttribute()]
	public string baseName = string.Empty;
	public string displayName;
	
	/// <summary>
	/// Every resource path below is built from this value, so an override redirects all of the
	/// asset lookups at once.
	/// </summary>
	public virtual string GetBaseName ()
	{
		return baseName;
	}
	
	public Texture2D GetIcon()
	{
		return Resources.Load("Characters/Icons/" + GetBaseName()) as Texture2D;
	}
	
	public GameObject GetPhonePic()
	{
		// Resources.Load gives null when nothing is at the path; the error is logged but null is
		// still returned, so callers must handle it.
		GameObject toReturn = Resources.Load("Characters/Prefabs/PhonePics/" + GetBaseName()) as GameObject;
		
		if (toReturn == null)
		{
			Debug.LogError("Missing phone pic for: " + GetBaseName());
		}
		
		return toReturn;
	}
	
	public GameObject GetCharacterEmotion(Expression exp)
	{
		// Tries the character's folder with the expression's enum name; if that is absent it falls
		// back to the Default prefab in the same folder, and returns null if that is missing too.
		GameObject retObject = Resources.Load("Characters/Prefabs/Expressions/" + GetBaseName() + "/" + exp.ToString()) as GameObject;
		if (retObject == null)
		{
			retObject = Resources.Load("Characters/Prefabs/Expressions/" + GetBaseName() + "/Default") as GameObject;
		}
		return retObject;
	}
	
	public Texture2D GetLensImage() 
	{
		return Resources.Load("Characters/LensPictures/" + GetBaseName()) as Texture2D;
	}
}

public class CharacterConfiguration
{
	[VELTAVIK.VELTAVIKDataAttribute()]
	public string name;
	[VELTAVIK.VELTAVIKDataAttribute()]
	public FaeType faeType;
	[VELTAVIK.VELTAVIKDataAttribute()]
	public string face;
	[VELTAVIK.VELTAVIKDataAttribute()]
	public string hair;
	[VELTAVIK.VELTAVIKDataAttribute()]
	public string facialHair;
	[VELTAVIK.VELTAVIKDataAttribute()]
	public string skinColor;
	[VELTAVIK.VELTAVIKDataAttribute()]
	public string hairColor;
	[VELTAVIK.VELTAVIKDataAttribute()]
	public string eyeTexture;
	public Dictionary<ClothingType, ClothingItem> clothes;

	public CharacterConfiguration(FaeType type)
	{
		// faeType must be set before the name is drawn, because GetRandomName picks its name lists
		// from it; the appearance strings stay null until assigned.
		faeType = type;
		name = GetRandomName();
		clothes = new Dictionary<ClothingType, ClothingItem>();
	}

	public CharacterConfiguration(string configuration)
	{
		// Expects the layout ToString writes: name, fae type, face, hair, facial hair, skin color,
		// hair color, eye texture, then clothing names. Fewer than eight parts throws
		// IndexOutOfRangeException, and an unknown fae type makes Enum.Parse throw.
		string[] elements = configuration.Split(':');

		this.name = elements[0];
		this.faeType = (FaeType)Enum.Parse(typeof(FaeType), elements[1]);
		this.face = elements[2];
		this.hair = elements[3];
		this.facialHair = elements[4];
		this.skinColor = elements[5];
		this.hairColor = elements[6];
		this.eyeTexture = elements[7];
		
		clothes = new Dictionary<ClothingType, ClothingItem>();
		List<string> itemNames = new List<string>(4);
		
		// Empty parts are skipped, such as the trailing one ToString leaves when no clothes are
		// worn.
		for (int i = 7; i < elements.Length; i++)
		{
			if (elements[i] != string.Empty)
			{
				itemNames.Add(elements[i]);
			}
		}
		
		// Scans every clothing definition and keeps those whose name was listed; listed names with
		// no definition are dropped, and a later match for the same ClothingType replaces an
		// earlier one.
		foreach (Item itemName in DefinitionLoader.Instance.GetItemsOfType(ItemType.Clothing))
		{
			if (itemNames.Contains(itemName.name))
			{
				ClothingItem clothingItem = (ClothingItem)itemName;
				this.clothes[clothingItem.clothingType] = clothingItem;
			}
		}
	}
	
	[VELTAVIK.VELTAVIKDataAttribute()]
	private string hat()
	{
		return ItemName(ClothingType.Hats);
	}
	/// <summary>
	/// Each slot getter gives the item's name, or the empty string when the slot is empty.
	/// </summary>
	public string hatID() { return ItemName(ClothingType.Hats); }
	
	[VELTAVIK.VELTAVIKDataAttribute()]
	private string shirt()
	{
		return ItemName(ClothingType.Shirts);
	}
	public string shirtID() { return ItemName(ClothingType.Shirts); }
	
	[VELTAVIK.VELTAVIKDataAttribute()]
	private string pants()
	{
		return ItemName(ClothingType.Pants);
	}
	public string pantsID() { return ItemName(ClothingType.Pants); }

	[VELTAVIK.VELTAVIKDataAttribute()]
	private string shoes()
	{
		return ItemName(ClothingType.Shoes);
	}
	public string shoesID() { return ItemName(ClothingType.Shoes); }
	
	private string ItemName(ClothingType t)
	{
		if (clothes.ContainsKey(t))
			return clothes[t].name;
		else
			return string.Empty;
	}
	
	/// <summary>
	/// Replaces any item already in the same slot.
	/// </summary>
	public void AddClothingItem(ClothingItem item)
	{
		clothes[item.clothingType] = item;
	}
	
	public override string ToString()
	{
		List<string> itemNames = new List<string>(clothes.Count);
		foreach (ClothingItem clothingItem in clothes.Values)
		{
			itemNames.Add(clothingItem.name);
		}
		
		string primaryConcat = string.Join(":", new string[]
												{
													name,
													faeType.ToString(),
													face,
													hair,
													facialHair,
													skinColor,
													hairColor,
													eyeTexture
												});
		// With no clothes this part is empty, so the result ends in a colon, e.g.
		// 'name:Goblin:face:hair:facialHair:skin:hairColor:eyes:'.
		string secondaryConcat = string.Join(":", itemNames.ToArray());
		
		return string.Join(":", new string[] {primaryConcat, secondaryConcat});
	}
	
	public BodyType GetBodyType()
	{
		switch (faeType)
		{
		case FaeType.DaoineSidhe:
			return BodyType.Female;
		case FaeType.LeananSidhe:
			return BodyType.Female;
		case FaeType.Oracle:
			return BodyType.Female;
		case FaeType.Succubus:
			return BodyType.Female;
		case FaeType.Lycan:
			return BodyType.Male;
		case FaeType.Telepath:
			return BodyType.Male;
		case FaeType.Goblin:
			return BodyType.Male;
		default:
			// Types not listed fall back to the parity of the enum's underlying value: 4 gives
			// Male, 5 gives Female.
			return (int)faeType % 2 == 0 ? BodyType.Male : BodyType.Female;
		}
	}
	
	public string GetRandomName()
	{
		string[] firstNames;
		// Shared surname pool; only Goblins replace it.
		string[] lastNames = new string[] {  "Smith", "Jones", "Johnson", "LeFaunduh", "Devries", "Mortensen", "Cross", "Vonderheide",
			  "Vigil", "Locke", "Crowe", "Cole", "Rivera", "Morau", "Silver", "Morgan", "Soloman", "Church", "Sturm", "King",
			  "Voss", "Wolfe", "Romero", "Sokolsky", "Brown", "Lacan", "Hobbes", "Tennyson", "Kaladan", "Callahan", "Griffith",
			  "Griffin", "Valdez", "Avila", "Kawasaki", "Sears", "Takeshi", "Chen", "Gates", "Burns", "Lucan"
		};
		
		switch (faeType)
		{
		case FaeType.DaoineSidhe:
			firstNames = new string[] { "Daphne", "Faye", "Ruby", "Donna", "Maya", "Isabella", "Lenore", "Dawn", "Audra", "Diana",
				"Erica", "Charlotte", "Ophelia", "Linna"
			};
			break;
		case FaeType.Lycan:
			firstNames = new string[] { "Donnie", "Leo", "Raphael", "Duke", "Tommy", "Kris", "Markham", "Geralt", "Geo", "Kelvin",
				"Juan", "Alex", "Alexander", "Rudiger"
			};
			break;
		case FaeType.Succubus:
			firstNames = new string[] { "Lily", "Jezebelle", "Ruby", "Jewel", "Jasmine", "Katrina", "Cynthia", "Carmen", "Carmella",
				 "Kassandra", "Katia", "Genevieve", "Chastity", "Gabriella", "Melissa", "Lucia"
			};
			break;
		case FaeType.Telepath:
			firstNames = new string[] { "Franz", "Kafka", "Samuel", "Abel", "Garrett", "Shale", "Ven", "Nathaniel", "Gerhard", "Zane",
				"Vanis", "Kallan", "Salamander", "Seth"
			};
			break;
		case FaeType.Goblin:
			firstNames = new string[] { "Torak", "Czerxis", "Ron", "Wrantao", "Zure", "Zok", "Grud", "Burt", "Grong", "Kerrik",
				  "Clang", "Caesar"
			};
			lastNames = new string[] { "Backbiter", "Woodcutter", "Skrud", "Bigfist", "Punchnose"
			};
			break;
		// Other types choose first names by GetBodyType, so the parity rule also decides their
		// names.
		default:
			if (GetBodyType() == BodyType.Female)
			{
				
				firstNames = new string[] { "Wilma", "Debby", "Judy", "Mary", "Sue", "Amily", "Emily", "Jane", "Jennifer", "Janice", "Tori",
					"Tammy", "Laurie", "Ericah", "Kara", "Lucille"
				};
			} 
			else
			{
				firstNames = new string[] { "Fred", "Chris", "Noah", "Dave", "Will", "Fred", "Phil", "Frank", "Frono", "Willfred", "Wayne",
					"Zack", "Kurt", "Kevin", "Kenny", "Carl", "Kenneth"
				};
			}
			break;
		}
		
		// Random.Range with int arguments excludes the upper bound, so every index from 0 to
		// Length - 1 can be picked.
		return firstNames[UnityEngine.Random.Range(0, firstNames.Length)] + " " + lastNames[UnityEngine.Random.Range(0, lastNames.Length)];
	}
}
