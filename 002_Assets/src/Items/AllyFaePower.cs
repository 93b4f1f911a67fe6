/*
 * Plain data for one ally fae power tier, which AllyFaePowers selects by minLevel.
 */
using UnityEngine;

public class AllyFaePower {
	public FaeType type;
	public int minLevel;
	public string power;
	public BonusType bonus;
	public double parameter;
	public int recharge;
	public int cost;
}
