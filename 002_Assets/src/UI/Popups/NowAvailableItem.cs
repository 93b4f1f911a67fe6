// Written for the missing NowAvailableItem class from its callers: one entry of the level-up list of newly unlocked rooms and items.
using UnityEngine;

public class NowAvailableItem : MonoBehaviour
{
	public TextProcessor title;
	public Renderer icon;

	public void InitializeRoom(Room room)
	{
		Show(string.IsNullOrEmpty(room.title) ? room.name : room.title, room.GetIcon());
	}

	public void InitializeItem(Item item)
	{
		Show(item.name, item.GetIcon());
	}

	private void Show(string text, Texture2D texture)
	{
		if (title != null)
		{
			title.OnSetText(text);
		}
		if (icon != null)
		{
			icon.material.mainTexture = texture;
		}
	}
}
