// Written for the missing DelayedDestroy class from its callers: destroys its object after a delay that can be paused.
using UnityEngine;

public class DelayedDestroy : MonoBehaviour
{
	public float delay = 1f;
	private bool paused = false;
	private float elapsed = 0f;

	public float Delay
	{
		get { return delay; }
		set { delay = value; elapsed = 0f; }
	}

	public bool Paused
	{
		get { return paused; }
		set { paused = value; }
	}

	void Update()
	{
		if (paused)
		{
			return;
		}
		elapsed += Time.deltaTime;
		if (elapsed >= delay)
		{
			Destroy(gameObject);
		}
	}
}
