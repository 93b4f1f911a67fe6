/*
 * Each frame, while outlineEnabled is set and the material name contains "_Outline", sets the
 * outline colour's alpha to the absolute sine of time times animationMultiplier.
 */
using UnityEngine;

public class AnimatedOutline : MonoBehaviour {
	
	public bool outlineEnabled = false;
	public float animationMultiplier = 1.0f;
	void Update () {
		if (renderer.material.name.Contains("_Outline") && outlineEnabled == true){
			Color oldCol = renderer.material.GetColor("_OutlineColor");
			float alpha = Mathf.Abs( Mathf.Sin(Time.time * animationMultiplier) );
			renderer.material.SetColor("_OutlineColor", new Color(oldCol.r, oldCol.g, oldCol.b, alpha)	);
		}
	}
}
