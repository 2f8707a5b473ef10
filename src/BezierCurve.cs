using UnityEngine;
using System;

/// <summary>
/// This is a generic class for Bezier Curves in Unity.
/// </summary>
/// <remarks>
/// This is a generic class for Bezier Curves in Unity. Use this for 2D and 3D curves and manipulate the position of the curve 
/// runtime to change the curvature.
/// 
/// Start and End are positions for your transform,  startTangent and endTangent represent the handles of the curve
/// 
/// When you alter the curve at runtime you must call GenerateLUT and GenerateLengths to get the accurate curvature. 
/// (Call GenerateLUT to refine the curve representation for your runtime settings, 
/// GenerateLengths will allow you to work with distance / speed relationships since constant movement on a curve is not constant)
/// </remarks>

[Serializable]
public class BezierCurve  
{
	/// <summary>
	/// Clone another BezierCurve
	/// </summary>
	/// <param name="clone">The curve to clone.</param>
	public BezierCurve (BezierCurve clone)
	{
		// Copies only the four control points; points and lengths keep the fresh 100-entry arrays
		// from their initializers, so the clone's table is not shared with the original.
		this.start = clone.start;
		this.end = clone.end;
		this.startTangent = clone.startTangent;
		this.endTangent = clone.endTangent;
	}

	/// <summary>
	/// Default constructor, handles are set to start and end respectively (aka. straight line)
	/// </summary>
	public  BezierCurve(Vector3 start, Vector3 end)
	{
		this.start = start;
		this.end = end;
		// Placing each handle on its own endpoint makes the derivative zero at both ends, so the
		// curve is straight but speed along it is not uniform.
		this.startTangent = start;
		this.endTangent = end;
	}

	/// <summary>
	/// This constructor creates a curve from 2 positions and a common position for all tangents
	/// </summary>
	/// <param name="start">Position of the start of the curve.</param>
	/// <param name="end">Position of the end of the curve.</param>
	/// <param name="control">A common position for all tangents.</param>
	public  BezierCurve(Vector2 start, Vector2 end, Vector2 control)
	{
		// Vector2 arguments convert to Vector3 with z = 0, so this curve lies in the XY plane.
		this.start = start;
		this.end = end;
		this.startTangent = control;
		this.endTangent = control;
	}

	/// <summary>
	/// This constructor creates a curve from 2 positions and a common position for all tangents, all Vector3 for ease of use.
	/// </summary>
	/// <param name="start">Position of the start of the curve.</param>
	/// <param name="end">Position of the end of the curve.</param>
	/// <param name="control">A common position for all tangents.</param>
	public  BezierCurve(Vector3 start, Vector3 end, Vector3 control)
	{
		this.start = start;
		this.end = end;
		this.startTangent = control;
		this.endTangent = control;
	}

	/// <summary>
	/// Construction using 2D Vectors
	/// </summary>
	/// <param name="start">Position of the start of the curve.</param>
	/// <param name="end">Position of the end of the curve.</param>
	/// <param name="controlStart">Position of the tangent to the start</param>
	/// <param name="controlEnd">Position of the tangent to the end.</param>
	public  BezierCurve(Vector2 start, Vector2 end, Vector2 controlStart, Vector2 controlEnd)
	{
		this.start = start;
		this.end = end;
		this.startTangent = controlStart;
		this.endTangent = controlEnd;
	}

