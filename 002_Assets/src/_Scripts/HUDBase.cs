/*
 * Abstract base for HUDs: the most recently awakened one is available as a static Instance. It
 * caches the camera tagged "HUDCamera", ray-tests screen points against that camera's layers, and
 * reports the x positions of optional zoom boundaries.
 */
using UnityEngine;

public abstract class HUDBase : MonoBehaviour
{
    /// <summary>
    /// Each Awake overwrites it, so the HUD that woke last wins.
    /// </summary>
    private static HUDBase instance = null;

    public static HUDBase Instance
    {
        get { return instance; }
    }

    private Camera hudCamera = null;
    public Camera HUDCamera
    {
        get
        {
            // Looks the camera up again by tag whenever the cache is null, which includes a
            // destroyed camera.
            if (hudCamera == null)
            {
                GameObject tag = GameObject.FindGameObjectWithTag("HUDCamera");
                if (tag != null)
                {
                    hudCamera = tag.camera;
                }
            }
            return hudCamera;
        }
    }

    protected virtual void Awake()
    {
        instance = this;
        // Assumes an object tagged "HUDCamera" exists; if none does, FindGameObjectWithTag returns
        // null and this line throws.
        hudCamera = GameObject.FindGameObjectWithTag("HUDCamera").camera;
    }

    /// <summary>
    /// Casts up to 10000 units against only the HUD camera's culling-mask layers; it uses the field
    /// cached in Awake, not the lazy property.
    /// </summary>
    public bool IsHitting(Vector2 touchPosition)
    {
        Ray ray = hudCamera.ScreenPointToRay(touchPosition);
        RaycastHit hitInfo;

        Debug.Log(Physics.Raycast(ray.origin, ray.direction, out hitInfo, 10000, hudCamera.cullingMask));
        
        return Physics.Raycast(ray.origin, ray.direction, out hitInfo, 10000, hudCamera.cullingMask);
    }
    
    public Transform zoomBoundaryRight;
    public Transform zoomBoundaryLeft;


    public bool canScrollCamera = true;

    /// <summary>
    /// Returns 0 when no boundary is assigned; GetHUDZoomEdgeLeft does the same for its side.
    /// </summary>
    public float GetHUDZoomEdgeRight()
    {
        if (zoomBoundaryRight == null)
        {
            return 0f;
        }
        return zoomBoundaryRight.position.x;
    }
    public float GetHUDZoomEdgeLeft()
    {
        if (zoomBoundaryLeft == null)
        {
            return 0f;
        }
        return zoomBoundaryLeft.position.x;
    }
}
