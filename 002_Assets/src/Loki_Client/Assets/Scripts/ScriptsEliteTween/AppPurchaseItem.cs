// Written for the missing AppPurchaseItem from its callers: an in-app purchase listed by the server's purchases call.
using System;

public class AppPurchaseItem : IComparable<AppPurchaseItem>
{
	public string name;
	public float price;
	public int quantity;

	public int CompareTo(AppPurchaseItem other)
	{
		return quantity.CompareTo(other.quantity);
	}
}
