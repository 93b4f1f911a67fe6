using UnityEngine;
using System.Collections.Generic;

public class CameraZoomer : MonoBehaviour {
    public bool canScrollCamera = true;
	public float maximumZoomInSize = 200.0f;	//maximum zoom in mode
	public float maximumZoomOutSize = 384.0f;	//maximum zoom out mode
	protected float snapSpeed = 10.0f;	//the speed limit for snapping back into bounds
	protected float zoomSpeedMultiplier = 0.0035f;		//the speed limit for zooming in and out
	protected float autoZoomOutSpeed = 3.0f;				//speed is called to Reset()
	
	
	protected const float SCROLL_MOMENTUM_ALPHA = 0.3f; //what percentage of the momentum depends on the pioneer vector
	protected const float MIN_TIME_TO_DO_MOMENTUM = 0f;     //how many frames should we wait to begin momentum smoothing
	protected const float FRICTION_COEFFECIENT = 8.0f;
	protected const float MINIMUM_FRICTION_PER_SECOND = 10.0f;	//in screen widths (384.0f*2) per second supplied
	protected const float SLIDE_LERP_AMOUNT = 15.0f;							//when sliding with a finger how fast should the camera correct itself
	protected const float ZOOM_LERP_AMOUNT = 15.0f;								//when zooming with the trackpad, how fast should the camera correct itself
	protected const int FRAMES_TO_WAIT_BETWEEN_SLIDES = 1;						//how many frames should the camera not do target correction for a sliding finger
	private const float ZOOM_OUT_HARD_CAP_OFFSET = 50.0f;
	private const float ZOOM_IN_HARD_CAP_OFFSET = 20.0f;
	
	//snapFactor of 10 is equivalent to a very soft spring
	//snapFactor of 1 is equivalent to a slightly less soft spring
	public float snapFactor = 10.0f;
	
	//the amount of elasticity when snapping past the minimum size
	public float zoomFactor = 10.0f;
	
	public bool rubberBandLeft = true;
	public bool rubberBandRight = true;
	public bool rubberBandTop = true;
	public bool rubberBandBottom = true;
	public bool rubberBandZoomIn = true;
	public bool rubberBandZoomOut = true;
	
	protected float horizontalMaxDistance = 90.0f;
	protected float verticalMaxDistance = 40.0f;

	protected Camera myCamera;	//cache the camera component
	protected Transform myTransform;	//cache the transform component
	public bool allowScrollingOverride;
	
	protected float extraSnapAmount = 0.0f;	//this can be adjusted to tweak camera snapping and make sure it doesnt reveal the background
	protected Dictionary<int,TouchInfo> activeTouches = new Dictionary<int,TouchInfo>();
	
	protected Vector3 scrollMomentum = Vector3.zero;		//momentum height in screen widths
	protected Vector3 targetPosition = Vector3.zero;
	
	
	protected Vector3 startZoomPoint;		//point where the user started zooming
	protected float startDistance;		//distance between the fingers when the user started zooming
	protected float startOrthographicSize;//the starting camera zoom level, used to calculate the amount we should zoom to maintain the start point
	protected Vector3 currentZoomOffset;
	protected Vector3 startPosition; // position of game object CameraZoomer used for automatic zooming.
		
	protected bool isAutoZoomingOut = false;
	
	protected bool wasZooming = false;

	protected Vector3 oldPos;

	protected float slidingMovementTime = 0.0f;
	protected Vector3 oldSlidingTouchPosition;	
	protected int framesBeforeNextSlide = 0;
	
	protected float currentDistance;
	protected float zoomInHardCap;
	protected float zoomOutHardCap;
	
	protected float maxLeftOffset;
	protected float maxRightOffset;
	protected float maxUpOffset;
	protected float maxDownOffset;

	private float lastCameraMoveStartTime = 0;
	
	protected float deviceMultiplier;
	
	protected class TouchInfo
	{
		public Vector2 startPosition;
		public Vector3 startCameraPos;
		public bool isUsedForZooming;
		
		public TouchInfo(Vector2 pos, Vector3 camPos)
		{
			startPosition = pos;
			startCameraPos = camPos;
			isUsedForZooming = false;
		}
	}

	protected static CameraZoomer instance = null;
	
	public bool getIsCameraMoving(){
		// Zero means idle, so every path that stops input must reset the start time to 0.
		return lastCameraMoveStartTime > 0f;
	}
	
