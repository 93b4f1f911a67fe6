using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/**
 * This class is a plug-and-play component for your UI objects, it will handle scrolling
 * through objects based on user input, either by dragging or flicking.
 * 
 * Most of the time you won't need to modify this component since the automatic
 * centering on object z-position is taken care of if you use the correct object
 * as the root object of the scroller.
 */
public class Scroller : MonoBehaviour
{
	/**
	 * The collider of the scroller - the component will do the rest for you.
	 */
	public Collider scrollCollider;
	
	/**
	 * The distance you need to drag past the other side of the slider whilst
	 * dragging so that the objects will change position.
	 */
	public float maxDragDistance = 100f;
	
	/** not needed for you to change in general*/
	public float snapSpeed = 10f;
	/** not needed for you to change in general*/
	public float flickSpeed = 3f;
	
	/**
	 * The object that the component should use to scroil the items around - 
	 * centers this automatically.
	 * 
	 * Add all objects you want scrolling around as children of this object
	 */
	public Transform scrollObjects = null;
	/**
	 * The scroll indicator that will displayed, to adjust where it will show up,
	 * turn it on in the editor and move / scroll it how you want. */
	public Transform scrollIndicator; 
	/** not needed for you to change in general*/
	private Vector3 startSliderPosition = Vector3.zero;
	/** not needed for you to change in general*/
	private Vector3 startHitPosition = Vector3.zero;
	
	/** Whether the slider should work from Left to Right (true), or Top to Bottom (false)*/
	public bool isHorizontal = true;
	
	/**
	 * If this is ticked - the slider always sits centered when not scrolling */
	public bool centreWhenNotScrolling;
	
	public bool flipX = false;
	/** not needed for you to change in general*/
	private float extraLengthOfEntries = 0;
	/** not needed for you to change in general*/
	private float touchStartTime = 0;
	/** not needed for you to change in general*/
	private float flickTargetposition = 0;
	/** not needed for you to change in general*/
	private bool isFlicked = false;
	/** not needed for you to change in general*/
	private float sizeOfOneEntry = 0;
	/** not needed for you to change in general*/
	private bool isActive;  
	/** not needed for you to change in general*/
	private bool isOffSlider = false;
	
	/** These buttons will move the scrollObjects by 1 entry when clicked*/
	public GUIButton nextButton;
	/** These buttons will move the scrollObjects by 1 entry when clicked*/
	public GUIButton previousButton;
	
	/** not needed for you to change in general*/
	private Transform scrollIndicatorTop = null;
	/** not needed for you to change in general*/
	private Transform scrollIndicatorBottom = null;
	/** not needed for you to change in general*/
	private float scrollIndicatorSize = 0;

	/// <summary>
	/// scrollIndicator must have children at Translate/joint1 and Translate/joint2. Later code
	/// writes their positions without a null check.
	/// </summary>
	void Awake()
	{
		scrollIndicatorTop = scrollIndicator.Find("Translate/joint1");
		scrollIndicatorBottom = scrollIndicator.Find("Translate/joint2");
	}

	/**
	 * The length you want to fade out the scroll indicator over when you're done
	 * dragging / flicking */
	public float scrollIndicatorFadeOutTime = 2f;
	
	/*float x*/
	public float xDistanceBetweenEntries = -265f;
	/*float y*/
	public float yDistanceBetweenEntries = -170f;
	
	/// <summary>
	/// Used only when vertical, to wrap entries into rows. When horizontal, numEntriesPerColumn is
	/// used instead. Whichever is used must be non-zero, because it is a divisor.
	/// </summary>
	public int numEntriesPerLine = 3;
	
	public int numEntriesPerColumn = 1;
	
	private List<GameObject> entries = new List<GameObject> ();
	
	public Transform itemPrefabMountPivot = null;
	
	/**
	 * If ticked - the next and previous buttons will hide if the items needing scrolling
	 * can all be shown at once */
	public bool hidesButtonsWhenCantScroll = false;

	/// <summary>
	/// needsUpdating starts true and OnAddEntry sets it again, so this runs one layout pass for
	/// entries added before Start.
	/// </summary>
	void Start()
	{
		if(this.needsUpdating)
		{
			this.OnUpdate(true);
		}
	}
	
	private bool isScrollerActive;
	
