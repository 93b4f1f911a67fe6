/*
 * Keeps one hidden object in a group and moves it among the group's candidate spots, which are the
 * children of a child transform named "pos". Awake caches that root and the first
 * FindAndSeekObject below the group, and the other methods rely on both. ChooseRandomLocation lets
 * the PositionManager pick a spot. FillAllLocations puts a copy at every spot, and
 * UnfillAllLocations removes the copies and picks a spot again.
 */
using UnityEngine;

public class FindAndSeekGroup : MonoBehaviour {
	
	private Transform posRoot;
	private FindAndSeekObject fsObj;
	
	void Awake()
	{
		posRoot = transform.Find("pos");
		fsObj = transform.GetComponentInChildren<FindAndSeekObject>();
		if(posRoot == null)
		{
			Debug.LogError("Did not find position root on object " + gameObject.name);
		}
		if(fsObj == null)
		{
			Debug.LogError("Did not find FindAndSeekObject on object " + gameObject.name);
		}
	}
	
	public void ChooseRandomLocation()
	{
		if(fsObj == null)
			return;

		if(posRoot.childCount == 0)
		{
			Debug.LogError(gameObject.name + " has no positions");
		}

		Transform validPos = PositionManager.Instance.ValidatePositions(posRoot);

		if(validPos == null)
		{
			Debug.LogError("No valid positions found for " + gameObject.name);
		}

		// Reparenting and zeroing the local transform makes the object take the chosen spot's
		// position, rotation and scale.
		fsObj.transform.parent = validPos;
		fsObj.transform.localPosition = Vector3.zero;
		fsObj.transform.localEulerAngles = Vector3.zero;
		fsObj.transform.localScale = Vector3.one;
	}

	public void FillAllLocations()
	{
		FindAndSeekObject tempFSObj = fsObj;
		GameObject previousObject = null;
		if(fsObj == null)
			return;

		foreach(Transform child in posRoot)
		{
			if(tempFSObj == null)
			{
				previousObject = Instantiate(fsObj.gameObject) as GameObject;
				tempFSObj = previousObject.transform.GetComponentInChildren<FindAndSeekObject>();
			}
			tempFSObj.transform.parent = child;
			tempFSObj.transform.localPosition = Vector3.zero;
			tempFSObj.transform.localEulerAngles = Vector3.zero;
			tempFSObj.transform.localScale = Vector3.one;
			if(previousObject != null)
			{
				// Copies keep their visuals but lose the FindAndSeekObject component, which is how
				// UnfillAllLocations tells them apart from the original.
				Destroy(tempFSObj);
			}
			tempFSObj = null;

		}
	}

	public void UnfillAllLocations()
	{
		foreach(Transform child in posRoot)
		{
			foreach(Transform child2 in child)
			{
				if(child2.GetComponent<FindAndSeekObject>() == null)
					Destroy(child2.gameObject);
			}
		}

		ChooseRandomLocation();
	}
}