	/// <summary>
	/// Also true during the first 0.1 s of play while idle, since the start time is then 0.
	/// </summary>
	public bool getDidCameraJustStartMove(){
		return (Time.time - lastCameraMoveStartTime) < 0.1f;
	}
	
	public static CameraZoomer Instance { get { return instance; } }
	
	void Awake()
	{
		// We assign here rather than Start because some objects need
		// us at Start (NGUIController) or Update (NGUITouch)
		instance = this;
		// Checked only here. With both edges of an axis hard-clamped, the overshoot margin on that
		// axis is removed so drag and momentum stay inside the bounds.
		if(!rubberBandTop && !rubberBandBottom)
		{
			verticalMaxDistance = 0.0f;
		}
		
		if(!rubberBandLeft && !rubberBandRight)
		{
			horizontalMaxDistance = 0.0f;
		}

		this.myCamera = this.camera;
		this.myTransform = transform;
		// Pinching may pass the soft limits by these offsets: defaults give a floor of 180 and a
		// ceiling of 434. clampCamera pulls back once the fingers lift.
		this.zoomInHardCap = maximumZoomInSize - ZOOM_IN_HARD_CAP_OFFSET;
		this.zoomOutHardCap = maximumZoomOutSize + ZOOM_OUT_HARD_CAP_OFFSET;
		//absolutely no clue why it is 768, i think its 1024x768 pixels thats were it came from
		this.deviceMultiplier = 768.0f/Screen.height;
		this.startPosition = myTransform.localPosition;
	}
	
	protected void handleMouseInputs()
	{
		
	}
	
	/// <summary>
	/// This only starts an animated zoom-out. Update does the work and ignores touches until the
	/// size is within 1 unit of maximumZoomOutSize.
	/// </summary>
	public void Reset()
	{
		isAutoZoomingOut = true;
	}

	/// <summary>
	/// The flag stays set; the next Update sees a zero difference and clears it.
	/// </summary>
	public void InstantReset() {
		isAutoZoomingOut = true;
		myCamera.orthographicSize = maximumZoomOutSize;
		myTransform.localPosition = startPosition;
	}

	/// <summary>
	/// The hard cap is rederived here because Awake computes it only once.
	/// </summary>
	public void SetMaxOrthoSize(float size) {
		this.maximumZoomOutSize = size;
		this.zoomOutHardCap = maximumZoomOutSize + ZOOM_OUT_HARD_CAP_OFFSET;
	}

	public void SetMinOrthoSize(float size) {
		this.maximumZoomInSize = size;
		this.zoomInHardCap = maximumZoomInSize - ZOOM_IN_HARD_CAP_OFFSET;
	}

	/// <summary>
	/// Re-points the static Instance to this object; the last caller wins.
	/// </summary>
	public void ClaimInstance() {
		instance = this;
	}
	
	protected virtual void handleKeyboardInputs()
	{
		//everything here is basically for testing in the editor
		
		bool cameraMoved = false;
		
		float zoomSpeed = 150.0f;
		float dragSpeed = 200.0f;//pixels per second
		
		
		if(Input.GetKey(KeyCode.Z))
		{
			myCamera.orthographicSize -= (zoomSpeed)*Time.deltaTime;
			cameraMoved = true;
		}
		if(Input.GetKey(KeyCode.X))
		{
			myCamera.orthographicSize += zoomSpeed * Time.deltaTime;
			cameraMoved = true;
		}
		
		
		Vector3 newPosition = myTransform.localPosition;
		if(Input.GetKey(KeyCode.LeftArrow)|| Input.GetKey(KeyCode.A))
		{
			newPosition.x +=dragSpeed*Time.deltaTime;
			cameraMoved = true;
		}
		if(Input.GetKey(KeyCode.RightArrow) || Input.GetKey(KeyCode.D))
		{
			newPosition.x -=dragSpeed*Time.deltaTime;
			cameraMoved = true;
		}
		
		if(Input.GetKey(KeyCode.UpArrow) || Input.GetKey(KeyCode.W))
		{
			newPosition.y +=dragSpeed*Time.deltaTime;
			cameraMoved = true;
		}
		if(Input.GetKey(KeyCode.DownArrow) || Input.GetKey(KeyCode.S))
		{
			newPosition.y -=dragSpeed*Time.deltaTime;
			cameraMoved = true;
		}
		
		myTransform.localPosition = newPosition;

		if(cameraMoved){
			if(!getIsCameraMoving()){
				lastCameraMoveStartTime = Time.time;
			}
		}else{
			lastCameraMoveStartTime = 0f;
		}
	}
	
