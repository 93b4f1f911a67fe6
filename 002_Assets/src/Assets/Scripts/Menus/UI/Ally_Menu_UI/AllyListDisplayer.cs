/*
 * Builds a Scroller list with one add-ally entry first and then one entry per ally from
 * AllyManager. Start first stretches the scroller's collider down toward a marker transform, then
 * builds the list. OnRefreshSlider can be called again to rebuild the list from scratch.
 */
using UnityEngine;

public class AllyListDisplayer : MonoBehaviour
{
	public Transform bottomColliderExtents;
	
	public Scroller allyScroller;
	
	public GameObject addAllyEntry;
	public GameObject currentAllyEntry;

	void Start()
	{
		this.resizeScrollCollider();

		this.OnRefreshSlider();
	}

	private void resizeScrollCollider()
	{
		// This is positive when the collider's bottom sits above the marker. For example, a bottom
		// at 2 and a marker at -4 give 6.
		float extraDistanceBelow = this.allyScroller.scrollCollider.bounds.min.y - this.bottomColliderExtents.position.y;

		Vector3 localPos = this.allyScroller.scrollCollider.transform.position;
		localPos.y -= extraDistanceBelow / 2;
		
		this.allyScroller.scrollCollider.transform.position = localPos;

		Vector3 currentSize = this.allyScroller.scrollCollider.bounds.size;
		currentSize.y += extraDistanceBelow / 2;
		
		(this.allyScroller.scrollCollider as BoxCollider).size = new Vector3(currentSize.x, currentSize.y + (extraDistanceBelow / 2), 0);
	}
	
	public void OnRefreshSlider()
	{
		// Clearing destroys the old entries first, so a refresh does not duplicate them.
		this.allyScroller.OnClearEntries();

		this.allyScroller.OnAddEntry(Instantiate(addAllyEntry) as GameObject);

		foreach(Ally ally in AllyManager.Instance.GetAllies())
		{
			GameObject obj = Instantiate(currentAllyEntry) as GameObject;

			this.allyScroller.OnAddEntry(obj);

			CurrentAllyEntry entry = obj.GetComponent<CurrentAllyEntry>();
			
			entry.OnDisplayAlly(ally);
		}

		// Called once after all entries are added, so the scroll length is recomputed over the
		// full list.
		this.allyScroller.OnUpdate();
	}

}
