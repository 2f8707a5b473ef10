/*
 * Describes an arc from the origin to _delta that bulges by _height, giving position, tangent and
 * facing rotation for a parameter t where 0 is the start and 1 the end.
 */
using UnityEngine;

public class ParabolicCurve
{
    private Vector2 _delta;
    private float _height;

    public ParabolicCurve(Vector2 delta, float height)
    {
        _delta = delta;
        _height = height;
    }

    public Vector2 GetPosition(float t)
    {
        float x = _delta.x * t;
        // The term 4h·t(1-t) is 0 at both ends and peaks at h when t is 0.5: delta (10,0), height
        // 2 gives (5,2) at the midpoint.
        float y = _delta.y * t + 4 * _height * t * (1 - t);
        return new Vector2(x, y);
    }

    public Vector2 GetTangent(float t)
    {
        float x = _delta.x;
        // Derivative of GetPosition with respect to t; the vertical lift term 4h(1-2t) is positive
        // before the midpoint, zero at it and negative after.
        float y = _delta.y + 4 * _height * (1 - 2 * t);
        return new Vector2(x, y);
    }

    public Quaternion GetRotation(float t)
    {
        Vector2 tangent = GetTangent(t);
        float angleDeg = Mathf.Atan2(tangent.y, tangent.x) * Mathf.Rad2Deg;
        // Adds 90 degrees about z to the tangent angle, so a tangent of (1,0) yields a 90 degree
        // rotation.
        return Quaternion.Euler(90 * Vector3.forward + angleDeg * Vector3.forward);
    }
}