	protected void Update()
	{
		if(isAutoZoomingOut)
		{
			// At speed 3 and 60 fps each frame closes about 5% of the gap, so the 1-unit threshold
			// below is what ends it.
			myCamera.orthographicSize = Mathf.Lerp(myCamera.orthographicSize, maximumZoomOutSize, autoZoomOutSpeed*Time.deltaTime);
			myTransform.localPosition = Vector3.Lerp(myTransform.localPosition, startPosition, autoZoomOutSpeed*Time.deltaTime);
			if(Mathf.Abs(myCamera.orthographicSize - maximumZoomOutSize) < 1.0f)
			{
				myCamera.orthographicSize = maximumZoomOutSize;
				myTransform.localPosition = startPosition;
				isAutoZoomingOut = false;
			}
		}
		else if(HUDBase.Instance == null || ((HUDBase.Instance.canScrollCamera && GUIController.Instance != null && GUIController.Instance.IsActive && PopupManager.Instance != null && !PopupManager.Instance.HasPopups()) || allowScrollingOverride))
		{
			// Reached only when there is no HUD, or the HUD allows scrolling with an active GUI
			// and no popups, or the override is set.
			if(canScrollCamera)
			{
				// This must run first so activeTouches reflects this frame's began and ended
				// touches before choosing slide or pinch.
				updateTouches();
				
				//sliding single fingler drag
				if(activeTouches.Count == 1 && !wasZooming){
					handleTouchSliding();
				}else if(activeTouches.Count == 0){
					handleSlidingMomentum();
				}
				
				//zooming - pinching
				if(activeTouches.Count == 2){
					// Three or more touches neither slide nor zoom.
					handleTouchZooming();
				}
				
				//For clearing out the second zoom in/zoom out tutorial steps
				if(TutorialManager.Instance.CurrentTutorialStep == TutorialStep.SecondZoomIn)
				{
					if(GetOrthoSize() <= 280.0f)
					{
						TutorialManager.Instance.OnClearTutorial();
					}
				}
				if(TutorialManager.Instance.CurrentTutorialStep == TutorialStep.SecondZoomOut)
				{
					if(GetOrthoSize() >= 300.0f)
					{
						TutorialManager.Instance.OnClearTutorial();
					}
				}
			}
			else
			{
				lastCameraMoveStartTime = 0f;
			}
		}
		else
		{
			lastCameraMoveStartTime = 0f;
		}
	}
	
