/*
 * Runs one power icon on an upgrade screen. Awake finds the icon's child objects by tag and name
 * and hides them. Start reads the star count stored under the title text in PlayerStateManager, or
 * adds "1" if there is none, and lights that many stars. Clicks toggle selection through a static
 * field shared by every icon, and set the confirm button from the stored unused points. Start
 * reads descriptions and the title, so SetDescriptions and SetTitle must run before it.
 */
using UnityEngine;

public class FaePowerIcon : MonoBehaviour
{

	/// <summary>
	/// This script is to be attached to the GameObject with all the icons and description BG
	/// </summary>

	[HideInInspector]
	public bool showDescription = false;
	public int levelRequired;
	public int powerIndex;

	const int MAX_STARS = 3;

	private ConfirmButton confirmButton;
	private FaePowerIcon myScript;
	private GameObject descriptionBG;
	private TextProcessor descTextProc;
	private TextMesh titleTextMesh;
	private GameObject checkMark;
	private GameObject starsParent;
	private GameObject lens;
	private GameObject lensActive;
	private GameObject lensInactive;
	private GameObject lensText;
	private GameObject lensActiveIcon;
	private GameObject lensInactiveIcon;

	private string[] descriptions;
	private PlayerStateManager psm;

	private int numStars = 0;

	GameObject[]stars = new GameObject[MAX_STARS]; //hold all a power's stars
		
	/// <summary>
	/// Shared by all icons, so selecting one icon deselects the previously selected one.
	/// </summary>
	private static FaePowerIcon selected = null;
	public static FaePowerIcon Selected {
		get {
			return selected;
		}
	}
	
	/// <summary>
	/// The first star is lit here, so every configured power shows at least one star before Start
	/// adds stored upgrades.
	/// </summary>
	public void SetDescriptions (string dText, string dText2, string dText3)
	{
		descriptions = new string[ MAX_STARS ];
		
		descriptions[0] = dText;
		descriptions[1] = dText2;
		descriptions[2] = dText3;
		
		AddStar (false);
	}
	
	public void UpdateDescription(int level)
	{
		descTextProc.OnSetText(descriptions[level]);
	}
	public void SetTitle(string titleText)
	{
		titleTextMesh.text = titleText;
	}
	
	public void SetIcon(Texture newTexture)
	{ 
		lensActiveIcon.GetComponent<MeshRenderer>().material.mainTexture = newTexture;
		lensInactiveIcon.GetComponent<MeshRenderer>().material.mainTexture = newTexture;
	}
	
	//call this at each clicking
	public void AddStar( bool upgrade )
	{
		//increase number of stars visible, only to three
		if (numStars >= MAX_STARS)
			return;
		
		// Within the next unlit star, children tagged "Active" are shown and those tagged
		// "Inactive" are hidden. For example, with numStars 1 this lights stars[1], numStars
		// becomes 2 and descriptions[1] is shown.
		foreach (Transform child in stars[numStars].transform)
		{
			if(child.gameObject.CompareTag("Active"))
				child.gameObject.SetActive(true);
			if(child.gameObject.CompareTag("Inactive"))
				child.gameObject.SetActive(false);
		}
		++numStars;
		
		if (upgrade)
		{
			// The title text serves as the power's key for the upgrade.
			CharacterManager.Instance.UpgradeFaePower ( titleTextMesh.text );
		}
		
		UpdateDescription (numStars-1);
	}
	
