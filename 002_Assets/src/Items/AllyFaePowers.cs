/*
 * Groups AllyFaePower entries by FaeType and resolves the entry for a given level: the one with
 * the highest minLevel not above that level.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AllyFaePowers {

	private Dictionary<FaeType, List<AllyFaePower>> powersSpec;
	
	public AllyFaePowers()
	{
		powersSpec = new Dictionary<FaeType, List<AllyFaePower>>();

	}

	public void AddAllyFaePower(AllyFaePower allyPower)
	{
		if (!powersSpec.ContainsKey(allyPower.type))
		{
			powersSpec[allyPower.type] = new List<AllyFaePower>();
		}

		powersSpec[allyPower.type].Add(allyPower);
	}

	public AllyFaePower GetAllyFaePower(FaeType type, int level)
	{
		if(!powersSpec.ContainsKey(type))
		{
			return null;
		}
		AllyFaePower resultPower = null;
		int maxLevel = -1;
		foreach(AllyFaePower power in powersSpec[type])
		{
			// The strict comparison keeps the first entry added when two share a minLevel; for
			// example, entries at 1, 5 and 10 with level 7 select the 5 entry.
			if(power.minLevel<=level && maxLevel<power.minLevel)
			{
				resultPower = power;
				maxLevel = power.minLevel;
			}
		}
		if(resultPower == null)
		{
			Debug.LogError(string.Format("No spec found for type {0} level {1}", type.ToString(), level));
			return null;
		}

		// An entry with no power name acts as a template scaled by level: with level 3, parameter
		// 2.7 and cost 50, the result has parameter 5 and cost 350, and its minLevel is left at 0.
		if (string.IsNullOrEmpty(resultPower.power))
		{
			return new AllyFaePower()
			{
				bonus = resultPower.bonus,
				parameter = level + (int)resultPower.parameter,
				cost = 100*level + resultPower.cost,
				power = string.Empty,
				recharge = resultPower.recharge,
				type = resultPower.type
		};
		}

		// Named entries are returned as the stored instance itself, not a copy.
		return resultPower;
	}

	public IEnumerable<FaeType> GetSpecifiedFaeTypes()
	{
		return powersSpec.Keys;
	}
}