	// when a single finger is used we want to do a 1d sildeshow with it
	protected virtual void handleTouchSliding()
	{
		if(!getIsCameraMoving())
		{
			lastCameraMoveStartTime = Time.time;
		}
		
		// Every step in these handlers uses Time.fixedDeltaTime, a constant, rather than the frame
		// time.
		slidingMovementTime+=Time.fixedDeltaTime;
		
		// World units per reference pixel. At size 192 with a maximum of 384 this is 0.5, so
		// content stays under the finger at any zoom.
		float snapSizeMultiplier = myCamera.orthographicSize/(maximumZoomOutSize*1.0f);
		
		Touch activeTouch = new Touch();
		bool foundTouch = false;
		// The last non-zooming tracked touch wins. Fingers marked for zooming stay marked after
		// the other one lifts, so after a pinch no touch is found.
		foreach(Touch t in Input.touches)
		{
			if(activeTouches.ContainsKey(t.fingerId))
			{
				if(!activeTouches[t.fingerId].isUsedForZooming)
				{
					activeTouch = t;
					foundTouch = true;
				}
			}
		}
		
		if(!foundTouch)
		{
			framesBeforeNextSlide = FRAMES_TO_WAIT_BETWEEN_SLIDES;
		}
		else
		{
			// While waiting, the reference position is reset so the velocity sample is a zero
			// delta instead of a jump from a stale position.
			if(framesBeforeNextSlide > 0)
			{
				oldSlidingTouchPosition.x = activeTouch.position.x;
				oldSlidingTouchPosition.y = activeTouch.position.y;
				scrollMomentum = Vector3.zero;
				framesBeforeNextSlide--;
			}
			
			Vector2 startPos = activeTouches[activeTouch.fingerId].startPosition; //cache the start finger location
			Vector3 constZero = activeTouches[activeTouch.fingerId].startCameraPos; 			//cache the positition that the camera started the fingler at
			
			Vector3 newP = myTransform.localPosition;
			
			//update the new position
			newP.x = Mathf.Min(Mathf.Max( (constZero.x + (activeTouch.position.x - startPos.x)*deviceMultiplier*snapSizeMultiplier), maxRightOffset-horizontalMaxDistance), maxLeftOffset+horizontalMaxDistance);//setting constrained position x
			newP.y = Mathf.Min(Mathf.Max( (constZero.y - (activeTouch.position.y - startPos.y)*deviceMultiplier*snapSizeMultiplier), maxDownOffset-verticalMaxDistance), maxUpOffset+verticalMaxDistance);			//setting constrained position y
			
			targetPosition = newP;	//save the targeted position for when the user is done sliding
			
			
			//lerp to the actual target position in case the camera is spasing out
			myTransform.localPosition = Vector3.Lerp(myTransform.localPosition,targetPosition,Time.fixedDeltaTime*SLIDE_LERP_AMOUNT);
			
			
			//save the velocity in screen widths per second (hence the multiplication by deviceMultiplier)
			if(scrollMomentum.x < 0.01f && scrollMomentum.x > -0.01f && scrollMomentum.y < 0.01f && scrollMomentum.y > -0.01f)
			{
				scrollMomentum.x = ((activeTouch.position.x - oldSlidingTouchPosition.x)/Time.fixedDeltaTime);
				scrollMomentum.y = ((activeTouch.position.y - oldSlidingTouchPosition.y)/Time.fixedDeltaTime);
			}
			else
			{
				// When the finger keeps its direction, the new sample is blended in as 0.7*old +
				// 0.3*new. For example, 1000 px/s followed by a 500 px/s sample gives 850. The 0.7
				// literal and SCROLL_MOMENTUM_ALPHA only sum to 1 together, so change both. A
				// reversal takes the raw sample at once.
				if((scrollMomentum.x < 0 && (activeTouch.position.x - oldSlidingTouchPosition.x) < 0) || (scrollMomentum.x > 0 && (activeTouch.position.x - oldSlidingTouchPosition.x) > 0))
				{
					scrollMomentum.x = scrollMomentum.x*(0.7f) +(SCROLL_MOMENTUM_ALPHA*((activeTouch.position.x - oldSlidingTouchPosition.x)/Time.fixedDeltaTime));
				}
				else
				{
					scrollMomentum.x = ((activeTouch.position.x - oldSlidingTouchPosition.x)/Time.fixedDeltaTime);
				}
				
				if((scrollMomentum.y < 0 && (activeTouch.position.y - oldSlidingTouchPosition.y) < 0) || (scrollMomentum.y > 0 && (activeTouch.position.y - oldSlidingTouchPosition.y) > 0))
				{
					scrollMomentum.y = scrollMomentum.y*(0.7f) +(SCROLL_MOMENTUM_ALPHA*((activeTouch.position.y - oldSlidingTouchPosition.y)/Time.fixedDeltaTime));
				}
				else
				{
					scrollMomentum.y = ((activeTouch.position.y - oldSlidingTouchPosition.y)/Time.fixedDeltaTime);
				}
			}
			
			oldSlidingTouchPosition.x = activeTouch.position.x;
			oldSlidingTouchPosition.y = activeTouch.position.y;
		}
	}
	
