// Written for the missing ItemSelectMenu class from its callers: lets the player pick the item to search for at a location.
using UnityEngine;
using System;
using System.Collections.Generic;

public class ItemSelectMenu : MonoBehaviour
{
	public Scroller scroller;
	public GameObject entryPrefab;
	private List<Item> selectableItems;
	private Action<Item> onItemSelected;

	/// <summary>
	/// Selectable items are listed first, then the ones locked by activity, then those locked by
	/// level. Only the first list is kept for click matching, and locked entries get disabled
	/// buttons.
	/// </summary>
	public void Setup(List<Item> items, List<Item> lockedByActivity, List<Item> lockedByLevel, Action<Item> onSelect)
	{
		selectableItems = items;
		onItemSelected = onSelect;
		AddEntries(items, false);
		AddEntries(lockedByActivity, true);
		AddEntries(lockedByLevel, true);
		if (scroller != null)
		{
			// The scroller is refreshed once, after all entries are added.
			scroller.OnUpdate(true);
		}
	}

	private void AddEntries(List<Item> items, bool locked)
	{
		if (items == null || scroller == null || entryPrefab == null)
		{
			return;
		}
		foreach (Item item in items)
		{
			GameObject entry = Instantiate(entryPrefab) as GameObject;
			// The entry is named after its item because OnGUIButtonClicked matches clicks to items
			// by that name.
			entry.name = item.name;
			TextProcessor text = entry.GetComponentInChildren<TextProcessor>();
			if (text != null)
			{
				text.OnSetText(item.name);
			}
			if (entry.renderer != null)
			{
				entry.renderer.material.mainTexture = item.GetIcon();
			}
			GUIButton button = entry.GetComponentInChildren<GUIButton>();
			if (button != null && locked)
			{
				button.disable();
			}
			scroller.OnAddEntry(entry);
		}
	}

	void OnGUIButtonClicked(GUIButton b)
	{
		if (b.name == "btn_close" || b.name == "btn_X")
		{
			MenuButtonClickSound.playButtonSound();
			Destroy(gameObject);
			return;
		}
		// The first selectable item with the clicked name wins. A click that matches nothing, such
		// as a locked item, does nothing and leaves the menu open.
		Item chosen = selectableItems == null ? null : selectableItems.Find(i => i.name == b.name);
		if (chosen != null && onItemSelected != null)
		{
			MenuButtonClickSound.playButtonSound();
			// The callback runs before the menu destroys itself.
			onItemSelected(chosen);
			Destroy(gameObject);
		}
	}
}
