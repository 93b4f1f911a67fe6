/*
 * Inspector references for a dialogue panel: title and dialogue text, plus for each of two items
 * its name, count, icon, backer, location background, check mark and root object.
 */
using UnityEngine;

public class PaperRoot : MonoBehaviour 
{
	public TextProcessor title;
	public TextProcessor dialogue;
	
	public TextProcessor item1Name;
	public TextProcessor item2Name;
	
	public GameObject item1Icon;
	public GameObject item2Icon;
	public GameObject item1Backer;
	public GameObject item2Backer;

	public GameObject item1LocBG;
	public GameObject item2LocBG;
	public TextProcessor item1Count;
	public TextProcessor item2Count;
	
	public GameObject item1Check;
	public GameObject item2Check;
	
	public GameObject item1;
	public GameObject item2;
}
