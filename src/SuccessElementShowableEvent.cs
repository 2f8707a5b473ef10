/*
 * Animates element-based score changes. Stars are sized into positive and negative counts and
 * shown as a constellation, optionally with weather stars. The camera pans down, and guardians
 * react to who gained or lost. If the increases were overridden, the stars first fly to the
 * benefitting player's guardian and the increases are swapped for their overridden values. Every
 * star then travels to its beast, staggered by element grouping. Each arrival updates the score,
 * plays sounds and on the last star finishes the decoration. Finally the stars are cleared, an
 * optional tutorial pause is awaited, and the UI's element increase list is emptied.
 */
using static BeastModel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SuccessElementShowableEvent : BaseShowableEvent
{
    /// <summary>
    /// Not readonly because Play replaces it with the overridden increases; the grouping, star
    /// trips and tutorial call that follow read the replaced list.
    /// </summary>
    private List<ElementIncrease> _elementIncreases;
    private readonly bool _elementIncreaseOverridden;
    private readonly CompetitivePlayer _benefittingPlayer;
    
    public SuccessElementShowableEvent(List<ElementIncrease> elementIncreases, 
                                       bool elementIncreaseOverridden, 
                                       CompetitivePlayer benefittingPlayer)
    {
        _elementIncreases = elementIncreases;
        _elementIncreaseOverridden = elementIncreaseOverridden;
        _benefittingPlayer = benefittingPlayer;
    }

    public override IEnumerator Play(UIManager uiManager,
                                     SfxManager sfxManager,
                                     CompetitiveSoundtrackManager competitiveSoundtrackManager,
                                     DialogueManager dialogueManager,
                                     CompetitivePlayer currentPlayer,
                                     float guardianCutInDuration)
    {
        // With no increases, nothing is shown at all.
        if (!_elementIncreases.Any()) yield break;

        // The sums split the uncapped changes by sign: changes +3, -1 and +2 give positiveSum 5
        // and negativeSum 1.
        int positiveSum = _elementIncreases.Sum(ei => ei.uncappedChangeDueToElement > 0 ? ei.uncappedChangeDueToElement : 0);
        int negativeSum = _elementIncreases.Sum(ei => ei.uncappedChangeDueToElement < 0 ? -ei.uncappedChangeDueToElement : 0);

        if (_elementIncreaseOverridden)
        {
            // In the mixed case, where some effects were overridden and some were not, the stars
            // split evenly. With integer division, a positiveSum of 5 becomes 2 positive and 2
            // negative.
            if (_elementIncreases.Any(increase => increase.elementEffect != increase.overiddenElementEffect) &&
                _elementIncreases.Any(increase => increase.elementEffect == increase.overiddenElementEffect))
            {
                positiveSum /= 2;
                negativeSum = positiveSum;
            }
            else if (_elementIncreases.All(increase => increase.elementEffect == increase.overiddenElementEffect) ||
                _elementIncreases.All(increase => increase.elementEffect != increase.overiddenElementEffect))
            {
                if (_elementIncreases.All(increase => increase.elementEffect.AsElement() != currentPlayer.region))
                {
                    negativeSum += positiveSum;
                    positiveSum = 0;
                }
            }
        }

        WeatherOccurrence weather = GameManager.instance.weatherManager.currentWeatherOccurrence;
        // Weather stars join the constellation only when the weather is active and at least one
        // increase has the weather's element effect.
        if (weather.active && _elementIncreases.Any(ei => ei.elementEffect == weather.elementEffect))
        {
            ConstellationPrefab[] constellations = { uiManager.uiWorld.constellation.constellation, uiManager.uiWorld.weatherUI.GetCurrentWeatherStars() };
            uiManager.ShowConstellation(constellations, positiveSum, negativeSum, 0);
            Stars weatherStars = uiManager.uiWorld.stars;
            weatherStars.MatchDepth(Vector3.zero);
        }
        else
        {
            uiManager.ShowConstellation(positiveSum, negativeSum, 0);
        }

        // hasFire selects the fire pan-down and later guides stars toward the first destination.
        bool hasFire = _elementIncreases.Any(ei => ei.elementEffect == ElementEffect.Fire);
        IEnumerator panDownSteps = ShowableEventManager.PanDownFromConstellation(uiManager, hasFire, false);
        while (panDownSteps.MoveNext())
        {
            yield return panDownSteps.Current;
        }

        if (GameManager.instance.competitive)
        {
            foreach (CompetitivePlayer player in GameManager.instance.playerManager.players)
            {
                bool isPleased = false;
                bool isAggressive = false;
                // A player's guardian is pleased when no change to beasts of its region's element
                // is negative and at least one is positive.
                var relevantChangesBasedOnBeastElement = _elementIncreases.Where(ei => ei.beast.element == player.region);
                if (relevantChangesBasedOnBeastElement.All(ei => ei.cappedChangeDueToElement >= 0))
                {
                    if (relevantChangesBasedOnBeastElement.Any(ei => ei.cappedChangeDueToElement > 0))
                    {
                        isPleased = true;
                    }
                }
                // Aggressive needs three things. Every increase must come from this player's
                // region, and some beast of another element must lose. Every change to the
                // player's own-element beasts must be positive, which is trivially true if there
                // are none. Aggressive wins over Pleased.
                if (_elementIncreases.All(ei => ei.playerRegion == player.region))
                {
                    if (_elementIncreases.Any(ei => ei.beast.element != ei.playerRegion && ei.cappedChangeDueToElement < 0))
                    {
                        if (relevantChangesBasedOnBeastElement.All(ei => ei.cappedChangeDueToElement > 0))
                        {
                            isAggressive = true;
                        }
                    }
                }
                if (isAggressive)
                {
                    SetGuardianReaction(uiManager, player.region, GuardianReaction.Aggressive);
                }
                else if (isPleased)
                {
                    SetGuardianReaction(uiManager, player.region, GuardianReaction.Pleased);
                }
            }
        }

        if (_elementIncreaseOverridden)
        {
            // The first positiveSum stars get normal trails and the rest get anti trails, matching
            // the split computed above.
            for (int i = 0; i < uiManager.uiWorld.stars.stars.Count; i++)
            {
                if (i < positiveSum)
                {
                    uiManager.uiWorld.stars.stars[i].SetParticleTrailColor(null, Star.Variety.Normal);
                }
                else
                {
                    uiManager.uiWorld.stars.stars[i].SetParticleTrailColor(null, Star.Variety.Anti);
                }
            }

            // The T(3.5) wait outlasts the T(2) staggered trip, so all stars reach the guardian
            // before they are replaced.
            uiManager.uiWorld.stars.TravelToGuardianStaggered(uiManager.uiWorld.competitive.GetGuardian(_benefittingPlayer.region), uiManager.T(2f));
            yield return new Delay(uiManager.T(3.5f));

            var overwrittenElementIncreases = new List<ElementIncrease>();
            foreach (var ei in _elementIncreases)
            {
                // Each increase is rebuilt from its overridden effect and change. The overridden
                // change fills both the uncapped and capped slots, and the grouping is kept.
                overwrittenElementIncreases.Add(new ElementIncrease(ei.overiddenElementEffect.AsElement(), ei.beast, ei.uiBeast, ei.overiddenElementEffect, ei.overriddenChangeDueToElement, ei.overriddenChangeDueToElement, ei.elementGrouping, ei.overiddenElementEffect, ei.overriddenChangeDueToElement));
            }
            // The star count is read before ClearStars, so the same number is recreated at the
            // guardian's marker.
            int numberOfStars = uiManager.uiWorld.stars.stars.Count;
            uiManager.uiWorld.stars.ClearStars(callPathEnd: true);
            uiManager.uiWorld.stars.CreateStars(uiManager.uiWorld.competitive.GetGuardian(_benefittingPlayer.region).elementEffectMarker.transform.position, numberOfStars, 0, 0);
            _elementIncreases = overwrittenElementIncreases;
            GameManager.instance.sfxManager.PlayDefinitionWithName("InYourElementStarEmit");
        }
        
        // This can overwrite earlier reactions. A beast element whose increases are all positive
        // turns its guardian Pleased.
        var elementIncreasesByRegion = _elementIncreases.GroupBy(ei => ei.beast.element);
        foreach (var eiByRegion in elementIncreasesByRegion)
        {
            if (eiByRegion.All(ei => ei.cappedChangeDueToElement > 0))
            {
                SetGuardianReaction(uiManager, eiByRegion.First().beast.element, GuardianReaction.Pleased);
            }
        }

        // Only groupings 1 and 2 produce stars; increases with any other grouping are not
        // animated.
        List<ElementIncrease> firstEIs = _elementIncreases.Where(ei => ei.elementGrouping == 1).ToList();
        List<ElementIncrease> secondEIs = _elementIncreases.Where(ei => ei.elementGrouping == 2).ToList();

        List<Stars.BeastCountDurations> beastDestinations;
        if (firstEIs.Count > 0)
        {
            // The first group may close the fire selection only if the second group has no fire,
            // so a later fire group does the closing instead.
            beastDestinations = MakeElementDestinations(uiManager, sfxManager, firstEIs, uiManager.T(2f), !secondEIs.Any(ei => ei.elementEffect == BeastModel.ElementEffect.Fire));
            // The second group's stars start from the latest arrival time of the first group.
            beastDestinations.AddRange(MakeElementDestinations(uiManager, sfxManager, secondEIs, beastDestinations.Max(bd => bd.duration), true));
        }
        else
        {
            beastDestinations = MakeElementDestinations(uiManager, sfxManager, secondEIs, uiManager.T(2f));
        }
        

        float duration = beastDestinations.Max(d => d.duration);
        uiManager.uiWorld.stars.TravelToBeastsStaggered(beastDestinations);

        if (hasFire)
        {
            // The stars are guided down toward the destination that arrives earliest.
            Stars.BeastCountDurations firstByDuration = beastDestinations.MinBy(d => d.duration);
            uiManager.uiWorld.scanSelectSprite.GuideStarsDown(firstByDuration.duration, firstByDuration.uiB.transform.position);
        }

        yield return new Delay(duration);
        yield return new Delay(uiManager.T(0.3f));
        uiManager.uiWorld.stars.ClearStars(callPathEnd: true);

        // The tutorial may return a pause object; it is yielded only when non-null, otherwise play
        // continues at once.
        WaitForContinue pausedForTut = GameManager.instance.cooperativeTutorialManager.EndOfElementBoost(_elementIncreases);
        if (pausedForTut != null)
        {
            yield return pausedForTut;
        }

        uiManager.uiWorld.elementIncreases.Clear();
    }

    /// <summary>
    /// Returns one single-star destination for each unit of |uncappedChangeDueToElement| on each
    /// increase. For example, increases of +3 and -2 give five entries, the last two with anti
    /// stars. Each entry carries callbacks that update scores and play sounds when that star lands.
    /// </summary>
    private List<Stars.BeastCountDurations> MakeElementDestinations(UIManager uiManager, 
                                                                    SfxManager sfxManager, 
                                                                    List<ElementIncrease> eis,
                                                                    float startTimeOffset,
                                                                    bool canHideFirefly = true)
    {
        List<Stars.BeastCountDurations> ret = new List<Stars.BeastCountDurations>();
        for (int i = 0; i < eis.Count; i++)
        {
            // For lambda functions
            int jndex = i;
            ElementIncrease ei = eis[i];

            // starsCompleted is declared per increase, so all the arrival callbacks of one
            // increase share this counter.
            int starsCompleted = 0;
            UIBeast element = ei.uiBeast;
            Beast beastToAffect = ei.beast;
            UIBeast uiBeastToAffect = ei.uiBeast;
            for (int j = 0; j < Mathf.Abs(ei.uncappedChangeDueToElement); j++)
            {
                // Arrival time is the offset plus T(0.5) per star index, plus a random jitter
                // between T(-1/6) and T(1/6), which staggers the stars.
                float duration = startTimeOffset + j * uiManager.T(0.5f) + UnityEngine.Random.Range(uiManager.T(-0.166666667f), uiManager.T(0.1666666667f));
                int index = j;
                Star.Variety starVariety =  ei.uncappedChangeDueToElement >= 0 ? Star.Variety.Normal : Star.Variety.Anti;

                ret.Add(new Stars.BeastCountDurations
                {
                    uiB = element.transform,
                    count = 1,
                    duration = duration,
                    starVariety = starVariety,
                    onInit = (star) => star.SetParticleTrailColor(ei.elementEffect, starVariety),
                    onComplete = star =>
                    {
                        star.gameObject.SetActive(false);
                        if (uiBeastToAffect != null)
                        {
                            if (!_skipping) uiBeastToAffect.FlashScoreBg(uiManager.T(0.2f));
                            if (!_skipping) uiBeastToAffect.PlayStarsEnterParticles(ei.elementEffect, starVariety);
                        }
                        // The last star of a fire increase ends the fire selection, unless the
                        // caller disabled it.
                        if (index == Mathf.Abs(ei.uncappedChangeDueToElement) - 1 && ei.elementEffect == BeastModel.ElementEffect.Fire && canHideFirefly)
                        {
                            uiManager.uiWorld.scanSelectSprite.DoneSelecting();
                        }

                        starsCompleted++;
                        // The pitch rises with the arrivals. With 4 increases, the second arrival
                        // gives Lerp(0.5, 1, 0.5) = 0.75.
                        float lerp = Mathf.Lerp(0.5f, 1f, (float)starsCompleted / eis.Count);
                        sfxManager.PlayDefinitionWithName("ScoreIncrease", lerp);
                        foreach (var ub in uiManager.uiWorld.beasts)
                        {
                            ub.SetFabStatus(true);
                        }

                        // Arrivals for the last increase also grow the decoration and reset the
                        // shared counter; earlier increases only update the score.
                        if (jndex == eis.Count - 1)
                        {
                            starsCompleted = 0;
                            sfxManager.PlayDefinitionWithName("DecorationGrow", lerp);
                            if (beastToAffect != null && uiBeastToAffect.displayPop > 0)
                            {
                                uiManager.UpdateScoreDisplayAndBeastAndDecoration(Math.Sign(ei.uncappedChangeDueToElement), beastToAffect.element, uiBeastToAffect, uiManager.T(0.3f), false, false, false);
                            }
                            // The DecorationGrow pitch offset is reset only on that increase's
                            // final star.
                            if (index == Mathf.Abs(ei.uncappedChangeDueToElement) - 1)
                            {
                                sfxManager.ResetPitchOffset("DecorationGrow");
                            }
                        }
                        else
                        {
                            if (beastToAffect != null && uiBeastToAffect.displayPop > 0)
                            {
                                bool flashPop = false;
                                // Only the first |capped| stars flash, and only for a positive
                                // capped change. With uncapped 5 and capped 3, stars 0–2 flash and
                                // stars 3–4 do not.
                                if (index < Mathf.Abs(ei.cappedChangeDueToElement))
                                {
                                    flashPop = ei.cappedChangeDueToElement > 0;
                                }
                                uiManager.UpdateScoreDisplayAndBeast(Math.Sign(ei.uncappedChangeDueToElement), beastToAffect.element, uiBeastToAffect, flashPop, flashPop, false);
                            }
                        }
                    }
                });
            }
        }

        return ret;
    }
}
