/*
 * Keeps this camera's orthographic size and position matched to another camera every frame.
 */
using UnityEngine;

public class CopyCameraSettings: MonoBehaviour {
    
    public Camera cameraToCopy;

    private Transform cameraTransform;
    private Transform myTransform;
    private Camera myCamera;

    void Awake() {
        myTransform = transform;
        myCamera = camera;
        cameraTransform = cameraToCopy.transform;
    }

    /// <summary>
    /// LateUpdate copies values after other scripts have moved the source camera in Update.
    /// </summary>
    void LateUpdate() {
        myCamera.orthographicSize = cameraToCopy.orthographicSize;
        myTransform.position = cameraTransform.position;
    }
}
