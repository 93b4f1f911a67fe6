using UnityEngine;
using System.Collections.Generic;

public class ItemMountPoints : MonoBehaviour {
    public Transform[] iconMountsOdd;
    public Transform[] iconMountsEven;

    public GameObject itemPrefab;

    /// <summary> Gets the appropriate icon for the item/location </summary>
    public Texture GetTextureForMounting(object obj) {
        if(obj is Item) {
            return (obj as Item).GetIcon();
        }

        if(obj is Location) {
            return (obj as Location).GetIcon();
        }

        // Any other type gets a null texture.
        return null;
    }

    /// <summary> Generate prefabs of itemPrefab to mount underneath icon inventory point while centering them </summary>
    public void MountItems<T>(List<T> items) {
        // Calculate starting index in mounting array
        bool serveEven = items.Count % 2 == 0;

        int startingIndex = items.Count;
        if(serveEven) {
            // Centers the items in the mount array, e.g. 6 even mounts and 4 items start at
            // (6-4)/2 = 1 and fill mounts 1 to 4. Item count must not exceed the array length.
            startingIndex = (iconMountsEven.Length - startingIndex) / 2;
        } else {
            startingIndex = (iconMountsOdd.Length - startingIndex) / 2;
        }

        foreach(T item in items) {
            GameObject itemInstance = Instantiate(itemPrefab) as GameObject;
            itemInstance.transform.FindChild("icon").renderer.material.mainTexture = GetTextureForMounting(item);

            // Choose Even/Odd arrays to mount to 
            if(serveEven) {
                itemInstance.transform.parent = iconMountsEven[startingIndex];
            } else {
                itemInstance.transform.parent = iconMountsOdd[startingIndex];
            }

            // Zero-out position/scale after mounting
            itemInstance.transform.localPosition = Vector3.zero;
            // Assigning parent keeps the world pose, so this reset must come after it to snap the
            // item onto its mount.
            itemInstance.transform.localScale = Vector3.one;

            startingIndex++;
        }
    }
}