	/// <summary>
	/// This runs only with no fingers down. Friction is 8*v*dt with a floor of 10*dt, so fast
	/// flings decay exponentially and slow ones stop linearly. At a 0.02 s step, 1000 px/s loses
	/// 160, while 1 px/s would lose 0.16 and is raised to 0.2.
	/// </summary>
	protected virtual void handleSlidingMomentum()
	{
		//not enough momentum, all done
		if(scrollMomentum.x < 0.01f && scrollMomentum.x > -0.1f && scrollMomentum.y < 0.01f && scrollMomentum.y > -0.01f)
		{
			// This is the only place wasZooming clears, so a finger left from a pinch cannot slide
			// until momentum has died with all fingers up.
			slidingMovementTime = 0.0f;
			scrollMomentum.x = 0.0f;
			scrollMomentum.y = 0.0f;
			wasZooming = false;
			
			framesBeforeNextSlide = FRAMES_TO_WAIT_BETWEEN_SLIDES;
			return;
		}
		
		float snapSizeMultiplier = myCamera.orthographicSize/(maximumZoomOutSize*1.0f);
	
		Vector3 newP = myTransform.localPosition;
		
		//reduce the momentum, friction(sorta)
		float momentumLoss = scrollMomentum.x*FRICTION_COEFFECIENT*Time.fixedDeltaTime;
		if (Mathf.Abs (momentumLoss) < MINIMUM_FRICTION_PER_SECOND*Time.fixedDeltaTime) {
			if(momentumLoss<0.0f){
				momentumLoss = -MINIMUM_FRICTION_PER_SECOND*Time.fixedDeltaTime;
			}else{
				momentumLoss = MINIMUM_FRICTION_PER_SECOND*Time.fixedDeltaTime;
			}
		}
		
		// A step never passes through zero; a loss larger than the remaining speed stops that
		// axis.
		if(Mathf.Abs(momentumLoss) > Mathf.Abs(scrollMomentum.x) ){
			scrollMomentum.x = 0;
		}else{
			scrollMomentum.x-=momentumLoss;
		}
		
		
		momentumLoss = scrollMomentum.y*FRICTION_COEFFECIENT*Time.fixedDeltaTime;
		if(Mathf.Abs (momentumLoss) < MINIMUM_FRICTION_PER_SECOND*Time.fixedDeltaTime){
			if(momentumLoss<0.0f){
				momentumLoss = -MINIMUM_FRICTION_PER_SECOND*Time.fixedDeltaTime;
			}else{
				momentumLoss = MINIMUM_FRICTION_PER_SECOND*Time.fixedDeltaTime;
			}
		}
		
		if(Mathf.Abs(momentumLoss) > Mathf.Abs(scrollMomentum.y)){
			scrollMomentum.y = 0;
		}else{
			scrollMomentum.y-=momentumLoss;
		}
		
		
		newP.x = myTransform.localPosition.x + (scrollMomentum.x * Time.fixedDeltaTime)*deviceMultiplier*snapSizeMultiplier;
		newP.y = myTransform.localPosition.y - (scrollMomentum.y * Time.fixedDeltaTime)*deviceMultiplier*snapSizeMultiplier;
		// Hitting an overshoot limit stops momentum on that axis only.
		if(newP.x < maxRightOffset - horizontalMaxDistance)
		{
			newP.x = maxRightOffset - horizontalMaxDistance;
			scrollMomentum.x = 0.0f;
		}
		
		if(newP.x > maxLeftOffset + horizontalMaxDistance)
		{
			newP.x = maxLeftOffset + horizontalMaxDistance;
			scrollMomentum.x = 0.0f;
		}
		
		if(newP.y < maxDownOffset - verticalMaxDistance)
		{
			newP.y = maxDownOffset - verticalMaxDistance;
			scrollMomentum.y = 0.0f;
		}
		
		if(newP.y > maxUpOffset + verticalMaxDistance)
		{
			newP.y = maxUpOffset + verticalMaxDistance;
			scrollMomentum.y = 0.0f;
		}
		
		myTransform.localPosition = newP;	
		
	}
	