	/// <summary>
	/// Mirrors x about the BoxCollider centre in world space, so scrollCollider must be a
	/// BoxCollider. Flipping twice gives back the input, so callers flip in, work in unflipped
	/// space, then flip back. Example: centre 100, x 130 gives 70.
	/// </summary>
	private Vector3 flipAboutColliderCentre(Vector3 toFlip)
	{
		Vector3 newPos = toFlip;
		
		float centerWorldPos = (this.scrollCollider as BoxCollider).center.x + this.scrollCollider.transform.position.x;
		
		// Remove the "float the collider to 0 0" so that we can calculate
		// the flip about the 0 0 of the collider.
		newPos.x -= centerWorldPos;
		
		// Reverse as we would normally have.
		newPos.x = -newPos.x;
		
		// The user is likely expecting everything to stay where it currently is,
		// so return the "floated to 0 0" flip of the reversal.
		newPos.x += centerWorldPos;
		
		return newPos;
	}
	
	private bool needsUpdating = true;

	/// <summary>
	/// updateScrollLength must run first. It sets enabled, and the centring checks below read that
	/// result.
	/// </summary>
	public void OnUpdate(bool moveScrollObjects = true)
	{
		this.updateScrollLength();

		if(moveScrollObjects)
		{
			Vector3 localPos = this.scrollObjects.position;

			if(flipX)
				localPos = this.flipAboutColliderCentre(localPos);

			if(isHorizontal)
			{
				// Only center when not active if the scroller doesn't
				// actuall have to, overwise the begining item won't show.
				if(this.centreWhenNotScrolling && !this.enabled)
				{
					float colliderCentre = (scrollCollider.bounds.min.x + scrollCollider.bounds.max.x) / 2;

					// sizeOfOneEntry holds half an entry's size. Example: collider from 0 to 400,
					// length 300, half-entry 50 gives 200 - 150 + 50 = 100.
					localPos.x = colliderCentre - this.lengthOfEntries / 2 + this.sizeOfOneEntry;
				}
				else
				{
					localPos.x = scrollCollider.bounds.min.x + this.sizeOfOneEntry;
				}
			}
			else
			{
				// Reversed because it needs to be for the Y.
				localPos.y = scrollCollider.bounds.max.y - this.sizeOfOneEntry;
				
				// Again - only center when needed.
				if(centreWhenNotScrolling && !this.enabled)
					localPos.y -= (scrollCollider.bounds.size.y - this.lengthOfEntries) / 2;
			}
		
			if(flipX)
				localPos = this.flipAboutColliderCentre(localPos);
			
			this.scrollObjects.position = localPos;
		}

		this.needsUpdating = false;
	}

	/// <summary>
	/// This does not move the content. It sets a flick target that LateUpdate eases toward.
	/// </summary>
	public void OnScrollToEnd()
	{
		Vector3 localPos = this.scrollObjects.position;

		if(flipX)
			localPos = this.flipAboutColliderCentre(localPos);

		if(isHorizontal)
			localPos.x = scrollCollider.bounds.max.x - this.lengthOfEntries + this.sizeOfOneEntry;
		else
			localPos.y = scrollCollider.bounds.min.y + this.lengthOfEntries - this.sizeOfOneEntry;
		
		if(flipX)
			localPos = this.flipAboutColliderCentre(localPos);
		
		// With no entry colliders the length is infinite, so the target is skipped instead of
		// flicking to infinity.
		if(!(float.IsInfinity(localPos.x) || float.IsInfinity(localPos.y) || float.IsInfinity(localPos.z)))
		{
			this.isFlicked = true;
			this.flickTargetposition = isHorizontal ? localPos.x : localPos.y;
		}
	}

	/// <summary>
	/// Clearing the list makes indices from OnAddEntry start again at 0.
	/// </summary>
	public void OnClearEntries()
	{
		foreach(GameObject obj in entries)
		{
			Destroy(obj);
		}

		entries.Clear();
	}

