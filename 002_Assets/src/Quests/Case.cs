/*
 * A case quest, optionally under a Mystery, with its character, required items, clue reward and
 * unlocked case ids. ToString writes a debug dump ending with Quest's own text, and
 * ItemDisplayOrder sorts cases by id.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using VELTAVIK;

public class Case : Quest {
	public Mystery parentMystery;
	public BaseCharacter character;
	[VELTAVIKDataAttribute]
	public string title;
	public string description;
	public Item clueReward;
	
	public List<Item> itemsRequired = new List<Item>();
	/// <summary>
	/// Not initialised here, so it may be null; ToString checks for that.
	/// </summary>
	public List<int> caseUnlocks;
	
	public override string ToString() {
		string caseString = string.Empty;
		caseString += "Case ---- ID: " + id;
		caseString += "\n\tParent Mystery: " + (parentMystery == null ? "Grind" :  parentMystery.id.ToString());
		caseString += "\n\tCharacter: " + character.GetBaseName();
		caseString += "\n\tTitle: " + title;
		caseString += "\n\tDescription: " + description;
		
		caseString += "\n\tRequired Items: ";
		foreach( Item item in itemsRequired ) {
			caseString += item.name + ", ";
		}
		
		if( clueReward != null ) {
			caseString += "Clue Reward: " + clueReward.name;
		}
		
		if( caseUnlocks != null && caseUnlocks.Count > 0 ) {
			caseString += "Unlocks Cases: ";
			foreach( int caseID in caseUnlocks ) {
				caseString += caseID.ToString() + ", ";
			}
		}
		
		caseString += base.ToString();
    	return caseString;
	}
	
	/// <summary>
	/// Orders cases by ascending id; for example, ids 4 and 9 compare as -5.
	/// </summary>
	public class ItemDisplayOrder : Comparer<Case> {
		public override int Compare( Case x, Case y ) {
			return x.id - y.id;
		}
	}
}
