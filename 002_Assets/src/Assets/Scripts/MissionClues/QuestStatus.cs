/// <summary>
/// Orders quest states from None (0) to Done (4), so Accepted is 2 and TurnIn is 3.
/// </summary>
public enum QuestStatus
{
	None,
	Available,
	Accepted,
	TurnIn,
	Done
}
