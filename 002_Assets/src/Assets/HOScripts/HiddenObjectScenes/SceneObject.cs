// Written for the missing SceneObject class from its callers: base of the tappable objects of a hidden-object scene.
using UnityEngine;

/// <summary>
/// A tap runs OnMouseUpAsButton, then OnButtonClicked, then grabObject, and subclasses override the
/// last two. Grabbing sets inactive, so the same object is not grabbed twice through the base path.
/// </summary>
public class SceneObject : MonoBehaviour
{
	public const float Z_AXIS_PUSH = -100f;
	public const string SPIN_ANIMATION = "spin";

	public bool disabled = false;
	public bool inactive = false;

	protected Transform myTransform;
	protected Animation myAnimation;
	private GameObject hintEffect;

	protected virtual void Start()
	{
		myTransform = transform;
		myAnimation = GetComponentInChildren<Animation>();
		// Adds an empty Animation when none exists, so subclasses can rely on myAnimation not
		// being null.
		if (myAnimation == null)
		{
			myAnimation = gameObject.AddComponent<Animation>();
		}
	}

	void OnMouseUpAsButton()
	{
		if (enabled && (GUIController.Instance == null || GUIController.Instance.IsActive))
		{
			OnButtonClicked();
		}
	}

	protected virtual void OnButtonClicked()
	{
		if (!disabled && !inactive)
		{
			grabObject();
		}
	}

	public virtual void grabObject()
	{
		OnStopHintEffect();
		inactive = true;
	}

	public void OnPlayHintEffect(string effectName)
	{
		OnStopHintEffect();
		// Any earlier hint is removed first, so at most one exists. EffectsManager is used when
		// present, otherwise a prefab of that name is loaded from Resources/Prefabs.
		hintEffect = EffectsManager.Instance != null ? EffectsManager.Instance.createNewEffect(effectName) : Instantiate(Resources.Load("Prefabs/" + effectName)) as GameObject;
		if (hintEffect != null)
		{
			hintEffect.transform.position = transform.position;
			// Parenting keeps the hint moving with the object, and Unity destroys it along with
			// the object.
			hintEffect.transform.parent = transform;
		}
	}

	public void OnStopHintEffect()
	{
		if (hintEffect != null)
		{
			Destroy(hintEffect);
			hintEffect = null;
		}
	}
}
