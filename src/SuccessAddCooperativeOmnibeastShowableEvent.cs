/*
 * Cooperative omnibeast placement reuses the ordinary star-by-star placement with an Awed guardian
 * reaction and replaces the per-star hook. Each arriving star swaps the beast's look to a random
 * definition of its region. The first arrival reveals the omnibeast marker, and the arrival whose
 * count equals pop restores the real definition.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class SuccessAddCooperativeOmnibeastShowableEvent : SuccessAddBeastShowableEvent
{
    private BeastDefinition _previousRandomBeastDefinition;
    private List<BeastModel.Element> _regions;
    private int _starCount;

    public SuccessAddCooperativeOmnibeastShowableEvent(UIBeast uiBeast, Beast beast) : base(uiBeast, beast)
    {
        _guardianReaction = GuardianReaction.Awed;
        _regions = new List<BeastModel.Element>
        {
            beast.definition.element
        };
    }

    protected override void OnStarArrival(UIManager uiManager)
    {
        // _starCount only grows. With pop 4, arrivals 1 to 3 show random looks and arrival 4 shows
        // the real one.
        _starCount++;
        bool firstStar = _starCount == 1;
        bool finalStar = _starCount == _beast.pop;
        if (firstStar)
        {
            _uiBeast.GetOmnibeastMarker().Show();
        }

        _uiBeast.SetDefinitionForOmnibeast(finalStar ? _beast.definition : PickNextBeast());
        // Same per-star score update as the base hook, but with the last flag set to true.
        uiManager.UpdateScoreDisplayAndBeastAndDecoration(1, _beast.element, _uiBeast, uiManager.T(0.3f), true, false, true);
    }

    /// <summary>
    /// Retries once when the pick repeats the previous one; a second match is kept.
    /// </summary>
    private BeastDefinition PickNextBeast()
    {
        var nextBeast = GameManager.instance.omnibeastManager.PickDefinitionForRegions(_regions);
        if (nextBeast == _previousRandomBeastDefinition)
        {
            nextBeast = GameManager.instance.omnibeastManager.PickDefinitionForRegions(_regions);
        }

        _previousRandomBeastDefinition = nextBeast;
        return nextBeast;
    }
}