	/// <summary>
	/// Construction using three Vector3 
	/// </summary>
	/// <param name="start">Position of the start of the curve.</param>
	/// <param name="end">Position of the end of the curve.</param>
	/// <param name="controlStart">Position of the tangent to the start</param>
	/// <param name="controlEnd">Position of the tangent to the end.</param>
	public  BezierCurve(Vector3 start, Vector3 end, Vector3 controlStart, Vector3 controlEnd)
	{
		this.start = start;
		this.end = end;
		this.startTangent = controlStart;
		this.endTangent = controlEnd;
	}
	/// <summary>
	/// Beginning of the Bezier Curve.
	/// </summary>
	public Vector3 start;
	/// <summary>
	/// The end of the Bezier curve
	/// </summary>
	public Vector3 end;
	/// <summary>
	/// Handle of the Bezier Curve at the beginning.
	/// </summary>
	public Vector3 startTangent;
	/// <summary>
	/// Handle of the Bezier curve at the end.
	/// </summary>
	public Vector3 endTangent;
	/// <summary>
	///  Constant lookup table lenghts:
	/// Depending on runtime curve alteration you will need to call GenerateLUT to keep the curve accurate visually.
	/// </summary>
	private const int ptsToApproximate = 100;
	/// <summary>
	/// Array of positions to loop through on the curve
	/// </summary>
	public Vector3[] points = new Vector3[ptsToApproximate];
	/// <summary>
	/// Array of segment lengths between consecutive points along the curve
	/// </summary>
	public float[] lengths = new float[ptsToApproximate-1];

	/// <summary>
	/// This function needs to be called when changing the curvature of the curve at runtime
	/// </summary>
	void GenerateLUT() {
		// Samples t = i/100 for i = 0..99, so t never reaches 1 and the last point is
		// GetPosition(0.99), not end; the length from there to end is left out.
		points = new Vector3[ptsToApproximate];
		for (int i = 0; i < points.Length; i++)
            points[i] = GetPosition(i/(float)(ptsToApproximate));
	}
	/// <summary>
	/// This function needs to be called at runtime only if you are changing the 
	/// curvature of the curve at runtime
	/// </summary>
	void GenerateLengths()
	{

			// One fewer length than points: entry i is the distance from points[i] to points[i+1].
			lengths = new float[ptsToApproximate -1];
        for (int i = 0; i < (points.Length - 1); i++)
        {
            // Only x and y are used, so for a 3D curve the z change is ignored and the length is
            // that of the XY projection.
            float dx = points[i + 1].x - points[i].x;
            float dy = points[i + 1].y - points[i].y;
            lengths[i] = Mathf.Sqrt(dx * dx + dy * dy);
        }
		
	}

	/// <summary>
	/// For given value of t this function will return a point along the Bezier curve.
	/// </summary>
	public Vector3 GetPosition(float t)
	{
		// Horner form of the cubic Bernstein polynomial. At t = 0 it returns start and at t = 1
		// the brackets sum to end - start, so it returns end. Values of t outside 0..1 extrapolate
		// and are not clamped.
		return start + t*(3*( startTangent - start) + t*(3*(start + endTangent) -6*startTangent + t*(-start + 3*(startTangent - endTangent) + end)));
	}

	/// <summary>
	/// For given value of t this function will return the first derivative or 
	/// tangent from the point supplied on the curve.
	/// </summary>
	public Vector3 GetTangent(float t)
	{
		//First derivative
        return 3 * (startTangent - start) + t * (2) * (3 * (start + endTangent) - 6 * startTangent) + t * t * (3) * (-start + 3 * (startTangent - endTangent) + end);
	}

	/// <summary>
	/// For given value of t this function will return the current Rotation based on tangent on the curve.
	/// </summary>
	public Quaternion Get2DRotation(float t)
	{
		// When the handle sits on the endpoint (straight-line constructor) the tangent at t = 0 or
		// t = 1 is zero and Atan2(0, 0) gives 0, so the heading there is arbitrary.
		Vector3 tangent = GetTangent(t);
        float heading = Mathf.Atan2(tangent.y, tangent.x) * Mathf.Rad2Deg;
        // Adds 90 degrees so the object's up axis, rather than its right axis, points along the
        // tangent; a tangent of (1, 0) gives a Z rotation of 90.
        return Quaternion.Euler(Vector3.forward * (90 + heading));
    }

	 /// <summary>
	/// Aproximate length of entire curve
	/// </summary>
	public float GetApproximateLength()
	{
		float totalLength = 0.0f;

		// Order matters: the lengths are computed from the points, so the table must be rebuilt
		// first. Both arrays are reallocated on every call.
		GenerateLUT();
		GenerateLengths();
        foreach (var item in lengths)
        {
			totalLength+=item;
        }
        return totalLength;
	}
}
