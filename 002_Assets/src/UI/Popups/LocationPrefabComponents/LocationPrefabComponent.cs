/*
 * Base for lock panels that fill themselves from a Room.
 */
using UnityEngine;

public abstract class LocationPrefabComponent : MonoBehaviour 
{
    public abstract void SetupComponent(Room room);
}
