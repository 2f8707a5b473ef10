/*
 * Spawns the fancy prance entrance, trail and minigame from prefabs and keeps a reference to each,
 * so they can be queried later and destroyed. Fart clouds are returned to the caller but not kept.
 * It also collects ElementIncrease records. AddBeastForBoost asks the beast to apply a boost, and
 * a record is appended only when that boost's completion callback runs. Callers read the records
 * with GetIncreases and reset them with ClearIncreases.
 */
using System.Collections.Generic;
using UnityEngine;

public class FancyPranceManager : MonoBehaviour
{
	public UIFancyPranceEntrance _fancyPranceEntrancePrefab;
	public UIFancyPranceFartCloud _fancyPranceFartPrefab;
	public ParticleSystem _fancyPranceTrailPrefab;
	public UIFancyPranceMinigame _fancyPranceMinigamePrefab;

	[Header("Internal")]
	public UIFancyPranceEntrance _fancyPranceEntrance;
	public ParticleSystem _fancyPranceTrail;
	public UIFancyPranceMinigame _fancyPranceMinigame;
	public List<ElementIncrease> _fartIncreases;
	
	public UIFancyPranceEntrance FancyPranceEntrance => _fancyPranceEntrance;
	public ParticleSystem FancyPranceTrail => _fancyPranceTrail;
	public UIFancyPranceMinigame FancyPranceMinigame => _fancyPranceMinigame;

	public UIFancyPranceEntrance CreateFancyPranceEntrance(Transform parent)
	{
		// Only the most recent instance is kept in the field. If this is called twice, the earlier
		// instance is no longer reachable through the matching Destroy method.
		_fancyPranceEntrance = Instantiate(_fancyPranceEntrancePrefab, parent);
		return _fancyPranceEntrance;
	}

	public UIFancyPranceFartCloud CreateFancyPranceFart(Transform parent, Vector3 worldPosition)
	{
		return Instantiate(_fancyPranceFartPrefab, parent);
	}
	
	public ParticleSystem CreateFancyPranceTrail(Transform parent)
	{
		_fancyPranceTrail = Instantiate(_fancyPranceTrailPrefab, parent);
		return _fancyPranceTrail;
	}
	
	public UIFancyPranceMinigame CreateFancyPranceMinigame(Transform parent)
	{
		_fancyPranceMinigame = Instantiate(_fancyPranceMinigamePrefab, parent);
		return _fancyPranceMinigame;
	}

	public bool HasUnplayedMinigame()
	{
		// Returns false both when no minigame was created and when it has already been played.
		// Unity's overloaded null check also treats an already destroyed minigame as absent.
		return _fancyPranceMinigame != null && !_fancyPranceMinigame.HasGameBeenPlayed();
	}

	public void AddBeastForBoost(CompetitivePlayer maybeCompetitivePlayer, int increase, BeastModel.ElementEffect element, int position, Beast beast, BeastModel.ElementEffect overriddenElement, int overriddenElementEffectValue)
	{
		// The record is built inside the completion callback, so it is added only after the beast
		// finishes its increase. With no competitive player, as when the explosion passes null,
		// the region falls back to Air. The increase value fills both amount arguments.
		beast.IncreaseDueToFancyPrance(increase, () =>
		{
			_fartIncreases.Add(new ElementIncrease(maybeCompetitivePlayer != null ? maybeCompetitivePlayer.region : BeastModel.Element.Air, beast.Clone(), GameManager.instance.uiManager.uiWorld.GetUIBeastForBeast(beast), element, increase, increase, position, overriddenElement, overriddenElementEffectValue));
		});
	}

	public List<ElementIncrease> GetIncreases()
	{
		// Returns the live list itself, not a copy. ClearIncreases therefore also empties any list
		// a caller is still holding.
		return _fartIncreases;
	}

	public void ClearIncreases()
	{
		_fartIncreases.Clear();
	}

	public void DestroyFancyPranceMinigame()
	{
		if (_fancyPranceMinigame != null)
			Destroy(_fancyPranceMinigame.gameObject);
	}

	public void DestroyFancyPranceTrail()
	{
		if (_fancyPranceTrail != null)
			Destroy(_fancyPranceTrail.gameObject);
	}

	public void DestroyFancyPranceEntrance()
	{
		if (_fancyPranceEntrance != null)
			Destroy(_fancyPranceEntrance.gameObject);
	}
}
