/*
 * Runs the main menu and a tutorial slideshow of concept-art textures loaded from Resources.
 * Button clicks arrive through OnGUIButtonClicked, which ignores them while a slide animation is
 * running. The slideshow keeps three textures loaded: prev, curr and next. Each slide rotates
 * them, loads one new neighbour and unloads the texture that falls off, and GoBackToMainMenu
 * unloads all three. A HUD bar slides up when the slideshow opens or the screen is tapped, then
 * slides down after hudBarWaitTime. OnSceneLoaded must run before the first Slideshow call,
 * because it preloads the first tutorial page.
 */
using UnityEngine;
using System.Collections;

public class MainMenu : MonoBehaviour
{
	private const string TUTORIAL = "Tutorial/";

	private const string BAR_SLIDE_IN = "barUp";

	private const string BAR_SLIDE_OUT = "barDown";

	public GameObject slideShowRoot;

	public GameObject conceptsRoot;

	public GameObject mainMenuRoot;

	/// <summary>
	/// Number of tutorial pages; pages are numbered 1 to tutorialNum and wrap around at both ends.
	/// </summary>
	public int tutorialNum;

	public GameObject mainPlane;

	public GameObject backPlane;

	public GameObject slider;

	public GameObject hudBar;

	public GameObject menuBG;

	public ScreenPinner pinner;

	public TextMesh pageNum;

	/// <summary>
	/// 1-based number of the page currently held in curr.
	/// </summary>
	private int index = 1;

	/// <summary>
	/// Set when a slide starts and cleared by SliderAnim when the animation ends, so clicks during
	/// a slide are dropped.
	/// </summary>
	private bool busy;

	private string folderName = string.Empty;

	/// <summary>
	/// True from the start of barUp until barDown has finished playing.
	/// </summary>
	private bool hudBarIsIn;

	/// <summary>
	/// True from barUp until barDown starts; while the bar is sliding down, hudBarIsIn is true but
	/// this is false.
	/// </summary>
	private bool hudBarIsVisible;

	public float hudBarWaitTime = 3f;

	private bool inTutorial;

	public bool isFirstTime = true;

	/// <summary>
	/// Page 01 preloaded so Slideshow can show it at once; Slideshow hands it to curr and clears
	/// this field.
	/// </summary>
	private Texture initTutorial;

	private Texture prev;

	private Texture curr;

	private Texture next;

	public TextMesh cheatInputField;

	public void OnSceneLoaded()
	{
		slideShowRoot.SetActiveRecursively(false);
		conceptsRoot.SetActiveRecursively(false);
		initTutorial = LoadTexture("Tutorial/01");
	}

	private void OnGUIButtonClicked(GUIButton b)
	{
		if (busy)
		{
			return;
		}
		if (b.name.StartsWith("btn_tutorial"))
		{
			Tutorial();
		}
		if (b.name.StartsWith("btn_playMission"))
		{
			PlayMission();
		}
		if (b.name.StartsWith("btn_toMenu"))
		{
			GoBackToMainMenu();
		}
		if (b.name.StartsWith("btn_left"))
		{
			SlideLeft();
		}
		if (b.name.StartsWith("btn_right"))
		{
			SlideRight();
		}
		if (b.name.StartsWith("btn_toConceptsMenu") && inTutorial)
		{
			GoBackToMainMenu();
		}
		if (b.name == "CheatButton")
		{
			// int.Parse throws if the field text is not a whole number, and then PlayMission is
			// not reached.
			CheatManager.Instance.CheatStartAtMission(int.Parse(cheatInputField.text));
			PlayMission();
		}
		if (b.name.StartsWith("SecretButton"))
		{
			SceneManager.Instance.OnLoadScene("CombatTestScene", true, false, false);
		}
		if (b.name.StartsWith("KillButton"))
		{
			PlayerPrefs.DeleteAll();
		}
		if (b.name.StartsWith("SuperSecretButton"))
		{
			PlayerManager.Instance.Gems += 5000;
			PlayerManager.Instance.Coins += 10000;
		}
	}

