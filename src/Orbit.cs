/*
 * Each frame, turns this object around orbitTarget's position about the world z axis at
 * orbitPerSec times multiplier degrees per second.
 */
using UnityEngine;

public class Orbit : MonoBehaviour
{
    public Transform orbitTarget;
    public float orbitPerSec;
    public float multiplier = 1;

    void Update()
    {
        UpdateOrbit();
    }

    void UpdateOrbit()
    {
        // Scaling by deltaTime keeps speed frame-rate independent: orbitPerSec 90 with multiplier
        // 1 gives a quarter turn per second.
        var rotationThisFrame = orbitPerSec * Time.deltaTime * multiplier;
        transform.RotateAround(orbitTarget.position, Vector3.forward, rotationThisFrame);
    }
}
