using UnityEngine;
using LitJson;

/// <summary>
/// Holds explore settings set in the inspector; Instance is whichever one ran Awake last.
/// </summary>
public class SearchManager : MonoBehaviour 
{
	private static SearchManager instance;
	public static SearchManager Instance{get{return instance;}}
	
	public int exploreCost;
	public int exploreReward;
	public Item searchItem; //item found
	public float findChance; //chance to find the given item
	public Texture2D locationImage;
	
	// Use this for initialization
	void Awake () 
	{
		instance = this;
	}
}
