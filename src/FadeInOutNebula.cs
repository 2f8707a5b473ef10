/*
 * Fades an SVGRenderer's alpha along a looping curve, each instance getting a random phase and
 * speed whenever it is enabled.
 */
using SVGImporter;
using UnityEngine;

public class FadeInOutNebula : MonoBehaviour
{
    SVGRenderer _r;

    SVGRenderer r
    {
        get
        {
            if(_r == null)
            {
                _r = GetComponent<SVGRenderer>();
            }

            return _r;
        }
    }

    public AnimationCurve curve;
    public float _speed;
    float _offset;

    public float _speedStart = 0.1f;
    public float _speedEnd = 0.6f;

    void OnEnable()
    {
        _offset = Random.Range(0f, 1f);
        _speed = Random.Range(_speedStart, _speedEnd);
    }

    void Update()
    {
        // Wrapping to 0–1 makes one loop last 1/_speed seconds, e.g. 2.5 s at speed 0.4.
        r.SetAlpha(curve.Evaluate((Time.time + _offset) * _speed % 1.0f));
    }
}
