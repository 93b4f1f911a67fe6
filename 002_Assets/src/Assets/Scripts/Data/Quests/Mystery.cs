/*
 * A quest tied to a character, with a description and the items it requests and requires, whose
 * ToString lists its own fields before the shared quest rewards.
 */
using System.Collections.Generic;

public class Mystery : Quest
{
	public BaseCharacter character;
	public string description;
	
	public List<Item> itemsRequested = new List<Item>();
	public List<Item> itemsRequired = new List<Item>();
	
	public override string ToString ()
	{
		string result = string.Empty;
		
		result = result + "Mystery ---- ID: " + id;
		// character must be set, since GetBaseName is called on it.
		result = result + "\n\tCharacter: " + character.GetBaseName();
		result = result + "\n\tDescription: " + description;

		result += "\n\tRequested Items: ";
		foreach (Item item in itemsRequested) {
			result = result + (item.name + ", ");
		}
		result += "\n\tRequired Items: ";
		foreach (Item item in itemsRequired) {
			result = result + (item.name + ", ");
		}
		
		result += base.ToString();
	
		return result;
	}
}
