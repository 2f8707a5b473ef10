using UnityEngine;

/// <summary>
/// Sticks a gameobject to a corner in screenspace.
/// Useful for UI.
/// </summary>
public class StickToCorner : MonoBehaviour {
    public bool mainCamera;
    public Camera cam;
    public Vector3 posInScreenSpace;
    public bool zeroLocalZ;//set to 0 to prevent wrong sorting in 3d space.

    public bool onUpdate;

    private void MoveToCorner() {
        // Overwrites any assigned cam on every call.
        if (mainCamera) {
            cam = GameManager.instance.uiManager.worldCamera.cam;
        }

        // x and y are viewport fractions from 0 to 1, so (1,1) is top-right; z is the distance in
        // front of the camera.
        transform.position = cam.ViewportToWorldPoint(posInScreenSpace);

        if (zeroLocalZ) {
            transform.localPosition = transform.localPosition.WithZ(0);
        }
    }

    private void OnEnable() {
        MoveToCorner();
    }

    private void Update() {
        if (onUpdate) {
            MoveToCorner();
        }
    }
}
