// Written for the missing AchievementSystem from its callers: counts progress on achievement blocks, unlocks and shows completed steps.
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Keeps each achievement's running total in player state under PROGRESS_KEY plus the ID, as an
/// invariant-culture double. It walks the group's steps against that total, and steps completed by
/// an increment are queued for popups and their rewards granted.
/// </summary>
public class AchievementSystem : MonoBehaviour
{
	public delegate void OnLogin(bool success);

	private const string PROGRESS_KEY = "ACHIEVEMENT_PROGRESS_";
	private const int MAX_STEPS = 5;

	private static AchievementSystem instance;
	private Queue<Achievement> unlocked = new Queue<Achievement>();

	public static AchievementSystem Instance
	{
		get { return instance; }
	}

	void Awake()
	{
		instance = this;
	}

	/// <summary>
	/// Runs the same sync as OnStateLoaded, so saved progress is applied again once the definitions
	/// are in.
	/// </summary>
	void OnDefinitionsLoaded()
	{
		OnStateLoaded();
	}

	void OnStateLoaded()
	{
		if (DefinitionLoader.Instance == null)
		{
			return;
		}
		foreach (Achievement a in DefinitionLoader.Instance.GetAllAchievements())
		{
			// Only first steps are visited, so each group syncs once. unlock is false, so
			// reapplying saved progress neither queues popups nor grants rewards a second time.
			if (a.stepNum == 1)
			{
				UpdateGroup(a.achievementID, GetProgress(a.achievementID), MAX_STEPS, false);
			}
		}
	}

	public void IncrementAchievementBlock(Achievement.Goal goal, int amount)
	{
		IncrementAchievementBlock((int)goal, amount);
	}

	public void IncrementAchievementBlock(int achievementID, double amount, int stepCount = MAX_STEPS)
	{
		// Unknown IDs are ignored and nothing is stored for them.
		if (!DefinitionLoader.Instance.GetAllAchievements().Exists(a => a.achievementID == achievementID))
		{
			return;
		}
		double progress = GetProgress(achievementID) + amount;
		PlayerStateManager.Instance.AddEntry(PROGRESS_KEY + achievementID, progress.ToString(CultureInfo.InvariantCulture));
		UpdateGroup(achievementID, progress, stepCount, true);
	}

	private double GetProgress(int achievementID)
	{
		double progress;
		// A missing entry reads as "0", and a failed parse also leaves progress at 0.
		double.TryParse(PlayerStateManager.Instance.GetEntry(PROGRESS_KEY + achievementID, "0"), NumberStyles.Float, CultureInfo.InvariantCulture, out progress);
		return progress;
	}

	private void UpdateGroup(int achievementID, double progress, int stepCount, bool unlock)
	{
		AchievementGroup group = DefinitionLoader.Instance.GetAchievementGroup(achievementID);
		List<Item> rewards = new List<Item>();
		// Each pass settles one step. With progress 250 and targets 100, 200 and 500, steps one
		// and two complete, the third gets 50 percent, and the loop breaks.
		while (group != null && !group.completed)
		{
			Achievement current = group.GetCurrentAchievement();
			if (current == null || current.complete)
			{
				group.completed = true;
				break;
			}
			if (progress < current.targetAmount)
			{
				// Mathf.Max(1, …) keeps a zero target from dividing by zero.
				current.progressPercent = (float)(progress * 100d / Mathf.Max(1, current.targetAmount));
				break;
			}
			current.progressPercent = 100f;
			current.complete = true;
			group.currentStepNum++;
			if (unlock)
			{
				if (current.reward != null)
				{
					rewards.Add(current.reward);
				}
				unlocked.Enqueue(current);
			}
			// The bound test runs first and short-circuits, so steps[currentStepNum - 1] is only
			// read while the index is inside the array.
			if (group.currentStepNum > Mathf.Min(stepCount, group.steps.Length) || group.steps[group.currentStepNum - 1] == null)
			{
				group.completed = true;
			}
		}
		// granted after the steps are settled: a reward may feed this same block
		foreach (Item reward in rewards)
		{
			InventoryManager.Instance.AddItem(reward);
		}
	}

	public bool HasUnlockedAchievements()
	{
		return unlocked.Count > 0;
	}

	public GameObject DisplayUnlockedAchievement()
	{
		if (unlocked.Count == 0)
		{
			return null;
		}
		// Shows one queued step per call, oldest first. Call again while HasUnlockedAchievements
		// is true to show the rest.
		Achievement achievement = unlocked.Dequeue();
		GameObject popup = (GameObject)Instantiate(Resources.Load("Menus/AchievementUnlocked"));
		AchievementDisplay display = popup.GetComponent<AchievementDisplay>();
		if (display != null)
		{
			// The popup gets the whole group, looked up again by ID, not just the completed step.
			display.DisplayAchievement(DefinitionLoader.Instance.GetAchievementGroup(achievement.achievementID));
		}
		return popup;
	}
}
