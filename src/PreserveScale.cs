/*
 * Sets this object's local scale to scale divided by the parent's local scale, per axis, whenever
 * the parent's scale changes, so the two cancel out.
 */
using UnityEngine;

public class PreserveScale : MonoBehaviour
{
    private Vector3 prevParentScale;
    public float scale = 1f;

    private void OnEnable()
    {
        prevParentScale = this.transform.parent.localScale;
    }

    void LateUpdate()
    {
        if (prevParentScale != this.transform.parent.localScale)
        {
            Vector3 localScale = new Vector3(scale / this.transform.parent.localScale.x, scale / this.transform.parent.localScale.y, scale / this.transform.parent.localScale.z);
            // A zero parent axis gives an infinite result, which is skipped, though the parent's
            // scale is still recorded as seen.
            if (!(float.IsInfinity(localScale.x) || float.IsInfinity(localScale.y) || float.IsInfinity(localScale.z)))
            {
                this.transform.localScale = localScale;
            }
            prevParentScale = this.transform.parent.localScale;
        }
    }
}
