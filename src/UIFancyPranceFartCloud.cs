/*
 * Runs one fart cloud: a set of orbiting, spinning fragments and a trail, rising from a start
 * point for a given duration while cycling through region configurations. Tapping the cloud before
 * it ends triggers an explosion aimed at a beast of the region shown at that moment.
 * StartFartCloud must be called first, because it spawns the fragments, starts three ManualTweens
 * and attaches their end handlers. Update advances those tweens and moves the cloud, and OnDestroy
 * removes the fragments, the identifier and any explosion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SVGImporter;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class UIFancyPranceFartCloud : MonoBehaviour
{
	/// <summary>
	/// Pairs a region element with the icon shown for it and with the fragment graphics used while
	/// that region is current.
	/// </summary>
	[Serializable]
	public struct RegionFartConfiguration
	{
		public BeastModel.Element element;
		public SVGAsset regionIdentifier;
		public List<SVGAsset> fartCloud;
	}
	
	public SVGImage _regionIdentifierPrefab;
	public UIFancyPranceFartFragment _fragmentPrefab;
	public int _numberOfParticles;
	public float _transitionTime;
	public float _fragmentFadeTime;
	public List<RegionFartConfiguration> _fartConfigurations;
	public TrailRenderer _fartTrail;
	public UIFancyPranceExplosion _positiveExplosionPrefab;
	public UIFancyPranceExplosion _negativeExplosionPrefab;
	public List<SoundEffectDefinition> _fartClips;
	public List<SoundEffectDefinition> _tapSuccessfulClips;
	public List<SoundEffectDefinition> _tapUnsuccessfulClips;
	
	[Header("Internal")]
	public SVGImage _regionIdentifier;
	public List<UIFancyPranceFartFragment> _fartFragments;
	public ManualTween _fartCloudTween;
	public ManualTween _fartFragmentTween;
	public ManualTween _fartFragmentChoiceTween;
	public RegionFartConfiguration _currentRegion;
	public UIFancyPranceExplosion _explosion;
	public UIBeast _fancyPrance;
	public BeastModel.Element _fancypranceRegion;
	public FancyPranceManager _fancyPranceManager; 

	public void StartFartCloud(UIManager uiManager, FancyPranceManager fancyPranceManager, UIBeast fancyPrance, BeastModel.Element fancyPranceRegion, Vector3 startPosition, float duration)
	{
		transform.position = startPosition;
		// Fragments are added and then read back at index i, which relies on _fartFragments being
		// empty before the call. Each random multiplier between -15 and 15 gives a fragment its
		// own orbit and spin speed, and the sign sets the direction.
		for (int i = 0; i < _numberOfParticles; ++i)
		{
			_fartFragments.Add(Instantiate(_fragmentPrefab, transform));
			Orbit orbit = _fartFragments[i].GetComponent<Orbit>();
			orbit.orbitTarget = transform;
			orbit.multiplier = Random.Range(-15f, 15f);
			Rotate rotate = _fartFragments[i].GetComponent<Rotate>();
			rotate.multiplier = Random.Range(-15f, 15f);
		}
		
		_regionIdentifier = Instantiate(_regionIdentifierPrefab, transform);
		
		// There are three clocks, each running from 0 to 1: the cloud's whole lifetime (duration),
		// the region switch interval (_transitionTime) and the fragment thinning interval
		// (_fragmentFadeTime).
		_fartCloudTween.Start(duration, 0f, 1f);
		_fartFragmentTween.Start(_transitionTime, 0f, 1f);
		_fartFragmentChoiceTween.Start(_fragmentFadeTime, 0f, 1f);
		
		_currentRegion = _fartConfigurations.PickRandom();
		_fancypranceRegion = fancyPranceRegion;
		_fancyPrance = fancyPrance;
		_fancyPranceManager = fancyPranceManager;
		// Each fragment is reset with one random graphic and then started with another. StartTween
		// only stores the second graphic and sets alpha to 1, so the renderer keeps showing the
		// first.
		_fartFragments.ForEach(particle => particle.ResetFragment(_currentRegion.fartCloud.PickRandom()));
		_fartFragments.ForEach(particle => particle.StartTween(uiManager, _currentRegion.fartCloud.PickRandom()));
		_regionIdentifier.vectorGraphics = _currentRegion.regionIdentifier;

		// When the lifetime ends, this handler runs once. It stops region switching and thinning,
		// fades every fragment over 0.25 s, zeroes the trail time and hides the region identifier.
		_fartCloudTween.onTweenEndOnce += () =>
		{
			_fartFragmentTween.Cancel(false);
			_fartFragmentChoiceTween.Cancel(false);
			_fartFragments.ForEach(particle => particle.FadeOut(0.25f, _currentRegion.fartCloud.PickRandom()));
			_fartTrail.time = 0f;
			_regionIdentifier.enabled = false;
		};

		// On every _transitionTime period the region changes to a random configuration other than
		// the current one. The tween then restarts, so switching repeats until it is cancelled.
		_fartFragmentTween.onTweenEnd += () =>
		{
			_currentRegion = _fartConfigurations.Except(new List<RegionFartConfiguration>()
			{
				_currentRegion
			}).PickRandom();
			_regionIdentifier.vectorGraphics = _currentRegion.regionIdentifier;
			_fartFragments.ForEach(particle => particle.OverwriteParticle(_currentRegion.fartCloud.PickRandom()));
			_fartFragmentTween.Start(_transitionTime, 0f, 1f);
		};
		
		// While more than 8 fragments are not fading, one random fragment fades over 0.5 s and the
		// timer restarts. Once 8 or fewer remain, the timer is not restarted and thinning stops.
		// For example, with 12 particles, 4 fade and 8 stay.
		_fartFragmentChoiceTween.onTweenEnd += () =>
		{
			IEnumerable<UIFancyPranceFartFragment> notFadingFragments = _fartFragments.Where(fragment => !fragment.Fading);
			if (notFadingFragments.Count() > 8)
			{
				UIFancyPranceFartFragment fragment = notFadingFragments.PickRandom();
				if (fragment != null)
				{
					fragment.FadeOut(0.5f, _currentRegion.fartCloud.PickRandom());
				}
				_fartFragmentChoiceTween.Start(_fragmentFadeTime, 0f, 1f);
			}
		};
		
		_fartTrail.Clear();
		_fartTrail.transform.localPosition = Vector3.zero.WithZ(5f);
		GameManager.instance.sfxManager.PlayEffect(_fartClips.PickRandom());
	}

	/// <summary>
	/// Only acts while the cloud is still alive. The target is a random selectable beast of the
	/// region shown at the tap, other than the prance itself. If that region matches the prance's
	/// region, a positive explosion and success sound play; otherwise a negative explosion and
	/// failure sound play.
	/// </summary>
	public void OnPressStopFart()
	{
		if (_fartCloudTween.running)
		{
			_fartCloudTween.Cancel(true);
			_regionIdentifier.gameObject.SetActive(false);
			Beast targetBeast = GameManager.instance.beastModel.GetSelectableBeasts().Where(beast => beast.element == _currentRegion.element && beast != _fancyPrance.beast).PickRandom();
			if (_currentRegion.element == _fancypranceRegion)
			{
				_explosion = Instantiate(_positiveExplosionPrefab, transform);
				GameManager.instance.sfxManager.PlayEffect(_tapSuccessfulClips.PickRandom());
			}
			else
			{
				_explosion = Instantiate(_negativeExplosionPrefab, transform);
				GameManager.instance.sfxManager.PlayEffect(_tapUnsuccessfulClips.PickRandom());
			}
			// The last argument is true exactly when the tapped region differs from the prance's
			// region.
			_explosion.Explode(_fancyPranceManager, GameManager.instance.uiManager.uiWorld.GetUIBeastForBeast(targetBeast), _currentRegion.element != _fancypranceRegion);
		}
	}

	public void StopFartPrematurely()
	{
		_fartCloudTween.Cancel(true);
		_fartTrail.Clear();
	}
	
	/// <summary>
	/// The minigame polls this method to wait until every cloud has finished.
	/// </summary>
	public bool Alive()
	{
		return _fartCloudTween.running;
	}
	
	private void Update()
	{
		if (_fartCloudTween.running)
		{
			// As the sample goes from 0 to 1, the trail texture offset scrolls from 1 to 0. Each
			// frame the cloud rises by 0.5 + sample × 2.5 units, so 0.5 at the start and 3 at the
			// end. It also sways sideways by sin(time) × a random 1–1.5, halved, which is at most
			// 0.75.
			float sample = _fartCloudTween.Update();
			_fartTrail.material.SetTextureOffset("_MainTex", Vector3.zero.WithX(1f - sample));
			
			float waggle = Mathf.Sin(Time.time * 1f) * Random.Range(1f, 1.5f) / 2f;
			transform.position += Vector3.zero.WithXY(waggle, 0.5f + sample * 2.5f);
		}

		if (_fartFragmentTween.running)
		{
			_fartFragmentTween.Update();
		}	
		
		if (_fartFragmentChoiceTween.running)
		{
			_fartFragmentChoiceTween.Update();
		}
	}

	private void OnDestroy()
	{
		// Fragments, the identifier and the explosion are destroyed along with the cloud. The
		// explosion is checked first because it exists only if the cloud was tapped.
		_fartFragments.ForEach(particle => Destroy(particle.gameObject));
		Destroy(_regionIdentifier.gameObject);
		
		if (_explosion != null)
		{
			Destroy(_explosion.gameObject);
		}
	}
}