	/// <summary>
	/// The slot comes from the entry's index (Count - 1 after the Add), and the object is renamed
	/// to that index. This only marks the layout dirty; after Start, callers must call OnUpdate
	/// themselves.
	/// </summary>
	public void OnAddEntry(GameObject obj)
	{
		this.entries.Add(obj);

		obj.transform.parent = this.scrollObjects;
		obj.transform.localEulerAngles = Vector3.zero;
		
		Vector3 mounting =  this.itemPrefabMountPivot != null ? this.itemPrefabMountPivot.localPosition :  Vector3.zero;
		
		if(this.isHorizontal)
		{
			// Horizontal fills each column before moving right. Example: numEntriesPerColumn 2,
			// index 3 gives column 1, row 1, so the offset is (-265, -170).
			mounting.x = mounting.x + this.xDistanceBetweenEntries * ((entries.Count-1) / this.numEntriesPerColumn);
			mounting.y = mounting.y + this.yDistanceBetweenEntries * ((entries.Count-1) % this.numEntriesPerColumn);
		}
		else
		{
			mounting.x = mounting.x + this.xDistanceBetweenEntries * ((entries.Count-1) % this.numEntriesPerLine);
			mounting.y = mounting.y + this.yDistanceBetweenEntries * ((entries.Count-1) / this.numEntriesPerLine);
		}
		
		obj.transform.localPosition = mounting;
		
		obj.name = (entries.Count - 1).ToString();

		needsUpdating = true;
	}
	
	/// <summary>
	/// obj is only taken out of the list and is not destroyed. The remaining entries are re-added
	/// so their slots and names close the gap.
	/// </summary>
	public void OnRemoveEntry(GameObject obj)
	{
		this.entries.Remove(obj);

		List<GameObject> remaining = new List<GameObject>(this.entries);
		this.entries.Clear();
		foreach(GameObject entry in remaining)
			this.OnAddEntry(entry);

		this.OnUpdate(true);
	}

	private float lengthOfEntries = 0;

	/// <summary>
	/// The extra length is content minus visible span. Example: content 1000, collider 600 gives
	/// 400. At zero or below, the component disables itself, which stops Update and LateUpdate.
	/// </summary>
	private void updateScrollLength()
	{
		this.lengthOfEntries = this.calculateLengthOfEntries();

		if(isHorizontal)
			extraLengthOfEntries = lengthOfEntries - scrollCollider.bounds.size.x;
		else
			extraLengthOfEntries = lengthOfEntries - scrollCollider.bounds.size.y;
		


		bool requiresScrolling = extraLengthOfEntries > 0;
		this.enabled = requiresScrolling;

		if(!requiresScrolling)
		{
			Vector3 localPos = this.scrollObjects.position;

			if(this.flipX)
				localPos = this.flipAboutColliderCentre(localPos);

			if(isHorizontal)
				localPos.x = this.scrollCollider.bounds.min.x + this.sizeOfOneEntry;
			else
				localPos.y = this.scrollCollider.bounds.max.y - this.sizeOfOneEntry;
			
			if(this.flipX)
				localPos = this.flipAboutColliderCentre(localPos);
			
			this.scrollObjects.position = localPos;

			if(this.nextButton != null)
				this.nextButton.gameObject.SetActive(!this.hidesButtonsWhenCantScroll);
			
			if(this.previousButton != null)
				this.previousButton.gameObject.SetActive(!this.hidesButtonsWhenCantScroll);
		}
		else if(this.hidesButtonsWhenCantScroll)
		{
			if(this.nextButton != null)
				this.nextButton.gameObject.SetActive(true);
			
			if(this.previousButton != null)
				this.previousButton.gameObject.SetActive(true);
		}

		this.scrollIndicator.gameObject.SetActiveRecursively(requiresScrolling);

		// At exactly zero, scrolling is off, but the buttons stay enabled and the indicator is
		// still sized.
		if(extraLengthOfEntries < 0)
		{
			if(this.nextButton != null)
				this.nextButton.disable();
			
			if(this.previousButton != null)
				this.previousButton.disable();
		}
		else
		{
			if(this.nextButton != null)
				this.nextButton.enable();

			if(this.previousButton != null)
				this.previousButton.enable();

			if(isHorizontal)
			{
				// The indicator length matches the visible fraction. Example: collider 600, length
				// 1000 gives 600 / (1000 / 600) = 360, which is halved to 180 either side of the
				// centre.
				scrollIndicatorSize = (scrollCollider.bounds.size.x / (lengthOfEntries / scrollCollider.bounds.size.x)) / 2;

				Vector3 topPos = scrollIndicatorTop.position;
				topPos.x = scrollIndicator.position.x + scrollIndicatorSize;
				scrollIndicatorTop.position = topPos;
				scrollIndicatorBottom.position = scrollIndicator.position - new Vector3(scrollIndicatorSize, 0, 0);
			}
			else
			{
				scrollIndicatorSize = (scrollCollider.bounds.size.y / (lengthOfEntries / scrollCollider.bounds.size.y)) / 2;

				scrollIndicatorTop.position = scrollIndicator.position + new Vector3(0, scrollIndicatorSize, 0);
				scrollIndicatorBottom.position = scrollIndicator.position - new Vector3(0, scrollIndicatorSize, 0);
			}
		}
	}
	
