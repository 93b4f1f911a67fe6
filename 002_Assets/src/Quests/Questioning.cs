/*
 * A questioning session with a character at a location, with its steps held in an int-keyed
 * dictionary and in a list, and an optional reward. Its icon comes from myChar, which must be set.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using VELTAVIK;

[Serializable]
public class Questioning {
	public string identifier;
	[VELTAVIKDataAttribute]
	public string character;
	public string location;
	public int startLine;
	public int endLine;
	public string reward;
	public string musicTrack;
	public BaseCharacter myChar;

	public Dictionary<int, QuestioningStep> questioningSeries = new Dictionary<int, QuestioningStep>();
	public List<QuestioningStep> questioningList = new List<QuestioningStep>();

	public Texture2D GetIcon() {
		return myChar.GetIcon();
	}

	public bool HasReward()
	{
		return reward != string.Empty;
	}
}
