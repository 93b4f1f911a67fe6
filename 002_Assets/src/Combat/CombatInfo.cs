/*
 * Describes one enemy encounter: stats, rewards, loot and attack sequences, plus lookups for its
 * icon and its high-resolution combat model. Both resource lookups go through LookupName, which
 * strips "_Enemy" from name and caches the result on first use. LootItems flattens the loot list
 * into name-and-chance strings, and ToString writes a multi-line debug dump of every field.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using VELTAVIK;

[Serializable]
public class CombatInfo {
	public string name;
	public string display_name;
	public string enemyText;
	public string faeType;
	public int challengeLevel;
	public Item weaponWeakness;

	public int XPreward;
	public int CoinReward;
	public string musicTrack;

	public int hp = 100;
	public int maxHP = 100;

	public List<Item> lootItems = new List<Item>();
	public List<AttackSequence> attackSequences = new List<AttackSequence>();
	
	private string lookupName = string.Empty;
	
	public CombatInfo() {
		
	}
	
	public CombatInfo( CombatInfo ci ) {
		this.name = ci.name;
		this.display_name = ci.display_name;
		this.enemyText = ci.enemyText;
		this.faeType = ci.faeType;
		this.challengeLevel = ci.challengeLevel;
		this.hp = ci.hp;
		this.maxHP = ci.maxHP;
		this.weaponWeakness = ci.weaponWeakness;
		this.XPreward = ci.XPreward;
		this.CoinReward = ci.CoinReward;
		this.musicTrack = ci.musicTrack;
		// The lists are assigned by reference, so adding or removing entries on the copy changes
		// the source too; lookupName is not copied and is rebuilt on first use.
		this.lootItems = ci.lootItems;
		this.attackSequences = ci.attackSequences;
	}
	
	[VELTAVIKData]
	public string[] LootItems() {
		List<string> lootNames = new List<string>();
		foreach( Item item in lootItems ) {
			lootNames.Add( item.name + "_chance:" + item.chanceToFind );
		}
		return lootNames.ToArray();
	}
	
	private string LookupName {
		get {
			// Once set, the cached value is kept, so changing name afterwards does not change the
			// lookup; for example "Wolf_Enemy" gives "Wolf".
			if( lookupName == string.Empty ) {
				lookupName = name.Replace( "_Enemy", string.Empty );
			}
			return lookupName;
		}
	}
		
	public override string ToString ()
	{
		string combatString = string.Empty;
		combatString += "Name: " + name;
		combatString += "\nDisplay name: " + display_name; 
		combatString += "\nHP: " + hp.ToString ();
		combatString += "\nMax HP: " + maxHP.ToString ();
		combatString += "\nXP Reward: " + XPreward.ToString ();
		combatString += "\nCoin Reward: " + CoinReward.ToString ();
		combatString += "\nMusic Track: " + musicTrack;
		combatString += "\nChallenge Level: " + challengeLevel;
		combatString += "\nEnemy Text: " + enemyText;
		combatString += "\nFae Type: " + faeType;

		combatString += "\nWeapon Weakness: ";
		if (weaponWeakness == null)
		{
			combatString += "None";
		}else{
			combatString += weaponWeakness.name;
		}
		combatString += "\nLoot:";
		foreach (Item loot in lootItems)
		{
			combatString += loot.name + ", ";
		}
		
		combatString += "\nAttack Sequences:";
		foreach(AttackSequence seq in attackSequences) {
			combatString += "\t" + seq.ToString() + "\n";
		}
		return combatString;
	}

	public Texture2D GetIcon() {
		Debug.Log("Trying: Enemies/Icons/" + LookupName);
		// Returns null when no texture exists at that path.
		Texture2D texture = Resources.Load("Enemies/Icons/" + LookupName) as Texture2D;
		return texture;
	}
	
	public GameObject GetEnemyCombatModel() {
		return (Resources.Load("Enemies/Prefabs/HighRes/" + LookupName) as GameObject);
	}
}
