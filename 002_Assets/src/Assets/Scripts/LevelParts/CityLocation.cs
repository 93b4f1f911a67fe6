// Written for the missing CityLocation class from its callers: a district on the city map that takes the player to its area.
using UnityEngine;

public class CityLocation : MonoBehaviour
{
	public static bool disableCityButtons = false;

	public void OnDragOver()
	{
		MapHUD hud = MapHUD.Instance as MapHUD;
		if (hud != null && hud.titleBar != null)
		{
			hud.titleBar.material.mainTexture = Resources.Load("HUD/AreaTitles/" + name) as Texture2D;
		}
	}

	void OnGUIButtonClicked(GUIButton b)
	{
		if (disableCityButtons)
		{
			return;
		}
		disableCityButtons = true;
		MenuButtonClickSound.playButtonSound();
		SceneManager.Instance.OnLoadScene(name);
	}
}
