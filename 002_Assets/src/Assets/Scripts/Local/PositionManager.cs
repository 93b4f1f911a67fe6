// Written for the missing PositionManager class from its callers: hands each hidden-object group a free spot, mandatory spots first.
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Spots in use are remembered by world position until ResetSharedLocations, so later groups avoid
/// them even under a different root.
/// </summary>
public class PositionManager : MonoBehaviour
{
	public static PositionManager Instance { get; private set; }

	private List<Vector3> usedLocations = new List<Vector3>();
	private List<Transform> mandatoryPositions = new List<Transform>();

	void Awake()
	{
		Instance = this;
	}

	public void ChooseMandatoryPositions()
	{
		mandatoryPositions.Clear();
		foreach (Object o in FindObjectsOfType(typeof(Transform)))
		{
			if (o.name.StartsWith("mandatory"))
			{
				mandatoryPositions.Add(o as Transform);
			}
		}
	}

	public void ResetSharedLocations()
	{
		usedLocations.Clear();
	}

	public Transform ValidatePositions(Transform posRoot)
	{
		List<Transform> free = new List<Transform>();
		foreach (Transform child in posRoot)
		{
			if (!usedLocations.Contains(child.position))
			{
				if (mandatoryPositions.Contains(child))
				{
					// A free mandatory child wins outright: the other candidates are dropped and
					// the scan stops.
					free.Clear();
					free.Add(child);
					break;
				}
				free.Add(child);
			}
		}
		if (free.Count == 0)
		{
			// When every child is taken, a random one is reused and not recorded. An empty root
			// returns null.
			return posRoot.childCount > 0 ? posRoot.GetChild(Random.Range(0, posRoot.childCount)) : null;
		}
		Transform chosen = free[Random.Range(0, free.Count)];
		// Only fresh picks are recorded, so the next call skips this position.
		usedLocations.Add(chosen.position);
		return chosen;
	}
}
