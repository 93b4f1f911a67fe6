// Written for the missing DailyRewardManager from its callers: asks the server's rewards call which day the player is on and gives that day's reward once.
using UnityEngine;

public class DailyRewardManager : MonoBehaviour
{
	private static DailyRewardManager instance;
	private DailyRewardReport report;
	private bool rewardGiven;

	public static DailyRewardManager Instance
	{
		get { return instance; }
	}

	public int RewardDay
	{
		get { return report != null ? Mathf.Max(1, report.reward_day) : 1; }
	}

	void Awake()
	{
		instance = this;
	}

	void OnStateLoaded()
	{
		WebRequestManager.Instance.GetDailyReward(OnReport, OnReportFailed);
	}

	private void OnReport(DailyRewardReport newReport)
	{
		report = newReport;
		rewardGiven = false;
	}

	private void OnReportFailed(string error)
	{
		Debug.LogWarning("Daily reward check failed: " + error);
	}

	public bool AccountDeservesReward()
	{
		return report != null && report.deserves_reward && !rewardGiven;
	}

	// Gives today's reward and opens the daily reward menu, which closes itself.
	public GameObject GiveReward()
	{
		rewardGiven = true;
		DailyReward reward = DefinitionLoader.Instance.GetDailyReward(RewardDay);
		if (reward != null)
		{
			if (reward.coinReward > 0)
			{
				PlayerManager.Instance.Coins += reward.coinReward;
			}
			if (reward.gemReward > 0)
			{
				PlayerManager.Instance.Gems += reward.gemReward;
			}
			if (reward.itemReward != null)
			{
				InventoryManager.Instance.AddItem(reward.itemReward);
			}
			if (reward.artifactReward != null)
			{
				InventoryManager.Instance.AddItem(reward.artifactReward);
			}
		}
		PlayerStateManager.Instance.Save();
		return (GameObject)Instantiate(Resources.Load("Menus/DailyRewardMenu"));
	}
}