	private void GoBackToMainMenu()
	{
		inTutorial = false;
		mainMenuRoot.SetActiveRecursively(true);
		conceptsRoot.SetActiveRecursively(false);
		slideShowRoot.SetActiveRecursively(false);
		menuBG.SetActive(true);
		// Reloads page 01, because the previous preload was handed to curr and CleanUpTextures
		// below unloads it.
		initTutorial = LoadTexture("Tutorial/01");
		if (Bootloader.Instance.IsPhone())
		{
			CameraZoomer.Instance.SetMaxOrthoSize(Bootloader.Instance.ORTHO_SIZE_PHONE_MENU);
		}
		mainMenuRoot.animation.Play();
		CleanUpTextures();
	}

	private void Tutorial()
	{
		inTutorial = true;
		Slideshow("Tutorial/");
	}

	private void PlayMission()
	{
		Bootloader.Instance.DoTutorialDrivenLoading();
	}

	private void Slideshow(string mode)
	{
		slideShowRoot.SetActiveRecursively(true);
		menuBG.SetActive(false);
		if (inTutorial)
		{
			mainMenuRoot.SetActiveRecursively(false);
		}
		else
		{
			conceptsRoot.SetActiveRecursively(false);
			if (Bootloader.Instance.IsPhone())
			{
				CameraZoomer.Instance.SetMaxOrthoSize(Bootloader.Instance.ORTHO_SIZE_PHONE_GAME);
			}
		}
		CameraZoomer.Instance.InstantReset();
		// Clearing both flags makes SlideBarIn take its slide-in branch and play barUp.
		hudBarIsIn = false;
		hudBarIsVisible = false;
		SlideBarIn();
		mainPlane.renderer.material.mainTexture = null;
		switch (mode)
		{
		case "Tutorial/":
			curr = initTutorial;
			initTutorial = null;
			break;
		}
		folderName = mode;
		// On page 1, prev wraps to the last page; with tutorialNum 5, prev is Tutorial/05 and next
		// is Tutorial/02.
		index = 1;
		prev = GetPrevTexture();
		next = GetNextTexture();
		mainPlane.renderer.material.mainTexture = curr;
		backPlane.renderer.material.mainTexture = curr;
		UpdatePageNum();
	}

	private void UpdatePageNum()
	{
		int num = 1;
		switch (folderName)
		{
		case "Tutorial/":
			num = tutorialNum;
			break;
		}
		// Shows, for example, "3 / 5".
		pageNum.text = index + " / " + num;
	}

	private Texture LoadTexture(string path)
	{
		// Resources.Load returns null when no texture exists at ConceptArt/ plus the path.
		Object obj = Resources.Load("ConceptArt/" + path, typeof(Texture));
		return (Texture)obj;
	}

	/// <summary>
	/// Nulls the caller's field before unloading, so that field no longer points at the unloaded
	/// asset.
	/// </summary>
	private void UnloadTexture(ref Texture tex)
	{
		Texture texture = tex;
		tex = null;
		Resources.UnloadAsset(texture);
	}

	private Texture GetPrevTexture()
	{
		if (index == 1)
		{
			switch (folderName)
			{
			case "Tutorial/":
				return LoadTexture(folderName + FormatIndex(tutorialNum));
			}
		}
		// Below page 1 this gives index - 1; the Max only guards the non-tutorial case.
		return LoadTexture(folderName + FormatIndex(Mathf.Max(index - 1, 1)));
	}

	private Texture GetNextTexture()
	{
		switch (folderName)
		{
		case "Tutorial/":
			// On or past the last page, next wraps to page 1.
			if (index >= tutorialNum)
			{
				return LoadTexture(folderName + FormatIndex(1));
			}
			break;
		}
		return LoadTexture(folderName + FormatIndex(index + 1));
	}

