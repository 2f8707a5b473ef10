/*
 * Animates one source-to-destination pair of the redistribution miracle. PlayStarsMovingToPortal
 * turns the source beast into stars (from its bones when extinct), removes the beast and its
 * score, and flies the stars to the portal point. PlayStarsMovingFromPortal creates stars for the
 * destination, starts them at the portal point and flies them back, then after a timer shows the
 * destination beast and adds its score. Both find their new stars by the count added to the shared
 * star list.
 */
using System;
using UnityEngine;
using static BeastModel;

public class UISingleBeastRedistribution : MonoBehaviour
{
	public ManualTimer _inwardTimer;
	public ManualTimer _outwardTimer;

	public UIManager _uiManager;
	public SfxManager _sfxManager;
	public Beast _sourceBeast;
	public UIBeast _sourceUIBeast;
	public Beast _destinationBeast;
	public UIBeast _destinationUIBeast;
	public UIBeast _maybeReplacedUIBeast;

	public void Init(
		UIManager uiManager,
		SfxManager sfxManager,
		Beast sourceBeast,
		UIBeast sourceUIBeast,
		Beast destinationBeast,
		UIBeast destinationUIBeast,
		UIBeast maybeReplacedUIBeast
	)
	{
		_uiManager = uiManager;
		_sfxManager = sfxManager;
		_sourceBeast = sourceBeast;
		_sourceUIBeast = sourceUIBeast;
		_destinationBeast = destinationBeast;
		_destinationUIBeast = destinationUIBeast;
		_maybeReplacedUIBeast = maybeReplacedUIBeast;

		// Subscribes to UI cancel, and OnDestroy unsubscribes using the _uiManager set here.
		_uiManager.onCancelUI += OnCancelUI;

		// When a beast is being replaced, the destination takes its parent, local position and
		// sibling index, so it sits in the same slot.
		if (_maybeReplacedUIBeast != null)
		{
			_destinationUIBeast.transform.SetParent(_maybeReplacedUIBeast.transform.parent, false);
			_destinationUIBeast.transform.localPosition = _maybeReplacedUIBeast.transform.localPosition;
			_destinationUIBeast.transform.SetSiblingIndex(_maybeReplacedUIBeast.transform.GetSiblingIndex());
		}
	}

	public void PlayStarsMovingToPortal(Action onComplete)
	{
		// The star count before and after creation tells how many stars this call added, at
		// indices from startingStarsCount onward. For example, 12 before and 17 after means
		// indices 12 to 16.
		int startingStarsCount = _uiManager.uiWorld.stars.stars.Count;

		Vector3 sourcePosition = _sourceUIBeast.transform.position;
		if (_sourceBeast.extinct)
		{
			_uiManager.uiWorld.stars.CreateStarsFromBones(_sourceUIBeast.gameObject);
		}
		else
		{
			// Cursed status is read from _destinationBeast here. When it is set, the pop goes in
			// the last count argument instead of the second.
			bool isSourceBeastCursed = _destinationBeast.identity.cursed;
			_uiManager.uiWorld.stars.CreateStars(sourcePosition, isSourceBeastCursed ? 0 : _sourceBeast.pop, 0, isSourceBeastCursed ? _sourceBeast.pop : 0);
		}

		int finalStarsCount = _uiManager.uiWorld.stars.stars.Count;
		int nStars = finalStarsCount - startingStarsCount;

		// The source UI beast is removed and its pop is subtracted from its element's score as
		// soon as the stars exist, before they fly.
		_uiManager.uiWorld.RemoveBeast(_sourceUIBeast);
		_uiManager.UpdateScoreDisplay(-_sourceBeast.pop, _sourceBeast.element);

		Vector3 miracleOfRedistributionStarDestinationPosition = _uiManager.uiWorld.competitive.miracleOfRedistributionStarDestination.position;

		for (int i = 0; i < nStars; ++i)
		{
			Star star = _uiManager.uiWorld.stars.stars[i + startingStarsCount];
			if (_sourceBeast.extinct)
			{
				star.StealBone(false);
			}

			// Only the star at i == 0 gets the callback, so onComplete runs once per call. With
			// zero new stars it never runs.
			_uiManager.uiWorld.stars.TravelSingleStar(
				star,
				miracleOfRedistributionStarDestinationPosition,
				_uiManager.T(1f),
				0f,
				Star.TangentHintState.Null,
				0,
				false,
				false,
				i == 0 ? (Star s) =>
				{
					onComplete();
				} : null
			);
			// Each star fades out over the same 1-unit span as its flight.
			star.FadeOut(_uiManager.T(1f));
		}
	}

