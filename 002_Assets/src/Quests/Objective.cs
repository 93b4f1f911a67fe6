/*
 * A quest objective: items requested, items to add to a location, and items the player must hold,
 * plus its areas, an activity and intro and outro texts. Completion is computed from
 * InventoryManager on every read of isComplete, so it reflects the inventory at that moment.
 */
using System.Collections.Generic;

public class Objective {
	public List<Item> itemsRequested = new List<Item>();
	public List<Item> itemsAddedToLocation = new List<Item>();

	public List<Item> itemsRequired = new List<Item>();
	
	public List<Area> objAreas = new List<Area>();

	public bool isComplete
	{
		get { return IsComplete(); }
	}
	
	public string introDescription;
	public string outroDescription;
	
	public QuestActivity activity;
	
	public override string ToString() {
		string objString = string.Empty;
		objString += "\n\t\tIntro Description: " + introDescription;
		objString += "\n\t\tOutro Description: " + outroDescription;
		objString += "\n\t\tItems requested: ";
		foreach( Item item in itemsRequested ) {
			objString += item.name + ", ";
		}
		objString += "\n\t\tItems to be added to location: ";
		foreach( Item item in itemsAddedToLocation ) {
			objString += item.name + ", ";
		}
		objString += "\n\t\tItems required: ";
		foreach( Item item in itemsRequired ) {
			objString += item.name + ", ";
		}
		if(objAreas != null) {
			List<string> levels = new List<string>();
			foreach(Area area in objAreas){
				levels.Add(area.GetFullName());
			}
			objString += "\n\t\tLocations: " + levels;
		} else {
			objString += "\n\tLocation: NONE";
		}
		// activity is dereferenced without a check, so it must be set before ToString.
		objString += "\n\t\tActivity: " + activity.ToString();
		return objString;
	}
	
	public bool IsComplete() {
		foreach(Item item in itemsRequired)
		{
			// Duplicates in itemsRequired raise the needed count: [A, A, B] needs two A and one B,
			// and an empty list counts as complete.
			if(InventoryManager.Instance.GetQuantityOfItem(item) < itemsRequired.FindAll(i => i == item).Count)
			{
				return false;
			}
		}
		return true;
	}
}
