/*
 * Moves a transform along a compound Bézier flight path built from the given curves, and mirrors
 * the beast image stack so it faces the way it is travelling.
 */
using System.Collections.Generic;
using UnityEngine;

public class HotbellyFlyingHelper
{
	private readonly CompoundBezierCurve _curve;
	private readonly List<float> _lengths; 

	public HotbellyFlyingHelper(List<BezierCurve> curves)
	{
		_curve = new CompoundBezierCurve(curves);
	}

	public void MoveAlongFlightPath(Transform transform, BeastImageStack beastImageStack, float value)
	{
		Vector3 position = GetPosition(value);

		// The change in x is measured against the old position before the transform moves. For
		// example, a new x of 3 against an old x of 5 gives -2, so scale.x becomes -|scale.x| and
		// the image faces left.
		float xDelta = position.x - transform.position.x;
		
		Vector3 scale = beastImageStack.transform.localScale;
		scale.x = Mathf.Abs(scale.x) * (xDelta < 0 ? -1 : 1);
		beastImageStack.transform.localScale = scale;

		transform.position = position;
	}

	private Vector3 GetPosition(float value)
	{
		return _curve.GetPosition(value);
	}
}
