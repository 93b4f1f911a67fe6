/*
 * Holds a bonus stamped with the server time it was awarded and converts it to and from a
 * colon-separated save string. It counts as running strictly after timeAwarded and up to
 * timeAwarded plus duration.
 */
using System;
using UnityEngine;

public class GenericBonus
{
	public BonusType bonusType;

	public int bonusAmount;

	public int duration;

	public uint timeAwarded;

	public GenericBonus(BonusType bonusType, int bonusAmount, int duration)
	{
		this.timeAwarded = TimeManager.Instance.getCurrentServerTime();
		this.bonusType = bonusType;
		this.bonusAmount = bonusAmount;
		this.duration = duration;
	}

	public GenericBonus(BonusType bonusType, int bonusAmount, int duration, uint timeAwarded)
	{
		this.timeAwarded = timeAwarded;
		this.bonusType = bonusType;
		this.bonusAmount = bonusAmount;
		this.duration = duration;
	}

	public string makeSaveString()
	{
		// Coins, 2, 60, 1000 gives "Coins:2:60:1000". loadSaveString reverses this by enum name,
		// and it throws on missing or malformed parts.
		return this.bonusType + ":" + this.bonusAmount + ":" + this.duration + ":" + this.timeAwarded;
	}

	public static GenericBonus loadSaveString(string toLoadFrom)
	{
		string[] array = toLoadFrom.Split(new char[]
		{
			':'
		});
		global::BonusType bonusType = (global::BonusType)Enum.Parse(typeof(global::BonusType), array[0]);
		int bonusAmount = int.Parse(array[1]);
		int duration = int.Parse(array[2]);
		uint timeAwarded = uint.Parse(array[3]);
		return new GenericBonus(bonusType, bonusAmount, duration, timeAwarded);
	}

	public bool isActive()
	{
		return this.hasStarted() && !this.hasExpired();
	}

	public bool hasStarted()
	{
		// Uses a strict comparison, so a bonus created now is not active until server time
		// advances.
		return TimeManager.Instance.getCurrentServerTime() > this.timeAwarded;
	}

	public bool hasExpired()
	{
		// The sum is widened to long so it cannot wrap. With award 1000 and duration 60, the bonus
		// is active from 1001 through 1060 and expired from 1061.
		return (long)((ulong)TimeManager.Instance.getCurrentServerTime()) > (long)((ulong)this.timeAwarded) + (long)this.duration;
	}

	public long timeRemaining()
	{
        // Goes negative after expiry; at 1070 this gives -10.
        return (long)this.timeAwarded + this.duration - TimeManager.Instance.getCurrentServerTime();
	}
}
