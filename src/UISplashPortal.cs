/*
 * Scales the portal's mask and decoration together from one tween. Appear grows them from zero,
 * Expand enlarges them from one to a given scale, and Adopt nests another background inside the
 * container.
 */
using System;
using UnityEngine;

public class UISplashPortal : MonoBehaviour 
{
	public Transform _mask;
	public Transform _decoration;
	public Transform _container;
	public ManualTween _expandTween;
	public ManualTween _appearTween;
	public float _appearDuration;

	public void Reset()
	{
		_mask.localScale = Vector3.one;
		_decoration.localScale = Vector3.one;
		_container.localScale = Vector3.one;
		_expandTween.Cancel(false);
	}
	
	/// <summary>
	/// Unlike Reset, this leaves the container's scale unchanged.
	/// </summary>
	public void Hide()
	{
		_mask.localScale = Vector3.zero;
		_decoration.localScale = Vector3.zero;
	}

	public void Appear()
	{
		_mask.localScale = Vector3.zero;
		_decoration.localScale = Vector3.zero;
		_expandTween.Start(_appearDuration, 0f, 1f, null);
	}

	public void Expand(float duration, float scale, BaseTween.OnTweenEnd onDoneTransitioning)
	{
		_expandTween.onTweenEndOnce += onDoneTransitioning;
		_expandTween.Start(duration, 1f, scale, null);
	}

	/// <summary>
	/// The mask is at unit scale while the background is reparented with its world placement kept,
	/// and the mask's previous scale is put back afterward.
	/// </summary>
	public void Adopt(UISplashGameTypeBackground background)
	{
		Vector3 originalMaskScale = _mask.localScale;
		_mask.localScale = Vector3.one;

		background.transform.SetParent(_container, true);
		
		_mask.localScale = originalMaskScale;
		
	}

	private void Start()
	{
		Reset();
	}

	private void Update()
	{
		if (_expandTween.running)
		{
			// Progress outbound portal
			float expandAlpha = _expandTween.Update(Time.time);
			_mask.localScale = new Vector3(expandAlpha, expandAlpha, 1f);
			_decoration.localScale = new Vector3(expandAlpha, expandAlpha, 1f);
		}
	}
}
