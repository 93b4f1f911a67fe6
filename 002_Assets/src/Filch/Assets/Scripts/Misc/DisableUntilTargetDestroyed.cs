using UnityEngine;

public class DisableUntilTargetDestroyed : MonoBehaviour {

	public GameObject target;
	
	// Update is called once per frame
	void Update () {
		// A destroyed target compares equal to null. Removing this component makes the activation
		// happen once.
		if (target == null) {
			gameObject.SetActiveRecursively(true);
			MonoBehaviour.Destroy(this);
		}
	}
}
