// Written for the missing GiftedItem from its callers: a gift waiting for the player (server gifts call, gift messages).
public class GiftedItem
{
	private static int nextLocalId = -1;

	public int id;
	public int sender_id;
	public string item_name;

	public Item giftItem
	{
		get { return DefinitionLoader.Instance.GetItem(item_name, true); }
	}

	public GiftedItem()
	{
	}

	public GiftedItem(string itemName, int senderId)
	{
		item_name = itemName;
		sender_id = senderId;
		id = nextLocalId--;
	}

	public GiftedItem(string itemName, int senderId, string giftId)
	{
		item_name = itemName;
		sender_id = senderId;
		id = int.Parse(giftId);
	}

	public override string ToString()
	{
		return item_name + ":" + sender_id + ":" + id;
	}
}
