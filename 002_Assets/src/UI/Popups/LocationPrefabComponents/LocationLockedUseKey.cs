/*
 * Shows the key item that unlocks a room, and during the unlock-arrow tutorial step it points an
 * arrow at the use button.
 */
using UnityEngine;

public class LocationLockedUseKey : LocationPrefabComponent 
{
    public TextProcessor useButtonText;
    public TextProcessor itemName;
    public TextProcessor lockedText;
    public Renderer itemIcon;

    public AudioClip useKeySoundEffect;

    public override void SetupComponent(Room room)
    {
        Item key = room.key;
        itemName.OnSetText(key.name);
        itemIcon.material.mainTexture = key.GetIcon();

        // The step advances right after the arrow is placed, so the arrow is spawned only once and
        // not on later setups.
        if(TutorialManager.Instance.CurrentTutorialStep == TutorialStep.SeventhUnlockArrow)
        {
            GameObject gob1 = Instantiate(Resources.Load("Prefabs/Tutorial/tutorialArrow") as GameObject) as GameObject;
            gob1.transform.parent = this.transform;
            gob1.transform.eulerAngles = new Vector3(0f, 0f, 180f);
            // The arrow is placed at the world-space centre of the use button's collider and
            // turned 180 degrees.
            Vector3 targetPos1 = useButtonText.collider.bounds.center;
            gob1.transform.position = targetPos1;

            TutorialManager.Instance.IncrementTutorialStep();
        }
    }
}
