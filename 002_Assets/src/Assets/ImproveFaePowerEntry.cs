/*
 * Shows one power entry in the improve-powers menu. Awake caches its button, stars, check mark,
 * text fields and icon renderers, with the icons hidden. OnDisplayPower then fills the entry for a
 * named power and its required level. OnSelected and OnDeselected switch its highlight, depth and
 * stars as the menu's selection changes. In upgrade mode the selected entry previews the next
 * level's stars and short description.
 */
using UnityEngine;
using System.Collections.Generic;

public class ImproveFaePowerEntry : MonoBehaviour {
	
	private Transform myTransform;
	private GameObject checkMark;
	
	private TextProcessor descriptionTitle;
	private TextProcessor descriptionText;
	
	private GUIButton myButton;
	
	private string powerName;
	private int powerLevel;
	private GameObject activeObject;
	private GameObject unactiveObject;
	private bool isDisabled;
	
	private GameObject[] stars = new GameObject[3];
	
	private List<Renderer> iconRenderers = new List<Renderer>();

	private bool isUpgradeMenu = true;
	
	public string PowerName { get{ return powerName; } }
	public int PowerLevel { get{ return powerLevel; } }
	public bool IsDisabled { get{ return isDisabled; } }
	
	
	void Awake()
	{
		myTransform = transform;
		myButton = GetComponentInChildren<GUIButton>();
		checkMark = myTransform.Find("checkMark").gameObject;
		
		stars[0] = myTransform.Find("stars/star1").gameObject;
		stars[1] = myTransform.Find("stars/star2").gameObject;
		stars[2] = myTransform.Find("stars/star3").gameObject;
		
		// Right now, this transform has the GUIButton.
		activeObject = myButton.transform.Find("active").gameObject;
		unactiveObject = myButton.transform.Find("inactive").gameObject;
		
		TextProcessor[] tps = GetComponentsInChildren<TextProcessor>();
		foreach(TextProcessor tp in tps)
		{
			// Text fields are told apart by name suffix; if several share a suffix, the last one
			// found wins.
			if(tp.name.EndsWith("Title"))
			{
				descriptionTitle = tp;
			}
			else if(tp.name.EndsWith("Description"))
			{
				descriptionText = tp;
			}
		}
		
		Renderer[] renderers = GetComponentsInChildren<Renderer>();
		foreach(Renderer r in renderers)
		{
			// Icon renderers start hidden; OnDisplayPower shows at most the ones matching the
			// power's state.
			if(r.name.StartsWith("faeIcon"))
			{
				// Hide initially.
				r.gameObject.SetActive(false); 
				iconRenderers.Add(r);
			}
		}
	}

	public void OnSelected()
	{
		MenuButtonClickSound.playButtonSound();
		
		activeObject.SetActiveRecursively(true);
		unactiveObject.SetActiveRecursively(false);
		
		Vector3 localPos = myTransform.localPosition;
		localPos.z = 500;
		myTransform.localPosition = localPos;
		
		int currentDisplayed = powerLevel;
		// The upgrade preview is one level up, capped at 3: level 0 shows 1, level 2 shows 3, and
		// level 3 stays 3.
		if(isUpgradeMenu)
			currentDisplayed = Mathf.Min(3, powerLevel + 1);
		
		descriptionText.OnSetText(DefinitionLoader.Instance.GetFaePowerSpec(powerName, currentDisplayed).shortDescription);
		showStars(currentDisplayed);
	}
	
	public void OnDeselected()
	{
		// A disabled entry keeps its look and depth; only its stars are reset to the owned level.
		if(!myButton.disabled) {
			activeObject.SetActiveRecursively(false);
			unactiveObject.SetActiveRecursively(true);
			
			Vector3 localPos = myTransform.localPosition;
			localPos.z = 100;
			myTransform.localPosition = localPos;
		}
		
		showStars(powerLevel);
	}
	
	public void OnDisplayPower(string powerName, int requiredLevel, bool upgradeMenu)
	{
		isUpgradeMenu = upgradeMenu;
		this.powerName = powerName;
		powerLevel = CharacterManager.Instance.GetFaePowerLevel(powerName);
		Texture icon = Resources.Load("Items/Power/" + powerName) as Texture;


		// Below the required level, the button is disabled and both state objects are hidden.
		// isDisabled lets the menu skip this entry when checking for possible upgrades.
		if(CharacterManager.Instance.CurrentLevel < requiredLevel)
		{
			myButton.disable();
			activeObject.SetActiveRecursively(false);
			unactiveObject.SetActiveRecursively(false);
			isDisabled = true;
		}
		
		foreach(Renderer r in iconRenderers)
		{
			r.material.mainTexture = icon;
			// Owned powers (level above 0) show the _active icon and unowned ones the _inactive
			// icon. Disabled entries show neither.
			if(powerLevel > 0 && r.name.EndsWith("_active") && !myButton.isDisabled()) 
				r.gameObject.SetActive(true);
			if(powerLevel == 0 && r.name.EndsWith("_inactive") && !myButton.isDisabled())
				r.gameObject.SetActive(true);
		}
		
		showStars(powerLevel);
		descriptionTitle.OnSetText(powerName);
	}



	private void showStars(int numStars) 
	{
		// numStars is expected in 0 to 3: the first numStars stars are lit, the rest are dimmed,
		// and 3 also shows the check mark.
		checkMark.SetActive(numStars == 3);
		
		for(int i = 0; i < numStars; i++) 
		{

			stars[i].transform.Find("active").gameObject.SetActive(true);
			stars[i].transform.Find("inactive").gameObject.SetActive(false);
		}

		for(int i = numStars; i < 3; i++) 
		{
			stars[i].transform.Find("active").gameObject.SetActive(false);
			stars[i].transform.Find("inactive").gameObject.SetActive(true);
		}
	}
}
