/*
 * Base for click-through cut scenes that own a camera. Awake turns off all other cameras it finds,
 * and CutSceneFinished runs an optional SendMessage callback, turns those cameras back on,
 * destroys the cut scene and frees unused assets. Subclasses implement BeginCutScene and use the
 * slot helpers to place characters.
 */
using UnityEngine;

public abstract class CutSceneBase : MonoBehaviour {

    protected const string MOUNT_LEFT_IN = "mountL_in";
    protected const string MOUNT_LEFT_OUT = "mountL_out";
    protected const string MOUNT_RIGHT_IN = "mountR_in";
    protected const string MOUNT_RIGHT_OUT = "mountR_out";

    protected Camera[] theCameras;

    protected bool hasCallBack = false;
    protected GameObject myTarget;
    protected string targetFunctionName;

    public virtual void Awake() {

        Camera localCam = transform.GetComponentInChildren<Camera>();
        // Camera.allCameras lists only enabled cameras, so only those are re-enabled when the cut
        // scene ends.
        theCameras = Camera.allCameras;
        foreach (Camera cam in theCameras) {
            if (cam != localCam) {
                cam.enabled = false;
            }
        }
    }

    public abstract void BeginCutScene();
    
    public void CutSceneFinished() {
        if (hasCallBack) {
            // The callback runs before the other cameras return and before this object is
            // destroyed.
            ExecuteCallBack();
        }

        foreach (Camera cam in theCameras) {
            cam.enabled = true;
        }

        Destroy(this.gameObject);
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
    }

    public void SetupCallBack(GameObject target, string functionName) {
        hasCallBack = true;
        myTarget = target;
        targetFunctionName = functionName;
    }

    protected virtual void ExecuteCallBack() {
        // RequireReceiver makes Unity log an error if no component on the target has a method with
        // that name.
        myTarget.SendMessage(targetFunctionName, SendMessageOptions.RequireReceiver);
    }

    /// <summary>
    /// Moves the object far out of view at local (10000, 10000, 10000) instead of destroying it, so
    /// it can still be placed again later.
    /// </summary>
    protected void Franoize(GameObject a) {
        a.transform.localPosition = new Vector3(10000, 10000, 10000);
    }

    protected void SetInSlot(GameObject parent, GameObject child) {
        child.transform.parent = parent.transform;
        child.transform.localPosition = Vector3.zero;
        child.transform.localEulerAngles = Vector3.zero;
    }
}