	/// <summary>
	/// Mouse-button state machine. Press anchors a drag on the collider, hold drags, and a release
	/// within 0.3 s turns into a flick.
	/// </summary>
	void Update()
	{
		Vector3 localPos = this.scrollObjects.position;
		
		if(Input.GetMouseButtonDown(0))
		{
			List<Camera> sortedCameras = new List<Camera>();
			foreach(Camera sceneCam in Camera.allCameras)
			{ 
				// Only cameras that render the collider's layer can hit it.
				if((sceneCam.cullingMask & 1 << this.scrollCollider.gameObject.layer) != 0)
				{
					sortedCameras.Add(sceneCam); 
				}
			}
			
			// Highest depth first, so the camera drawn on top wins and the loop stops at the first
			// hit.
			sortedCameras.Sort(delegate(Camera c1, Camera c2) 
			{						
                if(c1.depth < c2.depth)
                    return 1;
				else
					return -1;
			});
			
			
			foreach(Camera cam in sortedCameras)
			{
				Ray ray = cam.ScreenPointToRay(Input.mousePosition);						
				RaycastHit hit2D;
				if(scrollCollider.Raycast(ray, out hit2D, cam.farClipPlane))
				{
					startSliderPosition = localPos;
					startHitPosition = hit2D.point;
					touchStartTime = Time.time;
					isFlicked = false;
					isActive = true;
					isOffSlider = false;
					break;
				}
				else
				{
					RaycastHit hit3D;
					if (Physics.Raycast(ray.origin, ray.direction, out hit3D))
						Debug.DrawRay (ray.origin, ray.direction * 1000, Color.yellow);
				}
	
			}
		}
		else if(isActive && Input.GetMouseButton(0))
		{
			bool isTouchInBounds = false;
			
			foreach(Camera cam in Camera.allCameras)
			{
				if((cam.cullingMask & 1 << this.scrollCollider.gameObject.layer) != 0)
				{
					Ray ray = cam.ScreenPointToRay(Input.mousePosition);						
					RaycastHit hit2D;
					if(scrollCollider.Raycast (ray, out hit2D, cam.farClipPlane))
					{
						isTouchInBounds = true;
						
						// The pointer left the collider and came back, so re-anchor here.
						// Otherwise the content would jump by the distance moved while off it.
						if(isOffSlider)
						{
							startSliderPosition = localPos;
							startHitPosition = hit2D.point;
							isOffSlider = false;
						}
						
						Vector3 newPosition = localPos;
						if(isHorizontal)
							newPosition.x = startSliderPosition.x + (hit2D.point.x - startHitPosition.x);
						else
							newPosition.y = startSliderPosition.y + (hit2D.point.y - startHitPosition.y);
						
						localPos = newPosition;

						this.scrollObjects.position = localPos;
						
						break;
						
					}
				}
			}
			
			if(!isTouchInBounds)
			{
				isOffSlider = true;
			}
		}
		else if(Input.GetMouseButtonUp(0))
		{
			// Only a short press counts as a flick. The target overshoots the pointer delta by
			// flickSpeed times.
			if(isActive && Time.time < touchStartTime + 0.3f)
			{
				foreach(Camera cam in Camera.allCameras)
				{
				
					if((cam.cullingMask & 1 << this.scrollCollider.gameObject.layer) != 0)
					{
						Ray ray = cam.ScreenPointToRay(Input.mousePosition);						
						RaycastHit hit2D;
						if(scrollCollider.Raycast (ray, out hit2D, cam.farClipPlane))
						{
							isFlicked = true;
							if(isHorizontal)
								flickTargetposition = localPos.x + (hit2D.point.x - startHitPosition.x) * flickSpeed;
							else
								flickTargetposition = localPos.y + (hit2D.point.y - startHitPosition.y) * flickSpeed;
							touchStartTime = 0;
						}
					}
				}
			}
			
			isActive = false;
		}
	}

