/// <summary>
/// Lists quest activities, with NONE as zero and the default, followed by eleven activities, so
/// NightInvestigation is 11.
/// </summary>
public enum QuestActivity
{
	NONE,
	Access,
	Apprehension,
	ApprehensionForced,
	Questioning,
	Investigation,
	Recruitment,
	Collection,
	Inventory,
	Puzzle,
	Breach,
	NightInvestigation
}
