using UnityEngine;

/// <summary>
/// Turns the element so its local up axis points away from the parent origin.
/// </summary>
public class UIGuardianDecorationElement : MonoBehaviour {
    void Awake() {
        Vector3 vector3 = transform.localPosition;
        float num = Mathf.Atan2(vector3.y, vector3.x) * 57.29578f;
        // The -90 aligns the sprite's up axis, not its x axis, with the radial direction.
        Quaternion quaternion = Quaternion.AngleAxis(num - 90f, Vector3.forward);
        transform.localRotation = quaternion;
    }
}
