/*
 * Treats a chain of Bezier curves as one curve over t in [0, 1], giving each segment a share of t
 * proportional to its approximate length. The constructor measures and normalizes lengths once;
 * position and tangent queries then map global t to a segment and local t.
 */
using UnityEngine;
using System.Collections.Generic;

public class CompoundBezierCurve
{
    private readonly List<BezierCurve> _bezierCurves;
    private readonly List<float> _lengths; // Lengths of each curve normalized between [0.0f, 1.0f]

    public CompoundBezierCurve(List<BezierCurve> bezierCurves)
    {
        _bezierCurves = bezierCurves;
        _lengths = new List<float>(_bezierCurves.Count);

        float totalLength = 0.0f;
        for (int i = 0; i < _bezierCurves.Count; ++i)
        {
            float length = _bezierCurves[i].GetApproximateLength();
            _lengths.Add(length);
            totalLength += length;
        }

        for (int i = 0; i < _lengths.Count; ++i)
        {
            // Dividing by the sum makes the fractions add to 1; lengths 3 and 1 become 0.75 and
            // 0.25.
            _lengths[i] /= totalLength;
        }
    }

    public Vector3 GetPosition(float t)
    {
        BezierCurve bezierCurve = null;
        float internalT = 0.0f;
        GetBezierCurveAndInternalT(t, out bezierCurve, out internalT);

        return bezierCurve.GetPosition(internalT);
    }

    public Vector3 GetTangent(float t)
    {
        BezierCurve bezierCurve = null;
        float internalT = 0.0f;
        GetBezierCurveAndInternalT(t, out bezierCurve, out internalT);

        return bezierCurve.GetTangent(internalT);
    }

    private void GetBezierCurveAndInternalT(float t, out BezierCurve bezierCurve, out float internalT)
    {
        float length = 0.0f;

        for (int i = 0; i < _bezierCurves.Count; ++i)
        {
            length += _lengths[i];

            // With fractions 0.75 and 0.25, t = 0.9 passes segment 0 and lands in segment 1 with
            // local t (0.9 - 0.75) / 0.25 = 0.6.
            if (length > t)
            {
                float originalLength = length - _lengths[i];
                float remainder = t - originalLength;
                float newT = remainder / _lengths[i];

                bezierCurve = _bezierCurves[i];
                internalT = newT;
                return;
            }
        }

        // Reached when t is at or beyond the accumulated total, so t >= 1 maps to the last curve's
        // end.
        bezierCurve = _bezierCurves[_bezierCurves.Count - 1];
        internalT = 1.0f;
    }
}
