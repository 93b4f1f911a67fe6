using UnityEngine;

// Destroys this object while the tutorial is before the specified step (or past it when greaterThan is set)
public class TutorialDestroyer : MonoBehaviour {
	public string destroyAtOrBeforeTutorialStep;
	public bool greaterThan;
	
	void Awake(){
		// An empty name keeps the object. Otherwise the name must be a TutorialStep member or
		// Enum.Parse throws. Both comparisons are strict, so an equal step keeps the object.
		if (destroyAtOrBeforeTutorialStep != string.Empty) {
			TutorialStep destroyAt = (TutorialStep)System.Enum.Parse(typeof(TutorialStep), destroyAtOrBeforeTutorialStep);
			if ((!greaterThan && (int) destroyAt > (int) TutorialManager.Instance.CurrentTutorialStep) ||
			(greaterThan && (int) destroyAt < (int) TutorialManager.Instance.CurrentTutorialStep)) {
				Destroy(gameObject);
			}
		}
	}
}
