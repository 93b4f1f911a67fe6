// Written for the missing LocalAchievement from its callers: an achievement's progress as kept on the device, for AchievementService sync.
public class LocalAchievement
{
	public Achievement achievement;
	public double percent;
}
