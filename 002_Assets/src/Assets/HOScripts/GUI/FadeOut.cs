// Written for the missing FadeOut class from its callers: fades its renderers out, then removes itself.
using UnityEngine;

public class FadeOut : MonoBehaviour
{
	public float fadeSpeedModifier = 1f;

	void Update()
	{
		float alpha = 0f;
		foreach (Renderer r in GetComponentsInChildren<Renderer>())
		{
			Color c = r.material.color;
			c.a = Mathf.Max(0f, c.a - Time.deltaTime * fadeSpeedModifier);
			r.material.color = c;
			alpha = Mathf.Max(alpha, c.a);
		}
		if (alpha <= 0f)
		{
			Destroy(this);
		}
	}
}
