/*
 * Drives a NavMeshAgent character from taps on the 3D scene. A small touch state machine separates
 * short taps from drags and multi-touch, and filters out taps that land on popups or GUI layers. A
 * tap that passes sets the agent's destination and plays a marker animation. Each frame the body
 * is tilted by linear interpolation against the character's x and z position, and run or idle
 * animations are chosen from the agent's velocity. While crossing off-mesh links the renderers are
 * hidden and speed is quadrupled.
 */
using UnityEngine;
using System.Collections;

public class Pathfinder : MonoBehaviour
{
    private NavMeshAgent agent;
    public Transform rotationPointZ;
    public Transform rotationPointX;
    public Animation actorAnims;
    private bool invis;
    public bool actorAnimsReady = true;
    public string idleAnimationName;

    public float minPointZ;
    public float maxPointZ;

    public float minZPointXAngle;
    public float maxZPointXAngle;


    public float minPointX;
    public float maxPointX;

    public float minXPointZAngle;
    public float maxXPointZAngle;

    /// <summary>
    /// Seconds the agent has moved slower than the threshold. Starting at infinity makes the actor
    /// idle until it first moves.
    /// </summary>
    private float blockedTime = float.PositiveInfinity;

    public Animation navPointAnimation;

    private Renderer[] myRenderers;
    
    /// <summary>
    /// NoTouch waits for one finger. OnTouch samples the start position on the next frame. HasTouch
    /// tracks the finger's movement. WaitForNoTouch ignores everything until all fingers lift.
    /// </summary>
    private enum TouchStates {NoTouch, OnTouch, HasTouch, WaitForNoTouch}
    private TouchStates touchState;
    private Vector3 lastTouchPosition;
    private float sumOfSquaredDistances;
    /// <summary>
    /// Total finger travel, in screen pixels, below which a release counts as a tap rather than a
    /// drag.
    /// </summary>
    private const float PRESS_HOLD_THRESHOLD = 20f;
    
    private bool touchHandlingActive = true;

    private void Awake()
    {
        agent = GetComponent<NavMeshAgent>();

        touchState = TouchStates.NoTouch;
        sumOfSquaredDistances = 0f;
        lastTouchPosition = Vector3.zero;
        
        if (string.IsNullOrEmpty(idleAnimationName))
        {
            idleAnimationName = "idle";
        }
    }

    private void Start()
    {
        StartCoroutine(IDelayDisable());
    }

    /// <summary>
    /// Waits one frame before hiding the marker, so it stays active through the first frame.
    /// </summary>
    private IEnumerator IDelayDisable()
    {
        yield return null;
        if (navPointAnimation != null)
        {
            navPointAnimation.gameObject.SetActiveRecursively(false);
        }
    }

    private void Update()
    {
        //if we were invis, become visible
        if ((!invis && agent.isOnOffMeshLink) || (invis && !agent.isOnOffMeshLink))
        {
            // Renderers are collected on the first link transition and reused after that.
            if (myRenderers == null)
            {
                myRenderers = transform.GetComponentsInChildren<Renderer>();
            }

            // Toggling rather than setting lets the same code hide the renderers on entering a
            // link and show them on leaving it.
            foreach (Renderer rend in myRenderers)
            {
                rend.enabled = !rend.enabled;
            }

            // The check runs before invis flips, so speed is quadrupled on entering a link and
            // divided back on leaving it.
            agent.speed = invis ? agent.speed / 4 : agent.speed * 4;
            invis = !invis;
        }

        //see if GUI is active
        if (!GUIController.Instance.IsActive)
        {
            // Rotation, touch handling and animation all pause while the GUI is inactive.
            // Off-mesh-link visibility above still runs.
            return;
        }

        #region 3d rotation code
        //rotate body
        float difference = (transform.position.z - this.minPointZ) / (this.maxPointZ - this.minPointZ);
        // Linear map from position to tilt angle. With minPointZ 0, maxPointZ 10, angles 0 to 20
        // and z 5, difference is 0.5 and the angle is 10.
        float angleBodyZ = ((this.maxZPointXAngle - this.minZPointXAngle) * difference) + this.minZPointXAngle;

        float myCosineZ = Mathf.Cos(Mathf.Deg2Rad*this.transform.localEulerAngles.y);
        float mySineZ = Mathf.Sin(Mathf.Deg2Rad*this.transform.localEulerAngles.y);
        rotationPointZ.localEulerAngles = new Vector3(angleBodyZ * myCosineZ *-1,
            this.rotationPointZ.localEulerAngles.y, 
            angleBodyZ * mySineZ * -1);

        // Same mapping along x. The result is split between the x and z axes by the character's
        // own yaw.
        float differenceX = (transform.position.x - this.minPointX) / (this.maxPointX - this.minPointX);
        float angleBodyX = ((this.maxXPointZAngle - this.minXPointZAngle) * differenceX) + this.minXPointZAngle;

        float mySineX = Mathf.Sin(Mathf.Deg2Rad*this.transform.localEulerAngles.y);
        float myCosineX = Mathf.Cos(Mathf.Deg2Rad*this.transform.localEulerAngles.y);
        rotationPointX.eulerAngles = new Vector3(angleBodyX * mySineX,
            this.rotationPointX.eulerAngles.y, 
            angleBodyX * myCosineX * -1);
        #endregion

        if (touchHandlingActive)
        {
            UpdateTouchState();
        }
        
        // Velocity squared below 0.1 counts as stalled time. Any faster movement resets the count
        // to zero.
        if (agent.velocity.sqrMagnitude < 0.1f) 
        {
            blockedTime += Time.deltaTime;
        } 
        else
        {
            blockedTime = 0f;
        }

        if (actorAnimsReady && actorAnims != null)
        {
            
            // Goes idle after 0.2 seconds stalled or within one unit beyond the stopping distance.
            // Resetting to infinity keeps the actor idle until it moves again.
            if (blockedTime > 0.2f || (Vector3.Distance (agent.destination, transform.position) <= agent.stoppingDistance + 1f ))
            {
                if (!actorAnims.IsPlaying(idleAnimationName))
                {
                    actorAnims.CrossFade(idleAnimationName);
                }
                blockedTime = float.PositiveInfinity;
            }
            else
            {
                if(!actorAnims.IsPlaying("run"))
                    actorAnims.CrossFade("run");
                // The run animation's speed scales with the fraction of maximum speed, so it plays
                // at half rate at half speed.
                actorAnims["run"].normalizedSpeed = Vector3.Magnitude(agent.velocity) / agent.speed;
            }
        }

    }

