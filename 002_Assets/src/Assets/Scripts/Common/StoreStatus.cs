/// <summary>
/// Gives a store entry's status as None, New or Deal, numbered 0 to 2, so None is the default.
/// </summary>
public enum StoreStatus
{
	None,
	New,
	Deal
}
