/*
 * Lock panel that shows the room's unlock description text.
 */
using UnityEngine;

public class LocationLockedInternal : LocationPrefabComponent
{

    public TextProcessor lockedText;
    public override void SetupComponent(Room room)
    {
        lockedText.OnSetText(room.unlockDescription);
    }
}
