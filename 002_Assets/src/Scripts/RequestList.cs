using UnityEngine;
using System.Collections.Generic;
using LitJson;

/// <summary>
/// Keeps the player's own request list, persisted as a JSON array of item names, plus the friends'
/// lists from the server.
/// </summary>
public class RequestList : MonoBehaviour 
{
	static RequestList _instance;
	public static RequestList Instance{get{return _instance;}}
	
	List<Item> myList ;
	
	List<GiftRequestResponse> friendsLists = new List<GiftRequestResponse>();
	
	public int listCapacity = 5;
	
	// Use this for initialization
	void Awake () 
	{
		_instance = this;
		myList = new List<Item>();
	}

    void OnDefinitionsLoaded()
    {
        myList = new List<Item>();
        // A missing entry defaults to "[]", giving an empty list; names are resolved again through
        // DefinitionLoader.
        string[] listItemNames = JsonMapper.ToObject<string[]>(PlayerStateManager.Instance.GetEntry("REQUEST_LIST_ITEMS", "[]"));
        foreach (string itemName in listItemNames)
        {
            myList.Add(DefinitionLoader.Instance.GetItem(itemName, true));
        }
		
		UpdateFriendsRequestLists(null);
    }
	
	public List<Item> GetRequestList()
	{
		return myList;
	}
	
	public void UpdateFriendsRequestLists(System.Action OnComplete)
	{
		WebRequestManager.Instance.GetGiftRequests(
			(response) =>
			{
				friendsLists = response;
				if(OnComplete != null)
				{
					OnComplete();
				}
			},
			(error) =>
			{
				// On error the previous friends lists stay and OnComplete is not called.
				Debug.LogError(error);
			});
	}
	
	public List<GiftRequestResponse> GetFriendsRequestLists()
	{
		Debug.Log("Friend list count " + friendsLists.Count);
		return friendsLists;
	}

	/** Adds item to request list 
     * 
     * @returns true if successful, otherwise false
     * */
	public bool AddItem (Item item)
	{
		//Check to see if the list is at capacity
		if(myList.Count >= listCapacity)
		{
			return false;
		}
		//Check if item is already in the list
		if(myList.Contains(item))
		{
			return false;
		}

		
		myList.Add(item);
			
		
		//Save new list
		List<string> itemNames = new List<string>();
		foreach(Item a in myList)
		{
			itemNames.Add(a.name);
		}
		// Every change rewrites the whole saved list, for example ["a","b"].
		PlayerStateManager.Instance.AddEntry("REQUEST_LIST_ITEMS", JsonMapper.ToJson(itemNames.ToArray()));
		
		return true;
	}

    /** Removes item from the list
     * 
     * @ returns true if successful, otherwise false
     * */
	public bool RemoveItem(Item item)
    {
		bool ret = myList.Remove(item);
		if(ret)
        {
            //Save new list
		    List<string> itemNames = new List<string>();
		    foreach (Item a in myList)
            {
                itemNames.Add(a.name);
            }
		    PlayerStateManager.Instance.AddEntry("REQUEST_LIST_ITEMS", JsonMapper.ToJson(itemNames.ToArray()));
        }
		return ret;
    }

    /** Removes item at given index from the list
     * 
     * @ returns true if successful, otherwise false
     * */
    public bool RemoveItemAt(int index)
    {
        //Check validity of index
        if (index < 0 || index >= myList.Count)
        {
            return false;
        }

        myList.RemoveAt(index);

        //Save new list
        List<string> itemNames = new List<string>();
        foreach (Item a in myList)
        {
            itemNames.Add(a.name);
        }
        PlayerStateManager.Instance.AddEntry("REQUEST_LIST_ITEMS", JsonMapper.ToJson(itemNames.ToArray()));

        return true;
    }

}
