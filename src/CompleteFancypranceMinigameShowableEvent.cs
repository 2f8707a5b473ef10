/*
 * Finishes the fancy prance minigame. The beast is snapped to its final place, and the element
 * increases collected by the manager become star flights to the affected beasts, each arrival
 * moving a displayed score by one. Increases with grouping 1 fly first, and grouping 2 is timed to
 * start at the latest first-group arrival. Without a first group, the second starts at T(2). After
 * the stars come a pause, the placement sound and the base CompletePlacement, then the position is
 * set again, annotations are shown and the manager's increases are cleared.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class CompleteFancypranceMinigameShowableEvent : BaseSuccessAddBeastShowableEvent
{
    private readonly FancyPranceManager _fancyPranceManager;
    private readonly UIBeast _uiBeast;
    private readonly Beast _beast;
    private readonly Vector3 _finalWorldPosition;

    public CompleteFancypranceMinigameShowableEvent(FancyPranceManager fancyPranceManager, UIBeast uiBeast, Beast beast, Vector3 finalWorldPosition) : base(beast.definition)
    {
        _fancyPranceManager = fancyPranceManager;
        _uiBeast = uiBeast;
        _beast = beast;
        _finalWorldPosition = finalWorldPosition;
    }

    public override IEnumerator Play(
        UIManager uiManager,
        SfxManager sfxManager,
        CompetitiveSoundtrackManager competitiveSoundtrackManager,
        DialogueManager dialogueManager,
        CompetitivePlayer currentPlayer,
        float guardianCutInDuration)
    {
        // Stays null when there are no increases; it is only read inside that branch.
        List<Stars.BeastCountDurations> beastDestinations = null;
        List<ElementIncrease> elementIncreases = _fancyPranceManager.GetIncreases();
        // The position and rotation are set here and again after placement.
        _uiBeast.transform.position = _finalWorldPosition;
        _uiBeast.transform.localRotation = Quaternion.identity;

        if (elementIncreases.Any())
        {
            List<ElementIncrease> firstEIs = elementIncreases.Where(ei => ei.elementGrouping == 1).ToList();
            List<ElementIncrease> secondEIs = elementIncreases.Where(ei => ei.elementGrouping == 2).ToList();

            if (firstEIs.Count > 0)
            {
                // Only when the second group has no Fire increase may the first group's last Fire
                // star call DoneSelecting. The second group is always allowed to.
                bool elementalStarsDontIncludeFireStars = !secondEIs.Any(ei => ei.elementEffect == BeastModel.ElementEffect.Fire);

                beastDestinations = MakeElementDestinations(uiManager, sfxManager, firstEIs, uiManager.T(2.0f), elementalStarsDontIncludeFireStars);
                // The second group starts at the latest first-group arrival. For example, arrivals
                // at 2.1 and 2.6 make it start at 2.6. If the first group produced no stars, it
                // falls back to T(2.0).
                beastDestinations.AddRange(MakeElementDestinations(uiManager, sfxManager, secondEIs, beastDestinations.Any() ? beastDestinations.Max(bd => bd.duration) : uiManager.T(2.0f), true));
            }
            else
            {
                beastDestinations = MakeElementDestinations(uiManager, sfxManager, secondEIs, uiManager.T(2.0f));
            }

            if (beastDestinations.Any())
            {
                // Waiting for the latest arrival means every onComplete has run before the stars
                // are cleared.
                float duration = beastDestinations.Max(d => d.duration);
                uiManager.uiWorld.stars.TravelToBeastsStaggered(beastDestinations);
                yield return new Delay(duration);
            }

            yield return new Delay(uiManager.T(0.3f));
            uiManager.uiWorld.stars.ClearStars();
        }

        yield return new Delay(uiManager.T(2f));
        sfxManager.PlayDefinitionWithName("FancyPrancePlace");

        IEnumerator completePlacementCoroutine = CompletePlacement(uiManager, sfxManager, _uiBeast, _beast);
        while (completePlacementCoroutine.MoveNext()) yield return completePlacementCoroutine.Current;

        _uiBeast.transform.position = _finalWorldPosition;
        _uiBeast.transform.localRotation = Quaternion.identity;

        _uiBeast.ShowAnnotations();

        _fancyPranceManager.ClearIncreases();
    }

    /// <summary>
    /// Builds one entry per star, with Mathf.Abs(uncappedChangeDueToElement) stars for each
    /// increase. Star i lands at startTimeOffset + i·T(0.5) plus random jitter within ±T(1/6), so
    /// star 2 lands near startTimeOffset + T(1). A positive change gives Normal stars and a
    /// negative one gives Anti stars. Each onComplete callback applies a one-point score step to
    /// its beast.
    /// </summary>
    private List<Stars.BeastCountDurations> MakeElementDestinations(UIManager uiManager, SfxManager sfxManager, List<ElementIncrease> eis, float startTimeOffset, bool canHideFirefly = true)
    {
        List<Stars.BeastCountDurations> beastDestinations = new List<Stars.BeastCountDurations>();

        for (int j = 0; j < eis.Count; j++)
        {
            // Copied per increase so each closure can tell whether its increase is the last one in
            // the list.
            int secondGroupingIndex = j;
            ElementIncrease ei = eis[j];
            // Shared by the closures of all stars of this increase and used for the volume ramp;
            // it is reset only on the last increase's path.
            int starsCompleted = 0;
            UIBeast uiBeast = ei.uiBeast;

            Beast beastToAffect = ei.beast;
            UIBeast uiBeastToAffect = ei.uiBeast;

            for (int i = 0; i < Mathf.Abs(ei.uncappedChangeDueToElement); i++)
            {
                float duration = startTimeOffset
                                 + i * uiManager.T(0.5f)
                                 + Random.Range(uiManager.T(-1.0f / 6.0f), uiManager.T(1.0f / 6.0f));
                // Copied so each closure keeps its own star index instead of the loop variable.
                int globalStarIndex = i;

                Star.Variety starVariety = ei.uncappedChangeDueToElement >= 0 ? Star.Variety.Normal : Star.Variety.Anti;

                beastDestinations.Add(new Stars.BeastCountDurations
                {
                    uiB = uiBeast.transform,
                    count = 1,
                    duration = duration,
                    starVariety = starVariety,
                    onInit = star => star.SetParticleTrailColor(ei.elementEffect, starVariety),
                    onComplete = star =>
                    {
                        star.gameObject.SetActive(false);
                        // The score flash and the particles are skipped while _skipping, but the
                        // score still changes.
                        if (uiBeastToAffect != null)
                        {
                            if (!_skipping) uiBeastToAffect.FlashScoreBg(uiManager.T(0.2f));
                            if (!_skipping) uiBeastToAffect.PlayStarsEnterParticles(ei.elementEffect, starVariety);
                        }

                        // Only the final star of a Fire increase, and only when canHideFirefly,
                        // ends the scan selection.
                        if (globalStarIndex == Mathf.Abs(ei.uncappedChangeDueToElement) - 1
                            && ei.elementEffect == BeastModel.ElementEffect.Fire
                            && canHideFirefly)
                        {
                            uiManager.uiWorld.scanSelectSprite.DoneSelecting();
                        }

                        starsCompleted++;
                        // Mathf.Lerp clamps its ratio, so the volume runs from 0.5 toward 1.0 and
                        // stays there. With two increases, the first completion plays at 0.75 and
                        // the next at 1.0.
                        float volume = Mathf.Lerp(0.5f, 1.0f, (float)starsCompleted / eis.Count);
                        sfxManager.PlayDefinitionWithName("ScoreIncrease", volume);
                        foreach (UIBeast tempBeast in uiManager.uiWorld.beasts) tempBeast.SetFabStatus(true);

                        // Stars of the last increase in the list use the decoration update and
                        // reset the counter; all others use the plain score update.
                        if (secondGroupingIndex == eis.Count - 1)
                        {
                            starsCompleted = 0;
                            sfxManager.PlayDefinitionWithName("DecorationGrow", volume);
                            // A beast whose displayed pop is already zero or below gets no score
                            // step.
                            if (beastToAffect != null && uiBeastToAffect.displayPop > 0)
                            {
                                uiManager.UpdateScoreDisplayAndBeastAndDecoration(
                                    System.Math.Sign(ei.uncappedChangeDueToElement),
                                    beastToAffect.element,
                                    uiBeastToAffect,
                                    uiManager.T(0.3f),
                                    false,
                                    false,
                                    false
                                );
                            }

                            // The pitch resets only on the last star of the last increase.
                            if (globalStarIndex == Mathf.Abs(ei.uncappedChangeDueToElement) - 1)
                                sfxManager.ResetPitchOffset("DecorationGrow");
                        }
                        else
                        {
                            if (beastToAffect != null && uiBeastToAffect.displayPop > 0)
                            {
                                bool isSecondGroupingAndCounts = false;
                                // Both flags become true only for stars whose index is below the
                                // size of the capped change, and only when that change is
                                // positive. For example, uncapped 5 and capped 3 gives true for
                                // stars 0–2 and false for stars 3–4.
                                if (globalStarIndex < Mathf.Abs(ei.cappedChangeDueToElement)) isSecondGroupingAndCounts = ei.cappedChangeDueToElement > 0;
                                uiManager.UpdateScoreDisplayAndBeast(
                                    System.Math.Sign(ei.uncappedChangeDueToElement),
                                    beastToAffect.element,
                                    uiBeastToAffect,
                                    isSecondGroupingAndCounts,
                                    isSecondGroupingAndCounts,
                                    false
                                );
                            }
                        }
                    }
                });
            }
        }

        return beastDestinations;
    }
}