	/// <summary>
	/// Runs after Update's drag. It clamps the content to its rest range, or up to maxDragDistance
	/// beyond it while held. Example: min.x 0, half-entry 50, extra 400 gives a rest range of -350
	/// to 50 and hard limits of -450 to 150. Any clamp cancels a flick.
	/// </summary>
	private void LateUpdate()
	{
		Vector3 currentPos = this.scrollObjects.position;
		
		if(flipX)
			currentPos = flipAboutColliderCentre(currentPos);
		
		if(isHorizontal)
		{
			if(currentPos.x > scrollCollider.bounds.min.x + maxDragDistance + this.sizeOfOneEntry)
			{
				// The 0.01 inset keeps the value inside the hard limit, so after release the next
				// frame takes the snap-back branch.
				currentPos.x = scrollCollider.bounds.min.x + maxDragDistance + this.sizeOfOneEntry - 0.01f;
				isFlicked = false;
			}
			else if(currentPos.x > scrollCollider.bounds.min.x + this.sizeOfOneEntry && !Input.GetMouseButton(0))
			{
				currentPos.x = Mathf.Lerp(currentPos.x, scrollCollider.bounds.min.x + this.sizeOfOneEntry, Time.deltaTime * snapSpeed);
				isFlicked = false;
			}
			else if(currentPos.x < scrollCollider.bounds.min.x - extraLengthOfEntries + this.sizeOfOneEntry - maxDragDistance)
			{
				currentPos.x = scrollCollider.bounds.min.x - extraLengthOfEntries + this.sizeOfOneEntry - maxDragDistance + 0.01f;
				isFlicked = false;
			}
			else if(currentPos.x < scrollCollider.bounds.min.x - extraLengthOfEntries + this.sizeOfOneEntry && !Input.GetMouseButton(0))
			{
				currentPos.x = Mathf.Lerp(currentPos.x, scrollCollider.bounds.min.x - extraLengthOfEntries + this.sizeOfOneEntry, Time.deltaTime * snapSpeed);
				isFlicked = false;
			}
		}
		else
		{
			if(currentPos.y < scrollCollider.bounds.max.y - maxDragDistance - this.sizeOfOneEntry)
			{
				currentPos.y = scrollCollider.bounds.max.y - maxDragDistance - this.sizeOfOneEntry + 0.01f;
				isFlicked = false;
			}
			else if(currentPos.y < scrollCollider.bounds.max.y - this.sizeOfOneEntry && !Input.GetMouseButton(0))
			{
				currentPos.y = Mathf.Lerp(currentPos.y, scrollCollider.bounds.max.y -  this.sizeOfOneEntry, Time.deltaTime * snapSpeed);
				isFlicked = false;
			}
			else if(currentPos.y > scrollCollider.bounds.max.y + extraLengthOfEntries + maxDragDistance - this.sizeOfOneEntry)
			{
				currentPos.y = scrollCollider.bounds.max.y + extraLengthOfEntries + maxDragDistance - this.sizeOfOneEntry - 0.01f;
				isFlicked = false;
			}
			else if(currentPos.y > scrollCollider.bounds.max.y + extraLengthOfEntries  - this.sizeOfOneEntry&& !Input.GetMouseButton(0))
			{
				currentPos.y = Mathf.Lerp(currentPos.y, scrollCollider.bounds.max.y + extraLengthOfEntries - this.sizeOfOneEntry, Time.deltaTime * snapSpeed);
				isFlicked = false;
			}
		}

		if(flipX)
			currentPos = this.flipAboutColliderCentre(currentPos);
		
		
		// flickTargetposition is stored in world space, so the flick is applied after flipping
		// back.
		if(isHorizontal)
		{
			if(isFlicked)
			{
				currentPos.x = Mathf.Lerp(currentPos.x, flickTargetposition, Time.deltaTime * snapSpeed);
			}
		}
		else
		{
			if(isFlicked)
			{
				currentPos.y = Mathf.Lerp(currentPos.y, flickTargetposition, Time.deltaTime * snapSpeed);
			}
		}

		this.scrollObjects.position = currentPos;
		
		updateScrollIndicator();
	}

