// Written for the missing DailyRewardReport from its callers: the server's answer to the rewards call.
public class DailyRewardReport
{
	public int reward_day;
	public bool deserves_reward;
}
