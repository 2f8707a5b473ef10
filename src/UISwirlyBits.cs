/*
 * Controls a set of rotating bits. Accelerate ramps every Rotate multiplier from 1 to
 * _rotationMultiplier, Appear grows the XY scale from 0 to 1, and Reset puts scale and multipliers
 * back at 1.
 */
using UnityEngine;
using System.Collections.Generic;

public class UISwirlyBits : MonoBehaviour
{
	public List<Rotate> _rotatingBits;
	public ManualTween _appearTeeen;
	public ManualTween _accelerateTween;
	public float _rotationMultiplier;

	public void Show()
	{
		transform.SetXYScale(1f);
	}
	
	public void Hide()
	{
		transform.SetXYScale(0f);
	}
	
	public void Reset()
	{
		transform.SetXYScale(1f);
		_accelerateTween.Cancel(false);
		_appearTeeen.Cancel(false);
		foreach (Rotate body in _rotatingBits)
		{
			body.multiplier = 1f;
        }
	}
	
	public void Appear(float duration, BaseTween.OnTweenEnd onTweenEnd)
	{
		_appearTeeen.onTweenEndOnce += onTweenEnd;
		_appearTeeen.Start(duration, 0f, 1f, null);
	}

	public void Accelerate(float transitionDuration)
	{
		_accelerateTween.Start(transitionDuration, 1f, _rotationMultiplier, null);
    }

	private void Update()
	{
		// Each frame writes the same tween value into every bit, so all the bits speed up in step.
		if (_accelerateTween.running)
		{
			float accelerateValue = _accelerateTween.Update();
			foreach (Rotate body in _rotatingBits)
			{
				body.multiplier = accelerateValue;
			}
		}

		if (_appearTeeen.running)
		{
			transform.SetXYScale(_appearTeeen.Update());
		}
	}
}
