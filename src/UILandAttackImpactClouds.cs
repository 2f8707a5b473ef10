/*
 * Plays an impact cloud puff. Enabling it starts an expand tween, and the end of that tween
 * triggers Dissolve, which shrinks the clouds back. SetCloudPos maps the tween value onto each
 * cloud's staggered window to set its scale.
 */
using System.Collections.Generic;
using UnityEngine;
public class UILandAttackImpactClouds : MonoBehaviour
{
	public List<GameObject> _clouds;
	public ParticleSystem _particleSystem;
	public AnimationCurve _cloudScaleAnimationCurve;
	public float _cloudOverlapFactor;
	public float _maxCloudScale;
	public float _minCloudScale;
	public ManualTween _expandTween;
	public ManualTween _shrinkTween;
	public float _cloudExpandDuraton = 1f;
	public float _cloudShrinkDuraton = 1f;
	public void PlayBoulderImpact()
	{
		_particleSystem.Play();
	}
	public void Dissolve()
	{
		Logging.LogInfo("Dissolving cloud");
		_shrinkTween.Start(_cloudShrinkDuraton, 1f, 0f);
	}
	private void OnEnable()
	{
		Logging.LogInfo("Enabling cloud");
		_expandTween = new ManualTween();
		_expandTween.Start(_cloudExpandDuraton, 0f, 1f);
		// Dissolve is added as a once-only end handler, so shrinking follows expansion
		// automatically.
		_expandTween.onTweenEndOnce += Dissolve;
		foreach (GameObject cloud in _clouds)
		{
			// Each cloud gets a random rotation speed and direction.
			cloud.GetComponent<Rotate>().multiplier = Random.Range(-1f, 1f);
		}
		_particleSystem.Play();
		SetCloudPos(0f);
	}
	private void Update()
	{
		if (_expandTween.running)
		{
			SetCloudPos(_expandTween.Update());
		}
		if (_shrinkTween.running)
		{
			SetCloudPos(_shrinkTween.Update());
		}
	}
	private void SetCloudPos(float value)
	{
		for (int i = 0; i < _clouds.Count; i++)
		{
			// Cloud i grows inside the window [a, b]. With overlap 0 the windows are consecutive
			// slices; with overlap 1 they all span 0 to 1. With 2 clouds and overlap 0.5, the
			// windows are [0, 0.75] and [0.25, 1].
			float a = Mathf.Lerp((float)i / _clouds.Count, 0f, _cloudOverlapFactor);
			float b = Mathf.Lerp((float)(i + 1) / _clouds.Count, 1f, _cloudOverlapFactor);
			float x = Mathf.Clamp01((value - a) / (b - a));
			// _maxCloudScale is added on top of the minimum rather than acting as an upper bound.
			float scale = _minCloudScale + _cloudScaleAnimationCurve.Evaluate(x) * _maxCloudScale;
			_clouds[i].transform.SetScale(scale);
		}
	}
}
