/*
 * Serializable combat data: a Move carries damage and its attacker, an Attack places a Move at a
 * spawn point for a duration, and an AttackSequence is an ordered list of Attacks whose length is
 * its count.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[Serializable]
public class Move{
	public string identifier;
	public int damage;
	public AttackOwner attacker;

	public override string ToString ()
	{
		return identifier;
	}
}

[Serializable]
public class Attack {
	public int spawnPoint;
	public float duration ;
	public Move move;

	public override string ToString ()
	{
		string output = string.Format("({0} => loc:{1} time:{2})", move.ToString(),spawnPoint, duration);
		return output;
	}
}

[Serializable]
public class AttackSequence {
	public List<Attack> attackList = new List<Attack>();

	public override string ToString ()
	{
		string output = "Attack List:\n\t[";
		foreach(Attack attack in attackList)
		{
			output += attack.ToString();
		}
		output += "]";
		
		return output;
	}

	public virtual int getLength(){
		return attackList.Count;
	}
}

[Serializable]
public class SpecialMove : AttackSequence{
	public string specialName;

	public SpecialMove(string name){
		specialName = name;
	}
	
	/// <summary>
	/// A special move counts as a single step no matter how many attacks its inherited list holds.
	/// </summary>
	public override int getLength ()
	{
		return 1;
	}

	public override string ToString ()
	{
		return specialName;
	}
}
