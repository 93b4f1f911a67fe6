/*
 * One power's stats and text at one level, with its icon loaded from Items/Power by power name.
 */
using UnityEngine;

public class FaePowerSpec
{
	public string power;
	public int level;
	public double parameter;
	public int cost;
	public int recharge;
	public string description;
	public string shortDescription;

	public Texture2D GetIcon()
	{
		return Resources.Load("Items/Power/"+power) as Texture2D;
	}
}
