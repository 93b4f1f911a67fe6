/*
 * Sets up the fae power screen. It shows the player's fae type and collects the FaePowerIcon
 * children in their powerIndex order. It hides icons above the character's level, then fills each
 * icon with the matching available power's name, three level descriptions and icon texture.
 * Clicking btn_X closes the screen.
 */
using UnityEngine;
using System.Collections.Generic;

public class FaePowerMaster : MonoBehaviour {

	public Renderer playerFaeTypeIndicator;

	FaePowerAvailability availablePowers;
	FaeType playerFaeType;

	Dictionary<FaePowerIcon, int> powerPower;
	FaePowerIcon[] powerIcons;
		
	DefinitionLoader defLoader;
	
	Dictionary<string,Texture> iconTextures;

	void Start() {
		// The point count is only logged here; the icons read it again when pressed.
		int availablePoints = int.Parse( PlayerStateManager.Instance.GetEntry( "unusedUpgradePoints" , "0" ) );
		Debug.Log("Available points to spend: " + availablePoints );
		
		playerFaeType = CharacterManager.Instance.PlayerConfiguration.faeType;
		playerFaeTypeIndicator.material.mainTexture = Resources.Load("FaeType/" + DefinitionLoader.IdentifierStringToDisplayName(playerFaeType.ToString())) as Texture2D;
		
		defLoader = DefinitionLoader.Instance;
		
		// Passing true includes inactive children, so icons already hidden are still found and
		// ordered.
		powerIcons = gameObject.GetComponentsInChildren<FaePowerIcon>(true);
		SortIcons();
		
		foreach(FaePowerIcon icon in powerIcons)
		{
			icon.DisableIfBelowLevel(CharacterManager.Instance.CurrentLevel);
		}

		// get available faepowers from the definition loader
		availablePowers = defLoader.GetFaePowerAvailability(playerFaeType);
		
		// organise into List for iteration convenience
		string[] powers = new string[powerIcons.Length];
		// GetPowers fills exactly eight slots. So there must be at least eight icons, and each
		// availability list must have the entries it reads.
		GetPowers(powers);

		// load all the textures
		LoadIconTextures(powers);
		
		
		for(int i = 0; i < powers.Length; i++)
		{
			FaePowerSpec spec1 = defLoader.GetFaePowerSpec(powers[i], 1);
			FaePowerSpec spec2 = defLoader.GetFaePowerSpec(powers[i], 2);
			FaePowerSpec spec3 = defLoader.GetFaePowerSpec(powers[i], 3);
			
			powerIcons[i].SetDescriptions(spec1.description, spec2.description, spec3.description);
			powerIcons[i].SetTitle(powers[i]);
			
			if (iconTextures.ContainsKey(powers[i]))
				powerIcons[i].SetIcon(iconTextures[powers[i]]);
		}
	}

	void OnGUIButtonClicked(GUIButton b)
	{
		if (b.name.Equals ("btn_X"))
		{
			MenuButtonClickSound.playButtonSound();
			Destroy(gameObject);
			return;
		}
	}
	
	void LoadIconTextures(string[] powers)
	{
		iconTextures = new Dictionary<string, Texture>();
		
		// load our texture files
		foreach(string powername in powers)
		{
			string path = "Items/Power/" + powername;
			iconTextures[powername] = Resources.Load(path) as Texture;
		}
	}
	
	void SortIcons()
	{
		FaePowerIcon[] tmp = new FaePowerIcon[ powerIcons.Length ];
		for (int i = 0; i < powerIcons.Length; i++)
		{
			int thisIndex = powerIcons[i].powerIndex;
			// Each icon lands at its powerIndex, so indices must be distinct and lie in 0 to
			// count-1; a duplicate leaves a null slot.
			tmp[ thisIndex ] = powerIcons[i];
		}
		
		powerIcons = tmp;
	}
	
	void GetPowers(string[] powers)
	{
		// Slots 0 to 7 follow the level order 1, 2, 2, 5, 5, 10, 10, 15, matching the icons'
		// powerIndex order.
		powers[0] = availablePowers.level01Powers[0];
		powers[1] = availablePowers.level02Powers[0];
		powers[2] = availablePowers.level02Powers[1];
		powers[3] = availablePowers.level05Powers[0];
		powers[4] = availablePowers.level05Powers[1];
		powers[5] = availablePowers.level10Powers[0];
		powers[6] = availablePowers.level10Powers[1];
		powers[7] = availablePowers.level15Powers[0];
	}
}
