using UnityEngine;

/// <summary>
/// File that holds information about the location to be shown.
/// </summary>
public class LockedLocationInfoFiller : MonoBehaviour {
	// What will be displayed on the menu screen
	// First added so we can hide the title
	public TextProcessor title;
	public TextProcessor description;
	public Renderer locationImage;
		
	public GameObject myAddedPrefab;
	public Transform addedPrefabMountPoint; // this is the point where the previous object will be mounted
	public GameObject lockedLevelPrefab;
	public GameObject lockedUseItemPrefab;
	public GameObject lockedBuyItemPrefab;
	public GameObject lockedInternalPrefab;
	Room currRoom;
	
	GameObject roomLocker;
	Texture2D locImage;

	/// <summary>
	/// Sets the current room and loads all relevant information.  Also calls AddRoomPrefab.
	/// </summary>
	/// <param name='room'>
	/// Location object to show up as information.
	/// </param>
	/// <param name='roomLock'>
	/// Object that locks the room.
	/// </param>
	/// <param name='image'>
	/// Image to display.
	/// </param>
	public void SetCurrentRoom(Room room, GameObject roomLock, Texture2D image = null) {
		currRoom = room;
		roomLocker = roomLock;
		
		locImage = image;
		
		AddRoomPrefab();
	}
	
	/// <summary>
	/// Picks a prefab that matches why the room is locked. If the room is unlocked, it grants the
	/// room's item and destroys both the locker and this panel.
	/// </summary>
	private void AddRoomPrefab() {
		if (currRoom.IsLocked) {
			// set which prefab is used based on the reason it is locked.
			if (currRoom.unlockLevel > PlayerManager.Instance.CurrentLevel) {
				this.myAddedPrefab = Instantiate(lockedLevelPrefab) as GameObject;
			} else if (currRoom.key != null) {
				// all these things allow you to unlock the room
				if (InventoryManager.Instance.HasItem(currRoom.key)  && DefinitionLoader.Instance.GetAssignment(7).status > QuestStatus.Available) {
					this.myAddedPrefab = Instantiate(lockedUseItemPrefab) as GameObject;
				} else if (currRoom.key.coinCost != null || currRoom.key.gemCost != null) {
					this.myAddedPrefab = Instantiate(lockedBuyItemPrefab) as GameObject;
				} else {
					this.myAddedPrefab = Instantiate(lockedBuyItemPrefab) as GameObject;
				}
			} else if (currRoom.unlockItem != null) {
				this.myAddedPrefab = Instantiate(lockedInternalPrefab) as GameObject;
			} else {	
					Debug.LogError("Locked room, yet level is high enough and no key item");
			}
			myAddedPrefab.transform.parent = addedPrefabMountPoint;
			myAddedPrefab.transform.localPosition = Vector3.zero;
			myAddedPrefab.transform.localEulerAngles = Vector3.zero;
			
			// get the LocationPrefabComponent and set it up now.
			LocationPrefabComponent myPrefabComponent = myAddedPrefab.GetComponent<LocationPrefabComponent>();
			
			// If it has one that will be the case.
			if (myPrefabComponent != null) {
				myPrefabComponent.SetupComponent(currRoom);	
			}
			
			title.OnSetText(currRoom.title);
			description.OnSetText(currRoom.description);
			// A passed-in image takes precedence over the room's own image.
			locationImage.material.mainTexture = (locImage == null) ? currRoom.GetImage() : locImage;
			
		} else {
			// the room isn't locked, give us this room.
				Item myItem = DefinitionLoader.Instance.GetItem(currRoom.GetFullName(),true);
				// The room item is added only when it is not already held, so reopening never
				// stacks a second copy.
				if (!InventoryManager.Instance.HasItem(myItem)) {
					InventoryManager.Instance.AddItem(myItem, 1);
				}
			Destroy(roomLocker);
			Destroy(this.gameObject);
		}
	}
	
	/// <summary>
	/// Only the room's own key swaps the buy prefab for the use-item prefab. Any other purchased
	/// item is ignored.
	/// </summary>
	public void OnItemBuy(Item key) {
		Debug.Log("Message recieved for OnItemBuy in locked location.");
		// lets ensure its equal
		if (key.Equals(currRoom.key)) {
			Destroy(myAddedPrefab);
			myAddedPrefab = Instantiate(lockedUseItemPrefab) as GameObject;
			myAddedPrefab.transform.parent = addedPrefabMountPoint;
			myAddedPrefab.transform.localPosition = Vector3.zero;
			myAddedPrefab.transform.localEulerAngles = Vector3.zero;
		}
	}
	
	void OnGUIButtonClicked(GUIButton b) {
		if (b.name == "btn_X" || b.name == "btn_close" ){
			Destroy(this.gameObject);
		}else if( b.name == "btn_buyFor"){
			//  that means that the option buy it is used
			GameObject buyMenu = Instantiate(Resources.Load("Menus/PowerItemBuy_Popup") as GameObject) as GameObject;
			BuyItemPopup buyMenuController = buyMenu.GetComponent<BuyItemPopup>();
			// The popup is set up to buy one of the room's key items.
			buyMenuController.Setup(currRoom.key.name, 1);
			
			buyMenuController.ReferrerButton = this.gameObject;
			
			Destroy(myAddedPrefab);
			AddRoomPrefab();
		} else if (b.name == "btn_useNow") {
			// The sound clip is taken from the prefab before the prefab is destroyed.
			AudioClip audio = myAddedPrefab.GetComponent<LocationLockedUseKey>().useKeySoundEffect;
			Destroy(myAddedPrefab);
			// Unlocking before rebuilding sends AddRoomPrefab down the unlocked branch, which
			// grants the room and closes this panel.
			currRoom.IsLocked = false;
			SoundManager.Instance.PlayEffect(audio);
			AddRoomPrefab();
		}
	}
}
