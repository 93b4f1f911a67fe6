using UnityEngine;

/// <summary>
/// Pairs an item with a number. The constructor stores both unchecked.
/// </summary>
public class ItemQuantity
{
	public int amount; // could be quantity or capacity
	public Item item;
	
	public ItemQuantity(Item i, int quantity)
	{
		item = i;
		amount = quantity;
	}
}
