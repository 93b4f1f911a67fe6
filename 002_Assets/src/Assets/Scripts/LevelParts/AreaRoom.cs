// Written for the missing AreaRoom class from its callers: the lock over a room of an area map.
using UnityEngine;

public class AreaRoom : MonoBehaviour
{
	public Room myRoom;

	void Awake()
	{
		if (myRoom == null && DefinitionLoader.Instance != null)
		{
			myRoom = DefinitionLoader.Instance.GetRoom(Application.loadedLevelName + "-" + gameObject.name);
		}
	}

	public void AnimateLock()
	{
		if (animation != null)
		{
			animation.Play();
		}
	}
}