	/// <summary>
	/// The fraction scrolled is mapped onto the collider span, and the end joints are kept inside
	/// the collider. Example: pos -200, length 1000 gives 0.2, and a 600 collider gives a 120
	/// offset.
	/// </summary>
	private void updateScrollIndicator()
	{
		Vector3 prevPos = scrollIndicator.position;

		float percentageThroughSlider = 0;

		Vector3 newIndicatorPos = this.scrollIndicator.position;
		Vector3 scrollObjPos = this.scrollObjects.position;
		Vector3 scrollIndTopPos = this.scrollIndicatorTop.position;
		Vector3 scrollIndBotPos = this.scrollIndicatorBottom.position;

		if(this.flipX)
		{
			scrollObjPos = flipAboutColliderCentre(scrollObjPos);

			newIndicatorPos = flipAboutColliderCentre(newIndicatorPos);
			scrollIndTopPos = flipAboutColliderCentre(scrollIndTopPos);
			scrollIndBotPos = flipAboutColliderCentre(scrollIndBotPos);
		}

		if(isHorizontal)
		{
			percentageThroughSlider = (scrollCollider.bounds.min.x - scrollObjPos.x) / this.lengthOfEntries;

			float newIndicatorPosX = scrollCollider.bounds.min.x + scrollIndicatorSize + (this.sizeOfOneEntry / 2) + (percentageThroughSlider * scrollCollider.bounds.size.x);

			newIndicatorPos.x = newIndicatorPosX;
			scrollIndTopPos.x = Mathf.Min(newIndicatorPos.x + scrollIndicatorSize, scrollCollider.bounds.max.x);
			scrollIndBotPos.x = Mathf.Max(newIndicatorPos.x - scrollIndicatorSize, scrollCollider.bounds.min.x);
		}
		else
		{
			percentageThroughSlider = (scrollCollider.bounds.max.y - scrollObjPos.y) / this.lengthOfEntries;


			float newIndicatorPosY =  scrollCollider.bounds.max.y - scrollIndicatorSize - (this.sizeOfOneEntry / 2) + (percentageThroughSlider * scrollCollider.bounds.size.y);

			newIndicatorPos.y = newIndicatorPosY;
			scrollIndTopPos.y = Mathf.Min(newIndicatorPos.y + scrollIndicatorSize, scrollCollider.bounds.max.y);
			scrollIndBotPos.y = Mathf.Max(newIndicatorPos.y - scrollIndicatorSize, scrollCollider.bounds.min.y);
		}

		if(this.flipX)
		{
			newIndicatorPos = flipAboutColliderCentre(newIndicatorPos);
			scrollIndTopPos = flipAboutColliderCentre(scrollIndTopPos);
			scrollIndBotPos = flipAboutColliderCentre(scrollIndBotPos);
		}

		scrollIndicator.position = newIndicatorPos;
		scrollIndicatorTop.position = scrollIndTopPos;
		scrollIndicatorBottom.position = scrollIndBotPos;


		// Moving more than 0.1 per frame fades the indicator in. Standing still with the button up
		// fades it out.
		if(!isScrollerActive)
		{
			if(Vector3.Distance(scrollIndicator.position, prevPos) > 0.1f)
				fadeInScroller();
		}
		else if(isScrollerActive && Vector3.Distance(scrollIndicator.position, prevPos) < 0.1f && !Input.GetMouseButton(0))
		{
			fadeOutScroller();
		}
	}

	/// <summary>
	/// Pending FadeOut components are removed first so the two fades do not run against each other.
	/// </summary>
	private void fadeInScroller()
	{
		this.isScrollerActive = true;

		FadeOut[] outFaders = scrollIndicator.gameObject.GetComponentsInChildren<FadeOut>();
		foreach(FadeOut fader in outFaders)
		{
			Destroy(fader);
		}

		FadeIn fade = scrollIndicator.gameObject.AddComponent<FadeIn>();
		fade.startFadedOut = true;
		fade.fadeDuration = 0.1f;
	}

