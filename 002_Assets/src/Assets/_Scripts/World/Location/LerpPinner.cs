/*
 * Moves this object to a point between two transforms, blended by a stored factor, whenever
 * OnUpdatePinners is called.
 */
using UnityEngine;

public class LerpPinner : MonoBehaviour {
    public Transform lerpFrom;
    public Transform lerpTo;

    public float factor;

    public void OnUpdatePinners() {
        // Factor 0 gives lerpFrom, 1 gives lerpTo, 0.5 the midpoint; Vector3.Lerp clamps the
        // factor to 0–1.
        transform.position = Vector3.Lerp(lerpFrom.position, lerpTo.position, factor);
    }

    /// <summary>
    /// A new factor only moves the object on the next OnUpdatePinners call.
    /// </summary>
    public void OnSetFactor(float factor) {
        this.factor = factor;
    }
}
