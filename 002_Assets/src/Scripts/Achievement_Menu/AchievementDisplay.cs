// Written for the missing AchievementDisplay from its callers: shows an achievement group's current step in the awards menu or an unlock popup.
using UnityEngine;

/// <summary>
/// Shows the current step of one achievement group. A null group or a group with no current
/// achievement leaves every field as it was.
/// </summary>
public class AchievementDisplay : MonoBehaviour
{
	public TextProcessor nameText;
	public TextProcessor descriptionText;
	public TextProcessor progressText;
	public Renderer icon;
	public Renderer rewardIcon;

	public void DisplayAchievement(AchievementGroup group)
	{
		if (group == null)
		{
			return;
		}
		Achievement current = group.GetCurrentAchievement();
		if (current == null)
		{
			return;
		}
		if (nameText != null)
		{
			nameText.OnSetText(current.name);
		}
		if (descriptionText != null)
		{
			descriptionText.OnSetText(current.description);
		}
		if (progressText != null)
		{
			// A completed group shows COMPLETE. Otherwise the percentage is rounded down, so 66.7
			// shows as "66%".
			progressText.OnSetText(group.completed ? "COMPLETE" : Mathf.FloorToInt(current.progressPercent) + "%");
		}
		if (icon != null)
		{
			// Setting the texture through Renderer.material gives this renderer its own material
			// copy, so other objects that share the material keep their texture.
			icon.material.mainTexture = current.GetIcon();
		}
		if (rewardIcon != null && current.reward != null)
		{
			rewardIcon.material.mainTexture = current.reward.GetIcon();
		}
	}

	private void OnGUIButtonClicked(GUIButton b)
	{
		// Only btn_close is handled, and it destroys the whole display object.
		if (b.name == "btn_close")
		{
			MenuButtonClickSound.playButtonSound();
			Destroy(gameObject);
		}
	}
}
