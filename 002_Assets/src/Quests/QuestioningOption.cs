/*
 * One question choice with its result and optional bribe and warm touch texts; both has-checks
 * return false for null or empty.
 */
using System;

[Serializable]
public class QuestioningOption {
	public string question;
	public string result;
	public string bribe;
	public string warmTouch;

	public bool hasBribe()
	{
		return bribe != null && bribe.Length > 0;
	}

	public bool hasWarmTouch ()
	{
		return !string.IsNullOrEmpty(warmTouch);
	}
}
