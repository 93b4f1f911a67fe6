/*
 * Shows a clickable character on the map until the Callahan bonus is claimed, and hides it after
 * that. Clicking it opens the talk menu with a courtyard background behind it.
 */
using UnityEngine;

// Script to control the behavior of an NPC running along the ground in a Map

public class Callahan_NPCController : MonoBehaviour {
    public GameObject effect;
    public GUIButton myButton;
    public string myCharacterName;
    public GameObject goRoot;

    public Character myCharacter;
	// Use this for initialization

    GameObject myRoot { get { if (goRoot == null) { goRoot = this.gameObject; } return goRoot; } }

    /// <summary>
    /// The saved CallahanBonusClaimed entry decides visibility once, at start. Deactivating hides
    /// the whole root, which is goRoot or, if goRoot is unset, this object.
    /// </summary>
    void Start () {
        Debug.Log("PlayerStateManager.Instance.ContainsEntry(\"CallahanBonusClaimed\") = " + PlayerStateManager.Instance.ContainsEntry("CallahanBonusClaimed"));
        if (PlayerStateManager.Instance.ContainsEntry("CallahanBonusClaimed"))
        {
            Deactivate();
        }
        else
        {
            Activate();
        }
	}

    public void Deactivate()
    {
        myButton.disable();
        myRoot.SetActiveRecursively(false);
    }

    public void Activate()
    {
        myRoot.SetActiveRecursively(true);
        myButton.enable();
        effect.animation.Play();
    }

    /// <summary>
    /// Disable and Enable only toggle the button; the root and effect stay as they are.
    /// </summary>
    public void Disable()
    {
        myButton.disable();
        
    }
    public void Enable()
    {
        myButton.enable();

    }

    protected virtual void OnGUIButtonClicked(GUIButton b)
    {

        GameObject menu = Instantiate(Resources.Load("Menus/TalkToCallahanMenu")) as GameObject;

        TalkToCallahanMenu info = menu.GetComponent<TalkToCallahanMenu>();
        // The menu's setup coroutine runs on this component, so it stops if this object is
        // deactivated or destroyed.
        StartCoroutine( info.SetUpScreen());
        GameObject courtyard = Instantiate(Resources.Load(
            "Backgrounds/Prefabs/Morrigan's Highrise-Courtyard")) as GameObject;
        courtyard.transform.parent = menu.transform;
        // After the background is parented to the menu, it is moved 500 units toward negative z
        // from where it spawned.
        courtyard.transform.position += new Vector3(0, 0, -500);


    }
}
