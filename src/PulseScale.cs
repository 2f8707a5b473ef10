/*
 * Pulses the local scale by adding a curve value, times amplitude, to the scale captured on
 * enable, and restores that scale on disable.
 */
using UnityEngine;

public class PulseScale : MonoBehaviour
{
    private Vector3 startScale;
    private float startTime;

    public float _amplitude = 1f;
    public float _phase;
    public float _period = 1f;
    public AnimationCurve _curve = new AnimationCurve(new Keyframe[]
    {
        new Keyframe(0f, 0f),
        new Keyframe(0.5f, 1f),
        new Keyframe(1f, 0f)
    });

    private void Reset()
    {
        // Loop wrapping makes the curve repeat past time 1.
        _curve.postWrapMode = WrapMode.Loop;
    }

    private void OnEnable()
    {
        startScale = this.transform.localScale;
        startTime = Time.time;
    }

    private void OnDisable()
    {
        this.transform.localScale = startScale;
    }

    void Update ()
    {
        // With the default curve, phase 0 and period 1, each axis grows by amplitude at 0.5
        // seconds. A period of 2 runs the curve twice as fast.
        this.transform.localScale = startScale + Vector3.one * _curve.Evaluate((Time.time - startTime + _phase) * _period) * _amplitude;  
	}
}
