/*
 * On Awake, turns each element so its local up axis points away from its parent's origin.
 */
using UnityEngine;

public class UIGuardianDecorationElement : MonoBehaviour {
    void Awake() {
        Vector3 position = transform.localPosition;
        float angle = Mathf.Atan2(position.y, position.x) * Mathf.Rad2Deg;
        transform.localRotation = Quaternion.AngleAxis(angle - 90f, Vector3.forward);
    }
}