	public void PlayStarsMovingFromPortal(UIManager uiManager)
	{
		int startingStarsCount = uiManager.uiWorld.stars.stars.Count;
		
		// Extinct destinations are made extinct before stars are created from their bones.
		if (_destinationBeast.extinct)
		{
			_destinationUIBeast.MakeExtinct();
		}

		if (_destinationBeast.extinct)
		{
			uiManager.uiWorld.stars.CreateStarsFromBones(_destinationUIBeast.gameObject);
		}
		else
		{
			bool isDestinationBeastCursed = _destinationBeast.identity.cursed;
			uiManager.uiWorld.stars.CreateStars(_destinationUIBeast.transform.position, isDestinationBeastCursed ? 0 : _destinationBeast.pop, 0, isDestinationBeastCursed ? _destinationBeast.pop : 0);
		}

		int finalStarsCount = uiManager.uiWorld.stars.stars.Count;
		int nStars = finalStarsCount - startingStarsCount;

		Vector3 miracleOfRedistributionStarDestinationPosition = uiManager.uiWorld.competitive.miracleOfRedistributionStarDestination.position;

		for (int i = 0; i < nStars; ++i)
		{
			Star star = uiManager.uiWorld.stars.stars[i + startingStarsCount];
			Vector3 oldPosition = star.transform.position;

			if (_destinationBeast.extinct)
			{
				star.StealBone(false);
			}

			// Each star's created position becomes its flight target. The star first moves to the
			// portal point, keeping its own z, and fades in as it flies back.
			star.transform.position = miracleOfRedistributionStarDestinationPosition.WithZ(star.transform.position.z);
			star.FadeIn(uiManager.T(1f));

			// For an extinct destination, each star's bone is returned when that star arrives.
			uiManager.uiWorld.stars.TravelSingleStar(star, oldPosition, uiManager.T(1f), 0f, Star.TangentHintState.Null, 0, false, true, delegate (Star completedStar)
			{
				if (_destinationBeast.extinct)
				{
					completedStar.ReturnBone();
				}
			});
		}

		// Attached before the timer starts. After 1 unit, matching the flight time, the
		// destination shows its pop and that pop is added to its element's score.
		_outwardTimer.onTimerEndOnce += () =>
		{
			_sfxManager.PlayDefinitionWithName("ScoreIncrease");

			_destinationUIBeast.SetPop(_destinationBeast.pop, false, false, false);
			_destinationUIBeast.Show();
			uiManager.UpdateScoreDisplay(_destinationBeast.pop, _destinationBeast.element);
		};

		_outwardTimer.Start(uiManager.T(1f));
	}

	private void Update()
	{
		if (_outwardTimer.running)
		{
			_outwardTimer.Update();
		}

		if (_inwardTimer.running)
		{
			_inwardTimer.Update();
		}
	}

	/// <summary>
	/// A still-running outward timer is cancelled before the object goes away.
	/// </summary>
	private void OnDestroy()
	{
		if (_outwardTimer.running)
		{
			_outwardTimer.Cancel(true);
		}

		_uiManager.onCancelUI -= OnCancelUI;
	}

	void OnCancelUI()
	{
		_uiManager.ChangeDuration(_outwardTimer);
		_uiManager.ChangeDuration(_inwardTimer);
	}
}