	protected virtual void handleTouchZooming()
	{
		if(!getIsCameraMoving())
		{
			lastCameraMoveStartTime = Time.time;
		}
		
		wasZooming = true;
		
		scrollMomentum = Vector3.zero; //stop all momentum from a drag
		framesBeforeNextSlide = FRAMES_TO_WAIT_BETWEEN_SLIDES;	//when we finish zooming we want to wait one frame before doing the next drag
		
		Vector3 oldCameraPos = myTransform.localPosition;
		
		float snapSizeMultiplier = myCamera.orthographicSize/(maximumZoomOutSize*1.0f);
		
		
		//we know we only have 2 fingers zooming so:
		Touch[] activeZoomTouches = new Touch[2];
		Vector2[] startPositions = new Vector2[2];
		Vector3[] startCameraPositions = new Vector3[2];
		int numTouches = 0;
		// At most two matches are possible, since activeTouches holds exactly two unique finger
		// ids when this runs.
		foreach(Touch t in Input.touches)
		{
			if(activeTouches.ContainsKey(t.fingerId))
			{
				startCameraPositions[numTouches] = activeTouches[t.fingerId].startCameraPos;
				startPositions[numTouches] = activeTouches[t.fingerId].startPosition;
				activeZoomTouches[numTouches++] = t;
			}
		}
		
		if(numTouches == 2)
		{	
			float currentDist = Vector2.Distance(activeZoomTouches[0].position, activeZoomTouches[1].position);
			// The finger distance is smoothed so pinch steps ease in.
			currentDistance = Mathf.Lerp(currentDistance, currentDist, ZOOM_LERP_AMOUNT*Time.fixedDeltaTime);
			
			
			Vector2 midPointCurrent = (activeZoomTouches[0].position+activeZoomTouches[1].position)*0.5f;
			
			Vector3 car1 = Vector3.zero;
			// Each finger's pan since the zoom started. The camera centre becomes their average
			// plus the accumulated zoom offset.
			car1.x = startZoomPoint.x + (activeZoomTouches[0].position.x - startPositions[0].x)*deviceMultiplier*snapSizeMultiplier;
			car1.y = startZoomPoint.y - (activeZoomTouches[0].position.y - startPositions[0].y)*deviceMultiplier*snapSizeMultiplier;
			
			Vector3 car2 = Vector3.zero;
			car2.x = startZoomPoint.x + (activeZoomTouches[1].position.x - startPositions[1].x)*deviceMultiplier*snapSizeMultiplier;
			car2.y = startZoomPoint.y - (activeZoomTouches[1].position.y - startPositions[1].y)*deviceMultiplier*snapSizeMultiplier;
			
			
			Vector3 pos = myTransform.localPosition;
			pos.x = (car1.x+car2.x)*0.5f;
			pos.y = (car1.y+car2.y)*0.5f;
			pos.z = 0f;
			
			myTransform.localPosition = pos+currentZoomOffset;
			
			// The world point under the finger midpoint is sampled before and after resizing, and
			// the camera is shifted by the difference so that point stays under the fingers. The
			// shift is also added to currentZoomOffset, because the next frame recomputes the
			// position from startZoomPoint and would otherwise lose it.
			Vector3 oldPoint = myCamera.ScreenToWorldPoint(midPointCurrent);

			//update the zoom size
			float newSize = startOrthographicSize *(1.0f + (startDistance-currentDistance)*zoomSpeedMultiplier*(deviceMultiplier));
			myCamera.orthographicSize = newSize;
			
			//clamp to a zoom in limit
			if(myCamera.orthographicSize < zoomInHardCap)
			{
				myCamera.orthographicSize = zoomInHardCap;
			}
			
			//clamp to a zoom out hard-limit
			if(myCamera.orthographicSize > zoomOutHardCap)
			{
				myCamera.orthographicSize = zoomOutHardCap;
			}
			
			Vector3 newPoint = myCamera.ScreenToWorldPoint(midPointCurrent);
			
			currentZoomOffset -= (newPoint - oldPoint);
			myTransform.localPosition -= (newPoint - oldPoint);
			
			// Bounds are recomputed for the new size before clamping.
			UpdateOffsets();
			
			Vector3 newCamPosition = myTransform.localPosition;
			//constraint the position to the new size, we don't want to let the player see the background
			newCamPosition.x = Mathf.Min(Mathf.Max(newCamPosition.x, maxRightOffset-horizontalMaxDistance), maxLeftOffset+horizontalMaxDistance);
			newCamPosition.y = Mathf.Min(Mathf.Max(newCamPosition.y, maxDownOffset-verticalMaxDistance), maxUpOffset+verticalMaxDistance);

			//sorta lerp
			myTransform.localPosition = Vector3.Lerp(oldCameraPos,newCamPosition,ZOOM_LERP_AMOUNT*Time.fixedDeltaTime);	
			
		}
	}
	