	/// <summary>
	/// Pads to two digits to match the asset names: 7 gives "07", 12 stays "12".
	/// </summary>
	private string FormatIndex(int num)
	{
		if (num < 10)
		{
			return "0" + num;
		}
		return num.ToString();
	}

	private void CleanUpTextures()
	{
		UnloadTexture(ref curr);
		UnloadTexture(ref next);
		UnloadTexture(ref prev);
	}

	/// <summary>
	/// mainPlane keeps the old page and backPlane gets the incoming one while the slider animates.
	/// The old next is dropped, curr becomes next and prev becomes curr. With fewer than 4 pages
	/// the dropped texture is already the correct new prev. For example, with 3 pages, sliding from
	/// page 2 to page 1 needs page 3 as prev, which is the old next. So that texture is reused
	/// instead of being loaded and unloaded.
	/// </summary>
	private void SlideLeft()
	{
		busy = true;
		bool flag = true;
		index--;
		if (index == 0)
		{
			switch (folderName)
			{
			case "Tutorial/":
				index = tutorialNum;
				if (tutorialNum < 4)
				{
					flag = false;
				}
				break;
			}
		}
		mainPlane.renderer.material.mainTexture = curr;
		backPlane.renderer.material.mainTexture = prev;
		Texture tex = next;
		next = curr;
		curr = prev;
		if (flag)
		{
			prev = GetPrevTexture();
			UnloadTexture(ref tex);
		}
		else
		{
			prev = tex;
		}
		StartCoroutine(SliderAnim("slideLeft"));
	}

	private void SlideRight()
	{
		busy = true;
		bool flag = true;
		switch (folderName)
		{
		case "Tutorial/":
			// Wraps forward: with tutorialNum 5, index 5 becomes 5 % 5 + 1 = 1 and index 2 becomes
			// 3.
			index = index % tutorialNum + 1;
			if (tutorialNum < 4)
			{
				flag = false;
			}
			break;
		}
		mainPlane.renderer.material.mainTexture = curr;
		backPlane.renderer.material.mainTexture = next;
		Texture tex = prev;
		prev = curr;
		curr = next;
		if (flag)
		{
			next = GetNextTexture();
			UnloadTexture(ref tex);
		}
		else
		{
			next = tex;
		}
		StartCoroutine(SliderAnim("slideRight"));
	}

	/// <summary>
	/// Waits the full clip length before updating the page label and clearing busy, so no second
	/// slide can start mid-animation.
	/// </summary>
	private IEnumerator SliderAnim(string animName)
	{
		CameraZoomer.Instance.InstantReset();
		slider.animation.Play(animName);
		yield return new WaitForSeconds(slider.animation[animName].length);
		UpdatePageNum();
		busy = false;
	}

	private void SlideBarIn()
	{
		// While the bar is up, restarting the named coroutine restarts the hide timer. If the bar
		// is already sliding down, neither branch runs.
		if (hudBarIsVisible)
		{
			StopCoroutine("SlideBarOut");
			StartCoroutine("SlideBarOut");
		}
		else if (!hudBarIsIn)
		{
			hudBar.animation.Play("barUp");
			hudBarIsIn = true;
			hudBarIsVisible = true;
			StartCoroutine("SlideBarOut");
		}
	}

	/// <summary>
	/// Started by name so SlideBarIn can stop and restart it.
	/// </summary>
	private IEnumerator SlideBarOut()
	{
		yield return new WaitForSeconds(hudBarWaitTime);
		hudBarIsVisible = false;
		hudBar.animation.Play("barDown");
		yield return new WaitForSeconds(hudBar.animation["barDown"].length);
		hudBarIsIn = false;
	}

	private void Update()
	{
		if (!slideShowRoot.activeInHierarchy)
		{
			return;
		}
		// A single-finger tap ending anywhere while the slideshow is active brings the bar back.
		if (Input.touchCount == 1 && Input.GetTouch(0).phase == TouchPhase.Ended)
		{
			SlideBarIn();
		}
	}
}
