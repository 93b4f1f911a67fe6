/*
 * Spawns an ally prefab as a child of a spawn point on each button click, placing it at a random
 * local offset and initializing its controller.
 */
using UnityEngine;

public class CheatAllySpawner : MonoBehaviour {
	
	public Transform spawnPointBasis;
	public Vector3 variance;
	public GameObject allyPrefab;
	
	private FaeType[] selectableFaeTypes = new FaeType[] { FaeType.DaoineSidhe };
	
	public void OnGUIButtonClicked( GUIButton b )
	{
		GameObject ally = Object.Instantiate( allyPrefab ) as GameObject;
		ally.transform.parent = spawnPointBasis;
		
		// Each axis is drawn independently, so variance (2,0,1) gives x in [-2,2], y at 0, and z
		// in [-1,1].
		Vector3 spawnLoc = new Vector3 ( Random.Range(-variance.x, variance.x),
										Random.Range(-variance.y, variance.y),
										Random.Range(-variance.z, variance.z) );
		
		ally.transform.localPosition = spawnLoc;
		
		ally.GetComponent<AllyController>().Initialize( new Ally("bob", selectableFaeTypes, 1, 5) );
		
	}
}
