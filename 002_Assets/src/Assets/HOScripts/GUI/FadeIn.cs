// Written for the missing FadeIn class from its callers: fades its renderers in, then removes itself.
using UnityEngine;

public class FadeIn : MonoBehaviour
{
	public bool startFadedOut = true;
	public float fadeDuration = 0.5f;
	private float alpha;

	void Start()
	{
		alpha = startFadedOut ? 0f : GetAlpha();
		SetAlpha(alpha);
	}

	void Update()
	{
		alpha = fadeDuration > 0f ? alpha + Time.deltaTime / fadeDuration : 1f;
		SetAlpha(Mathf.Min(alpha, 1f));
		if (alpha >= 1f)
		{
			Destroy(this);
		}
	}

	private float GetAlpha()
	{
		Renderer r = GetComponentInChildren<Renderer>();
		return r != null ? r.material.color.a : 0f;
	}

	private void SetAlpha(float a)
	{
		foreach (Renderer r in GetComponentsInChildren<Renderer>())
		{
			Color c = r.material.color;
			c.a = a;
			r.material.color = c;
		}
	}
}