	/// <summary>
	/// Touches that begin over the HUD are never tracked. Only Began and Ended change the set; any
	/// other touch stays until no touches remain.
	/// </summary>
	protected void updateTouches()
	{
		//lose all touches
		if(Input.touchCount == 0)
		{
			lastCameraMoveStartTime = 0f;
			activeTouches.Clear();
		}
		else
		{
			//look at new touch data
			foreach(Touch t in Input.touches)
			{
				if(t.phase == TouchPhase.Began)
				{
					//if nto hitting ui
					if(HUDBase.Instance == null || !HUDBase.Instance.IsHitting(t.position))
					{
						if(!activeTouches.ContainsKey(t.fingerId))
						{
							activeTouches.Add(t.fingerId, new TouchInfo(t.position, myTransform.localPosition));
							scrollMomentum = Vector3.zero;
							framesBeforeNextSlide = FRAMES_TO_WAIT_BETWEEN_SLIDES;
							
							//we are starting to zoom
							if(activeTouches.Count == 2)
							{
								// When a second finger lands, both tracked fingers are rebased to
								// their current positions and the current camera position, so the
								// pinch measures from this frame.
								Vector2[] startPositions = new Vector2[2];
								int num = 0;
								foreach(int touchID in activeTouches.Keys)
								{
									TouchInfo currentTouch = activeTouches[touchID];
									currentTouch.isUsedForZooming = true;
									currentTouch.startCameraPos = myTransform.localPosition;
									foreach(Touch currentT in Input.touches)
									{
										if(currentT.fingerId == touchID)
										{
											currentTouch.startPosition = currentT.position;
											break;
										}
									}
									startPositions[num] = currentTouch.startPosition;
									num++;
								}
								startZoomPoint = myTransform.localPosition;
								currentZoomOffset = Vector3.zero;
								
								startDistance = Vector2.Distance(startPositions[0], startPositions[1]);
								currentDistance = startDistance;
								startOrthographicSize = myCamera.orthographicSize;
							}
						}
					}
				}
				else if(t.phase == TouchPhase.Ended)
				{
					if(activeTouches.ContainsKey(t.fingerId))
					{
						activeTouches.Remove(t.fingerId);
					}
				}
			}
		}
	}
	
	// late update ensures that our camera is the last camera to do transformations, so nothing is
	// moved afterwards.
	protected void LateUpdate()
	{
		// Bounds are enforced only with no fingers down. While touching, drag and zoom clamp
		// themselves with the overshoot margins.
		if(activeTouches.Count == 0)
		{
			UpdateOffsets();
			clampCamera();
		}
		
		// z is pinned to the home z every frame because the zoom code sets z to 0.
		myCamera.transform.localPosition = new Vector3(myCamera.transform.localPosition.x, myCamera.transform.localPosition.y, startPosition.z);
	}
	
	/// <summary>
	/// Bounds keep the view inside the area seen at maximum zoom-out. At size 284 with a maximum of
	/// 384, the camera may move 100 up or down and 100*aspect sideways. A non-map HUD replaces the
	/// horizontal bounds, keeping the lower one at or below 0 and the upper one at or above 0.
	/// </summary>
	protected void UpdateOffsets() {
		float snapSizeMultiplier = myCamera.orthographicSize / maximumZoomOutSize;

		//allow the view to move up if the size changes
		maxUpOffset = (maximumZoomOutSize-myCamera.orthographicSize) + (extraSnapAmount*snapSizeMultiplier*deviceMultiplier);
		maxDownOffset = (-maximumZoomOutSize+myCamera.orthographicSize) - (extraSnapAmount*snapSizeMultiplier*deviceMultiplier);
		maxLeftOffset = ((maximumZoomOutSize-myCamera.orthographicSize)*myCamera.aspect)+(extraSnapAmount*snapSizeMultiplier*deviceMultiplier); 
		maxRightOffset = ((-maximumZoomOutSize+myCamera.orthographicSize)*myCamera.aspect)-(extraSnapAmount*snapSizeMultiplier*deviceMultiplier);
		
		if(HUDBase.Instance != null && !(HUDBase.Instance is MapHUD))
		{
			float edgeRight = HUDBase.Instance.GetHUDZoomEdgeRight();
			float cameraHalfWidth = myCamera.orthographicSize*myCamera.aspect;
			
			float cameraRightEdge = edgeRight + cameraHalfWidth;
			
			maxRightOffset = Mathf.Min(cameraRightEdge, 0.0f);
			
			float edgeLeft = HUDBase.Instance.GetHUDZoomEdgeLeft();
			float cameraLeftEdge = edgeLeft - cameraHalfWidth;
			
			maxLeftOffset = Mathf.Max(cameraLeftEdge, 0.0f);
		}
	}
	
