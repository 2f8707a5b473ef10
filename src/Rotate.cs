/*
 * Spins the object about its local z axis by rotPerSec degrees per second times multiplier. It
 * either accumulates from the current angle each frame or, with fixToClockTime, sets an absolute
 * angle from real time since startup.
 */
using UnityEngine;

public class Rotate : MonoBehaviour
{
    public float rotPerSec;
    public bool fixToClockTime;

    public float multiplier = 1.0f;

    private void OnEnable()
    {
        // In clock mode, the correct angle is applied at once on enable, before the next Update.
        if (fixToClockTime)
        {
            UpdateRotation();
        }
    }

    void Update()
    {
        UpdateRotation();
    }

    private void UpdateRotation()
    {
        var smoothedRotation = transform.localRotation.eulerAngles.z;

        if (fixToClockTime)
        {
            // The angle comes from elapsed real time rather than the previous angle. For example,
            // 90 degrees per second at 2 seconds gives 180 degrees.
            smoothedRotation = rotPerSec * Time.realtimeSinceStartup * multiplier;
        }
        else
        {
            smoothedRotation += rotPerSec * Time.deltaTime * multiplier;
        }

        transform.localRotation = Quaternion.Euler(0.0f, 0.0f, smoothedRotation);
    }
}
