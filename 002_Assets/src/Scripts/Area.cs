/*
 * Describes a location by its area and name. It saves whether its unlock animation has played as a
 * player-state flag, and it loads its small icon and large image from Resources by full name.
 */
using UnityEngine;
using VELTAVIK;

public class Area
{
    public string area;
    public string name;
    public string title;
    public string description;
	
	/// <summary>
	/// The flag is stored as the presence of the key title + "_PLAYED_UNLOCK_ANIM". The getter
	/// returns false when no PlayerStateManager exists, but the setter needs one.
	/// </summary>
	public bool hasPlayedUnlockAnim
	{
		get
		{
			if(PlayerStateManager.Instance != null)
			{
				return PlayerStateManager.Instance.ContainsEntry(title + "_PLAYED_UNLOCK_ANIM");
			}
			return false;
		}
		set
		{
			if(value)
			{
				PlayerStateManager.Instance.AddEntry(title + "_PLAYED_UNLOCK_ANIM", "true");
			}
			else
			{
				PlayerStateManager.Instance.RemoveEntry(title + "_PLAYED_UNLOCK_ANIM");
			}
		}
	}
	[VELTAVIKData("fullName", false, "*")]
    public string GetFullName()
    {
        // For area "X" and name "Y" this gives "X-Y", which is the file name looked up under
        // Locations/Small and Locations/Large.
        return area + "-" + name;
    }

    public override string ToString()
    {
        string toReturn = string.Empty;
        
        toReturn += "Area: " + area;
        toReturn += "\nName: " + name;
        toReturn += "\nTitle: " + title;
        toReturn += "\nDescription: " + description;

        return toReturn;
    }
	
	public Texture2D GetIcon()
	{
		Texture2D icon = Resources.Load("Locations/Small/" + GetFullName()) as Texture2D;
		if(icon == null)
		{
			// The match ignores case, so any full name containing "Private" falls back to the chat
			// icon. If the icon is still missing, an error is logged and null is returned.
			if(GetFullName().ToLower().Contains("private"))
			{
				icon = Resources.Load("Items/Chat/Chat Private Messages") as Texture2D;
			}
		}
		
        if (icon == null)
        {
            Debug.LogError("No icon found for " + GetFullName());
        }
        return icon;
	}
	
	public Texture2D GetImage()
	{
		Texture2D image = Resources.Load("Locations/Large/" + GetFullName()) as Texture2D;
        if (image == null)
        {
            Debug.LogError("No image found for " + GetFullName());
        }
        return image;
	}
}
