/*
 * Spawns a burst of cloud sprites and slash particles as children of this object, fades the clouds
 * in over a duration the caller gives, then fades clouds and particles out. StartDustCloud does
 * the spawning and starts _dustCloudTween. When that tween ends, a one-time handler starts
 * _dustCloudFadeTween and each particle's FadeOut. Update turns both tweens into cloud alpha, and
 * the spawned objects are destroyed together with this component.
 */
using System;
using System.Collections.Generic;
using SVGImporter;
using UnityEngine;

public class UIFightFightFightDustCloud : MonoBehaviour
{
	public UIFightFightFightSlash _slashPrefab;
	public GameObject _cloudPrefab;
	/// <summary>
	/// The number of instances spawned by each StartDustCloud call.
	/// </summary>
	public int _numberOfParticles;
	public int _numberOfClouds;
	[Header("Internal")]
	public List<UIFightFightFightSlash> _dustParticles = new List<UIFightFightFightSlash>();
	public List<SVGImage> _dustClouds = new List<SVGImage>();
	public ManualTween _dustCloudTween = new ManualTween(EasingEquations.BackEaseOut);
	public ManualTween _dustCloudFadeTween = new ManualTween(EasingEquations.BackEaseOut);

	public void StartDustCloud(UIManager uiManager, float duration)
	{
		for (int i = 0; i < _numberOfClouds; i++)
		{
			GameObject gameObject = Instantiate(_cloudPrefab, transform);
			_dustClouds.Add(gameObject.GetComponent<SVGImage>());
			// Each cloud's Orbit is aimed at this object.
			gameObject.GetComponent<Orbit>().orbitTarget = transform;
		}
		for (int i = 0; i < _numberOfParticles; i++)
		{
			_dustParticles.Add(Instantiate(_slashPrefab, transform));
		}
		_dustCloudTween.Start(duration);
		// Particles are reset before their tweens start, so each begins at the center with a fresh
		// random destination and sprite.
		_dustParticles.ForEach(delegate(UIFightFightFightSlash particle)
		{
			particle.ResetParticle();
		});
		_dustParticles.ForEach(delegate(UIFightFightFightSlash particle)
		{
			particle.StartTween(uiManager);
		});
		_dustClouds.ForEach(delegate(SVGImage cloud)
		{
			// Clouds are placed within 25 units of the center, at depth 10.
			Vector2 offset = UnityEngine.Random.insideUnitCircle * 25f;
			cloud.transform.localPosition = new Vector3(offset.x, offset.y, 10f);
			return;
		});
		_dustCloudTween.onTweenEndOnce += delegate
		{
			// The fade lasts 0.5 passed through the UI manager's T, the same for particles and
			// clouds.
			_dustCloudFadeTween.Start(uiManager.T(0.5f));
			_dustParticles.ForEach(delegate(UIFightFightFightSlash particle)
			{
				particle.FadeOut(uiManager.T(0.5f));
			});
		};
	}

	private void Start()
	{
		GameManager.instance.uiManager.onCancelUI += OnCancelUI;
	}

	private void Update()
	{
		if (_dustCloudTween.running)
		{
			float t = _dustCloudTween.Update();
			_dustClouds.ForEach(delegate(SVGImage cloud)
			{
				// Alpha rises ten times faster than the tween and reaches 1 at t = 0.1; for
				// example, t = 0.05 gives 0.5.
				cloud.SetAlpha(t * 10f);
			});
		}
		if (_dustCloudFadeTween.running)
		{
			float t = _dustCloudFadeTween.Update();
			_dustClouds.ForEach(delegate(SVGImage cloud)
			{
				cloud.SetAlpha(1f - t);
			});
		}
	}

	private void OnDestroy()
	{
		// Spawned particles and clouds are destroyed explicitly along with this component.
		_dustParticles.ForEach(delegate(UIFightFightFightSlash particle)
		{
			Destroy(particle.gameObject);
		});
		_dustClouds.ForEach(delegate(SVGImage cloud)
		{
			Destroy(cloud.gameObject);
		});
		if (GameManager.instance != null)
		{
			GameManager.instance.uiManager.onCancelUI -= OnCancelUI;
		}
	}

	private void OnCancelUI()
	{
		GameManager.instance.uiManager.ChangeDuration(_dustCloudTween);
		GameManager.instance.uiManager.ChangeDuration(_dustCloudFadeTween);
	}
}
