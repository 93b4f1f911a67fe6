/*
 * Names a cut scene and the case and assignment numbers it belongs to, and loads its image from
 * CutScenes by name.
 */
using UnityEngine;

public class CutSceneInfo {
	public string name;
	public string title;
	public string description;
	public int caseNum;
	public int assignmentNum;
	
	public override string ToString ()
	{
		string cutSceneString = string.Empty;
		cutSceneString += "Name: " + name;
		cutSceneString += "\nTitle: " + title;
		cutSceneString += "\nDescription: " + description;
		cutSceneString += "\nCase #" + caseNum.ToString ();
		cutSceneString += "\nAssignment #" + assignmentNum.ToString ();
		return cutSceneString;
	}
	
	public Texture2D GetIcon() {
		Texture2D texture = Resources.Load("CutScenes/" + name) as Texture2D;
		// Load Tomato if not found
		if(texture == null) {
			// The fallback comes from Characters/Icons, not from the CutScenes folder.
			texture = Resources.Load("Characters/Icons/TomatoDyson") as Texture2D;
		}
		return texture;
	}
}