    private void UpdateTouchState()
    {
        int numTouches = GetNumTouches();

        switch (touchState)
        {
            // Only a single finger starts tracking. Two or more fingers never leave NoTouch.
            case TouchStates.NoTouch:
                if (numTouches == 1)
                {
                    touchState = TouchStates.OnTouch;
                }
                break;
            case TouchStates.OnTouch:
                // A second finger appearing before the first sample turns the gesture into one
                // that is ignored.
                if (numTouches == 1)
                {
                    this.lastTouchPosition = GetTouchPosition();
                    this.sumOfSquaredDistances = 0;
                    touchState = TouchStates.HasTouch;
                }
                else
                {
                    touchState = TouchStates.WaitForNoTouch;
                }
                break;
            case TouchStates.HasTouch:
                if (numTouches == 1)
                {
                    Vector3 thisTouchPosition = GetTouchPosition();
                    // Accumulates the straight-line movement between frames to build the total
                    // that is checked against the threshold.
                    sumOfSquaredDistances += Vector3.Distance(thisTouchPosition, lastTouchPosition);
                    lastTouchPosition = thisTouchPosition;
                }
                else if (numTouches == 0) // touch has ended
                {
                    // A tap is discarded if a popup was shown last frame or the HUD camera's ray
                    // hits a GUI-layer object. Only then does the main camera ray pick a world
                    // point.
                    if (sumOfSquaredDistances < PRESS_HOLD_THRESHOLD)
                    {
                        // if a popup is active, swallow this touch
                        if (PopupManager.Instance == null || !PopupManager.Instance.WasTherePopUpLastFrame())
                        {
                            // if the HUD is active AND hit something on its layer, swallow this touch
                            RaycastHit HUDrayTarget;
                            if (HUDBase.Instance.HUDCamera == null ||
                                !Physics.Raycast(HUDBase.Instance.HUDCamera.ScreenPointToRay(lastTouchPosition),
                                    out HUDrayTarget,
                                    HUDBase.Instance.HUDCamera.farClipPlane,
                                    HUDBase.Instance.HUDCamera.cullingMask & (int) GUIController.Instance.layerMask))
                            {
                                if (Camera.main != null)
                                {
                                    RaycastHit rayTarget;
                                    Ray ray = Camera.main.ScreenPointToRay(lastTouchPosition);
                                    // only place a marker on something that is not on the GUI layers
                                    if (Physics.Raycast(ray, out rayTarget) &&
                                        (1 << rayTarget.transform.gameObject.layer & (int) GUIController.Instance.layerMask) == 0)
                                    {
                                        PlaceNavMarkerAt(rayTarget.point);
                                    }
                                }
                            }
                        }
                    }

                    // Returns to NoTouch after any release, whether or not a marker was placed.
                    touchState = TouchStates.NoTouch;
                }
                else
                {
                    // A second finger during a drag cancels the gesture until all fingers lift.
                    touchState = TouchStates.WaitForNoTouch;
                }
                break;
            case TouchStates.WaitForNoTouch:
                if (numTouches == 0)
                {
                    touchState = TouchStates.NoTouch;
                }
                break;
        }
    }

    public void SetNavPointListener(GameObject listener)
    {
        navPointListener = listener;
    }

    public void SetTouchHandlingActive(bool active)
    {
        touchHandlingActive = active;
    }

    private GameObject navPointListener;

    private const float NAV_DECAL_HEIGHT = 50f;
    
    /// <summary>
    /// Also callable from outside to move the agent without a tap. The animation can be skipped
    /// when no visible marker is wanted.
    /// </summary>
    public void PlaceNavMarkerAt(Vector3 worldPoint, bool doNavPointAnimation = true)
    {
        // The destination and the listener message use the hit point's real height. Only the
        // decal's copy is raised.
        agent.SetDestination(worldPoint);

        if (navPointListener != null)
        {
            navPointListener.SendMessage("OnPlaceNavPoint", worldPoint);
        }
        
        worldPoint.y = NAV_DECAL_HEIGHT;

        if (doNavPointAnimation)
        {
            navPointAnimation.gameObject.SetActiveRecursively(true);
            navPointAnimation.gameObject.transform.position = worldPoint;
            navPointAnimation.Stop();
            // Sampling frame zero after Stop rewinds the marker so each placement replays the
            // animation from its start.
            navPointAnimation.gameObject.SampleAnimation(navPointAnimation.clip, 0f);
            navPointAnimation.Play();
        }
    }

    private static bool IsTouchDown()
    {
        return GetNumTouches() == 1;
    }

    private static int GetNumTouches()
    {
        return Input.touchCount;
    }

    private static Vector3 GetTouchPosition()
    {
        return Input.GetTouch(0).position;
    }
}