	// Use this for initialization
	void Awake ()
	{
		confirmButton = GameObject.Find ("btn_confirm").GetComponent<ConfirmButton> ();
		
		foreach (Transform child in transform)
		{
			//assign required items
			if (child.CompareTag("DescriptionBG"))
			{
				descriptionBG = child.gameObject;
			}
			else if (child.CompareTag("Stars"))
			{
				starsParent = child.gameObject;
			}
			else if (child.CompareTag("CheckMark"))
			{
				checkMark = child.gameObject;
			}
			else if (child.CompareTag("Lens")) 
			{
				lens = child.gameObject;  
			}
		}
		
		//description and title
		Transform descriptionChild = descriptionBG.transform.Find("text_improveDescription");
		descTextProc = descriptionChild.GetComponent<TextProcessor>();
		titleTextMesh = descriptionBG.transform.Find("text_improveTitle").GetComponent<TextMesh>();
		
		//disable description
		descriptionBG.SetActiveRecursively (false);
		checkMark.SetActiveRecursively (false);
		
		//star stuff
		stars[0] = starsParent.transform.Find("star1").gameObject;
		// Each star's active child has a different name, so each star is hidden separately.
		stars [0].transform.Find ("active").gameObject.SetActive (false);
		stars[1] = starsParent.transform.Find("star2").gameObject;
		stars [1].transform.Find ("active 1").gameObject.SetActive (false);
		stars[2] = starsParent.transform.Find("star3").gameObject;
		stars [2].transform.Find ("active 2").gameObject.SetActive (false);
		
		//lens stuff
		Transform lensChildren = lens.transform;
		lensActive = lensChildren.FindChild("state_active").gameObject;
		lensInactive = lensChildren.FindChild("state_inactive").gameObject;
		lensText = lensChildren.FindChild("state_nextLevel").gameObject;
		lensActiveIcon = lensActive.transform.FindChild("faeIcon_active").gameObject;
		lensInactiveIcon = lensInactive.transform.FindChild("faeIcon_inactive").gameObject;
	}
		
	// Use this for initialization
	void Start ()
	{
		string fp = titleTextMesh.text;
		psm = PlayerStateManager.Instance;	
		
		if (!psm.ContainsEntry( fp ))
		{
			psm.AddEntry( fp, "1", true);
			Debug.Log( "PlayerStateManager didn't contain entry for: " + fp);
		}
		else
		{
			// If "3" is stored, the loop runs twice, because SetDescriptions already lit the first
			// star. int.Parse throws if the stored entry is not numeric.
			int numStars = int.Parse( psm.GetEntry( fp ) );
			for (int i = 0; i < numStars-1; ++i)
			{
				AddStar (false);
			}
		}
	}
	
	public void DisableIfBelowLevel(int level)
	{
		// Below the required level the whole icon is deactivated, so it stops receiving updates
		// and clicks.
		if (level < levelRequired)
		{
			gameObject.SetActive(false);
			lensActive.SetActiveRecursively(false);
			lensInactive.SetActiveRecursively(true);
			starsParent.SetActiveRecursively(false);
		} else {
			lensText.SetActiveRecursively(false);
		}
	}
	
	void Update()
	{
		// Update runs once after startup or a click, then turns itself off at the end.
		if(numStars == 1)
			UpdateDescription ( 0 );
		
		// At three stars no further upgrade is possible, so the confirm button is blocked for the
		// selected icon and the check mark is shown.
		if(numStars == MAX_STARS)
		{
			if (selected == this)
				confirmButton.AllowPress (false);
			
			checkMark.SetActiveRecursively (true);
		}
		
		//disable updates, prevent further update calls
		enabled = false;
	}
	
	void OnGUIButtonPressed(GUIButton button)
	{
		// Re-enabling lets Update run once more to refresh the description and the max-star state.
		enabled = true;

		showDescription = !showDescription;
		if (showDescription)
		{
			if (selected != null)
			{
				selected.SelectPower(false);
				selected.showDescription = false;
			}

			SelectPower(true);
			selected = this;
			
			// A missing entry counts as "0", which keeps the confirm button disabled.
			int unusedPoints = int.Parse(psm.GetEntry("unusedUpgradePoints", "0"));
			if (unusedPoints == 0)
				confirmButton.AllowPress(false);
			else
				confirmButton.AllowPress(true);

		} else {
            SelectPower(false);
			if (selected.Equals(this))
			{
                selected = null;
				confirmButton.AllowPress(false);
			}
		}
    }


		
	void SelectPower(bool sel)
	{
		if (sel)
		{
			selected = this;
		}

		descriptionBG.SetActive(sel);
		showDescription = sel;

		Vector3 change;
		if (sel)
		{
			// Selecting moves the icon 100 units along z and deselecting moves it back, so calls
			// must alternate or the icon drifts.
			change = new Vector3(0, 0, 100);
		
		}
		else
		{
			change = new Vector3(0, 0, -100);
		}
		
		transform.position += change;
		
		descriptionBG.SetActiveRecursively (sel);
	}
}