	private void fadeOutScroller()
	{
		this.isScrollerActive = false;
		
		FadeIn[] outFaders = scrollIndicator.gameObject.GetComponentsInChildren<FadeIn>();
		foreach(FadeIn fader in outFaders)
		{
			Destroy(fader);
		}
		
		FadeOut fade = scrollIndicator.gameObject.AddComponent<FadeOut>();
		fade.fadeSpeedModifier = scrollIndicatorFadeOutTime;
	}

	/// <summary>
	/// With no registered entries, every collider under scrollObjects is used. Otherwise only the
	/// first collider of each entry is used. With no colliders at all the result is infinity.
	/// </summary>
	private float calculateLengthOfEntries()
	{
		float min = float.PositiveInfinity, max = float.NegativeInfinity;

		Collider[] entryColliders;

		if(this.entries.Count == 0)
		{
			entryColliders = this.scrollObjects.GetComponentsInChildren<Collider>();
		}
		else
		{
			entryColliders = this.entries.Select(x => x.GetComponentInChildren<Collider>()).Where(x => x != null).ToArray();
		}

		foreach(Collider col in entryColliders)
		{
			if(isHorizontal)
			{
				if(col.bounds.max.x > max)
				{
					max = col.bounds.max.x;
					// sizeOfOneEntry ends as the size of whichever collider last set a new
					// extreme.
					sizeOfOneEntry = col.bounds.size.x;
				}
				
				if(col.bounds.min.x < min)
				{
					min = col.bounds.min.x;
					sizeOfOneEntry = col.bounds.size.x;
				}
			}
			else
			{
				if(col.bounds.max.y > max)
				{
					max = col.bounds.max.y;
					sizeOfOneEntry = col.bounds.size.y;
				}
				
				if(col.bounds.min.y < min)
				{
					min = col.bounds.min.y;
					sizeOfOneEntry = col.bounds.size.y;
				}
			}
		}
		
		// Halved so it is the half-extent used to offset the pivot from the collider edge.
		sizeOfOneEntry /= 2;

		if(isHorizontal)
			return Mathf.Abs(max - min);
		else
			return Mathf.Abs(max - min);
	}

	public void OnGUIButtonClicked(GUIButton button)
	{
		if(button == this.nextButton)
			OnNext();
		else if(button == this.previousButton)
			OnPrevious();
	}
	
	/// <summary>
	/// The content is nudged 0.5 now, and the target is set one full entry (twice the half-extent)
	/// further on. LateUpdate eases toward it.
	/// </summary>
	public void OnNext()
	{
		Vector3 localPos = this.scrollObjects.position;
		Vector3 targetPos = localPos;
		
		if(this.flipX)
		{
			localPos = this.flipAboutColliderCentre(localPos);
		}
		
		if(isHorizontal)
		{
			targetPos.x = localPos.x + (this.sizeOfOneEntry * 2);
			localPos.x += 0.5f;
			isFlicked = true;
		}
		else
		{
			targetPos.y = localPos.y + (this.sizeOfOneEntry * 2);
			localPos.y += 0.5f;
			isFlicked = true;
		}
		
		if(this.flipX)
		{
			localPos = this.flipAboutColliderCentre(localPos);
			targetPos = this.flipAboutColliderCentre(targetPos);
		}
		
		if(isHorizontal)
		{
			this.flickTargetposition = targetPos.x;
		}
		else
		{
			this.flickTargetposition = targetPos.y;
		}
		
		this.scrollObjects.position = localPos;
	}
	
	public void OnPrevious()
	{
		Vector3 localPos = this.scrollObjects.position;
		Vector3 targetPos = localPos;
		
		if(this.flipX)
		{
			localPos = this.flipAboutColliderCentre(localPos);
		}

		// Decrement 0.5f to ensure a nice ease out.
		if(isHorizontal)
		{
			targetPos.x = localPos.x - (this.sizeOfOneEntry * 2);
			localPos.x -= 0.5f;
			isFlicked = true;
		}
		else
		{
			targetPos.y = localPos.y - (this.sizeOfOneEntry * 2);
			localPos.y -= 0.5f;
			isFlicked = true;
		}

		if(this.flipX)
		{
			localPos = this.flipAboutColliderCentre(localPos);
			targetPos = this.flipAboutColliderCentre(targetPos);
		}


		if(isHorizontal)
		{
			this.flickTargetposition = targetPos.x;
		}
		else
		{
			this.flickTargetposition = targetPos.y;
		}

		this.scrollObjects.position = localPos;
	}
}
