/*
 * Tracks a five-slot chain of achievement steps; GetCurrentAchievement maps the 1-based
 * currentStepNum to a slot and clamps anything past 5 to the last slot.
 */
using UnityEngine;

public class AchievementGroup {
	public int currentStepNum;
	public int id;
	
	public Achievement[] steps = new Achievement[5];
	public bool completed;
	
	public Achievement GetCurrentAchievement()
	{
		return steps[Mathf.Min(currentStepNum-1, 4)];
	}
}
