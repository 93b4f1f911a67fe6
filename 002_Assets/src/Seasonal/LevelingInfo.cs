/*
 * Per-level caps and rewards: energy starts at 15 and grows by 10 per level (level 3 gives 45),
 * and the gem reward scales a base of 5 by the active gem bonuses from PlayerManager.
 */
using UnityEngine;

public class LevelingInfo
{
	public int level;
	public int maxXP;

	public int MaxEnergy
	{
		get
		{
			return 15 + 10*level;
		}
	}
	
	public int MaxPower {get;set;}

	public int GemReward
	{
		get
		{
			int result = 0;
			foreach(GenericBonus bonus in PlayerManager.Instance.genericBonuses)
			{
				if(bonus.bonusType == BonusType.Gems)
				{
					if(bonus.isActive())
					{
						result += bonus.bonusAmount;
					}
				}
			}
			// Bonuses are summed percentages: a total of 30 gives 5 × 1.3 = 6.5, truncated to 6.
			float mod = (1f+((float)result/100f));
			return (int)(5f * mod);
		}
	}

	public override string ToString ()
	{
		string levelString = string.Empty;
		levelString += "Level: " + level.ToString();
		levelString += "\nMax XP for level: " + maxXP.ToString();
		levelString += "\nEnergy reward: " + MaxEnergy.ToString();
		levelString += "\nGem reward: " + GemReward.ToString();

		return levelString;
	}
}
