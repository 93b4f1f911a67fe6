// Written for the missing CheatManager from its callers: developer cheats, all off unless asked for.
using UnityEngine;

public class CheatManager : MonoBehaviour
{
	private static CheatManager instance;

	public int startAtMission = 0;
	public bool goToMissionCheatState = false;
	public bool findAndSeekCheatModes = false;
	public bool mapHudCheatMenu = false;

	public static CheatManager Instance
	{
		get { return instance; }
	}

	void Awake()
	{
		instance = this;
	}

	public void CheatStartAtMission(int mission)
	{
		Debug.Log("CheatManager: start at mission " + mission);
		startAtMission = mission;
		goToMissionCheatState = true;
	}

	// Called once the assignments are defined: the missions before the chosen one count as done.
	public void CheatStartAtMission()
	{
		if (!goToMissionCheatState)
		{
			return;
		}
		for (int id = 1; id < startAtMission; id++)
		{
			Assignment done = DefinitionLoader.Instance.GetAssignment(id);
			if (done != null)
			{
				QuestManager.Instance.OnLoadCompletedAssignment(done);
			}
		}
		Assignment start = DefinitionLoader.Instance.GetAssignment(startAtMission);
		if (start != null)
		{
			QuestManager.Instance.OnLoadActiveAssignment(start);
		}
		SyncTutorialStep(startAtMission);
	}

	// QuestManager reads the cheat on OnDefinitionsLoaded; TutorialManager answers after it, and the cheat ends here.
	void OnTutorialManagerLoaded()
	{
		goToMissionCheatState = false;
	}

	public void SyncTutorialStep(int mission)
	{
		if (startAtMission > 1 && mission >= startAtMission && TutorialManager.Instance.CurrentTutorialStep < TutorialStep.After)
		{
			Debug.Log("CheatManager: tutorial skipped for mission " + mission);
			TutorialManager.Instance.CurrentTutorialStep = TutorialStep.After;
		}
	}
}
