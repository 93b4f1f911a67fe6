/*
 * Lock panel that shows the level a room needs to unlock; lockedText is left as it is.
 */
using UnityEngine;

public class LocationLockedLevel : LocationPrefabComponent
{

    public TextProcessor levelReqText;
    public TextProcessor lockedText;
    public override void SetupComponent(Room room)
    {
        levelReqText.OnSetText("" + room.unlockLevel);
    }
}
