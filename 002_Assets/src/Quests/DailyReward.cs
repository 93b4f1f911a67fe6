/*
 * Item, artifact, coin and gem rewards tied to one day number, which defaults to 1.
 */
using UnityEngine;

public class DailyReward {
	public int dayNumber = 1;
	public Item itemReward;
	public Item artifactReward;
	public int coinReward;
	public int gemReward;
}
