using UnityEngine;

/// This script should be attached to any game object so long that is uniquely used for the ImproveFaePowerMenu.

/// You need to create buttons and assign them IDs that are sequentially numbered starting from 0.

public class ImproveFaePowerMenu : MonoBehaviour
{
    public Renderer playerFaeTypeIndicator;

	public ImproveFaePowerEntry[] powerEntries;
	
	public GUIButton confirmButton;
	private int currentSelectedIndex = -1;

	public bool isUpgradeMenu = true;
	
	/// <summary>
	/// powerEntries must have a slot for every power, filled in order of levels 1, 2, 5, 10, 15.
	/// Extra powers throw.
	/// </summary>
	void Start()
	{
		CharacterManager.Instance.PrintCurrentFaePowers();
		
		FaeType faeType = CharacterManager.Instance.PlayerConfiguration.faeType;
        playerFaeTypeIndicator.material.mainTexture = Resources.Load("FaeType/" + DefinitionLoader.IdentifierStringToDisplayName(faeType.ToString())) as Texture2D;
				
		FaePowerAvailability faePowerAvailability = DefinitionLoader.Instance.GetFaePowerAvailability(faeType);
				
		// Give all our entries the data they need to show
		// whether and what values to display
		
		int index = 0;
		foreach(string p in faePowerAvailability.level01Powers)
			powerEntries[index++].OnDisplayPower(p, 1, isUpgradeMenu);
		
		foreach(string p in faePowerAvailability.level02Powers)
			powerEntries[index++].OnDisplayPower(p, 2, isUpgradeMenu);
		
		foreach(string p in faePowerAvailability.level05Powers)
			powerEntries[index++].OnDisplayPower(p, 5, isUpgradeMenu);
		
		foreach(string p in faePowerAvailability.level10Powers)
			powerEntries[index++].OnDisplayPower(p, 10, isUpgradeMenu);
		
		foreach(string p in faePowerAvailability.level15Powers)
			powerEntries[index++].OnDisplayPower(p, 15, isUpgradeMenu);
		
		
		// Confirm is disabled here whenever some enabled entry is below level 3.
		if(confirmButton != null && isUpgradePossible())
			confirmButton.disable();

		deselectEntries();
	}
	
	private bool isUpgradePossible()
	{
		foreach(ImproveFaePowerEntry entry in powerEntries)
		{
			if(entry.PowerLevel < 3 && entry.IsDisabled == false)
				return true;	
		}
			
		return false;
	}
	
	void OnGUIButtonClicked(GUIButton b)
	{
		if (b.name == "btn_X")
		{
			MenuButtonClickSound.playButtonSound();
			Destroy(gameObject);
			return;
		}
		
		if (b.name == "btn_confirm")
		{
			// if we haven't selected an entry, do nothing
			if(currentSelectedIndex != -1) {
				MenuButtonClickSound.playButtonSound();

				// else, confirm the entry selected
				CharacterManager.Instance.UpgradeFaePower(powerEntries[currentSelectedIndex].PowerName);
				Destroy(gameObject);
			}
		}
		else 
		{
			// Clear every entry first so only the clicked one shows as selected.
			deselectEntries();
			// Any other button's name must be an integer entry index. A non-numeric name throws
			// FormatException.
			int buttonID = int.Parse(b.name);
			for (int i = 0; i < powerEntries.Length; i++)
			{
				if (i == buttonID)
				{
					powerEntries[i].OnSelected();
					currentSelectedIndex = i;
					// Enable this only if he can show it
					if(confirmButton != null)
					{
						// Maxed powers can still be selected, but confirm stays off.
						if(powerEntries[i].PowerLevel < 3)
							confirmButton.enable();
						else
							confirmButton.disable();
					}
				}
			}
		}
	}
	
	private void deselectEntries()
	{
		for(int i = 0; i < powerEntries.Length; i++) 
		{
			powerEntries[i].OnDeselected();
		}
	}
}
