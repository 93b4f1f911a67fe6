// Written for the missing TutorialArrow class from its callers: a tutorial pointer that can be told to go.
using UnityEngine;

public class TutorialArrow : MonoBehaviour
{
	public void DestroySelf()
	{
		Destroy(gameObject);
	}
}