	protected virtual void snapCamera()
	{
		float currentSize = myCamera.orthographicSize;
		if(myCamera.orthographicSize > maximumZoomOutSize)
		{
			myCamera.orthographicSize = Mathf.Lerp(myCamera.orthographicSize,maximumZoomOutSize,Time.deltaTime*snapSpeed);

			if(Mathf.Abs(myCamera.orthographicSize - maximumZoomOutSize) < 1.0f)
			{
				myCamera.orthographicSize = maximumZoomOutSize;
			}
			currentSize = maximumZoomOutSize;
		}
		
		//dont want to ever see the background
		Vector3 pos = myTransform.localPosition;
		float newDistanceUp = maximumZoomOutSize - currentSize;
		float newDistanceDown = -maximumZoomOutSize + currentSize;
		
		if(pos.y > newDistanceUp)
		{
			pos.y = Mathf.Lerp(pos.y,newDistanceUp,snapSpeed*Time.deltaTime);	
		}
		if(pos.y < newDistanceDown)
		{
			pos.y = Mathf.Lerp(pos.y,newDistanceDown,snapSpeed*Time.deltaTime);	
		}
		
		float newDistanceRight = (maximumZoomOutSize - currentSize)*myCamera.aspect;
		float newDistanceLeft = (-maximumZoomOutSize + currentSize)*myCamera.aspect;
		
		if(pos.x > newDistanceRight)
		{
			pos.x = Mathf.Lerp(pos.x,newDistanceRight,snapSpeed*Time.deltaTime);
		}
		if(pos.x < newDistanceLeft)
		{
			pos.x = Mathf.Lerp(pos.x,newDistanceLeft,snapSpeed*Time.deltaTime);
		}
		myTransform.localPosition = pos;
	}
	
	/// <summary>
	/// The zoom-in limit here is the soft maximumZoomInSize; the hard caps apply only during a
	/// pinch. Rubber-banding at factor 10 and 60 fps closes about 17% of the gap per frame.
	/// </summary>
	protected virtual void clampCamera()
	{
		float minimumSize = maximumZoomInSize;
		if(myCamera.orthographicSize > maximumZoomOutSize)
		{
			if(rubberBandZoomOut)
			{
				myCamera.orthographicSize = Mathf.Lerp(myCamera.orthographicSize,maximumZoomOutSize,Time.deltaTime * zoomFactor);
			}
			else
			{
				myCamera.orthographicSize = maximumZoomOutSize;
			}
		}
		else if( myCamera.orthographicSize < minimumSize)
		{
			if(rubberBandZoomIn)
			{
				myCamera.orthographicSize = Mathf.Lerp(myCamera.orthographicSize,minimumSize,Time.deltaTime * zoomFactor);
			}
			else
			{
				myCamera.orthographicSize = minimumSize;
			}
		}
		
		//dont want to ever see the background
		Vector3 pos = myTransform.localPosition;
		
		if(pos.y > maxUpOffset)
		{
			if(rubberBandTop)
			{
				pos.y = Mathf.Lerp(pos.y,maxUpOffset,Time.deltaTime*snapFactor);	
			}
			else
			{
				pos.y = maxUpOffset;
			}
		}
		if(pos.y < maxDownOffset)
		{
			if(rubberBandBottom)
			{
				pos.y = Mathf.Lerp(pos.y,maxDownOffset,Time.deltaTime * snapFactor);
			}
			else
			{
				pos.y = maxDownOffset;
			}
		}
		if(pos.x > maxLeftOffset)
		{
			if(rubberBandLeft)
			{
				pos.x = Mathf.Lerp(pos.x,maxLeftOffset,Time.deltaTime * snapFactor);
			}
			else
			{
				pos.x = maxLeftOffset;
			}
		}
		if(pos.x < maxRightOffset)
		{
			if(rubberBandRight)
			{
				pos.x = Mathf.Lerp(pos.x,maxRightOffset,Time.deltaTime * snapFactor);
			}
			else
			{
				pos.x = maxRightOffset;
			}
		}
		
		myTransform.localPosition = pos;
	}

	//Getters/setters
	public float GetOrthoSize()
	{
		if(myCamera != null)
		{
			return myCamera.orthographicSize;
		}
		
		// Used before Awake caches the camera; this matches only the default maximumZoomOutSize.
		return 384.0f;
	}

	public float GetMaxOrthoSize()
	{
		return maximumZoomOutSize;

	}
}
