/*
 * Plays the competitive omnibeast entrance. It gathers every constellation star near a fixed
 * destination while a crown glows, then runs a crown-and-logo fanfare. One new star then travels
 * from the crown to the beast, and a flash reveals the beast with its full pop added at once. The
 * overlay objects are destroyed, and the sequence ends with the omnibeast carousel and the base
 * CompletePlacement. The soundtrack moves to the legendary entrance snapshot at the start and back
 * to the main snapshot once the final star lands.
 */
using System.Collections;
using UnityEngine;

[System.Serializable]
public class SuccessAddCompetitiveOmnibeastShowableEvent : BaseSuccessAddBeastShowableEvent
{
    public readonly UIBeast _uiBeast;
    public readonly Beast _beast;

    public SuccessAddCompetitiveOmnibeastShowableEvent(UIBeast uiBeast, Beast beast) : base(beast.definition)
    {
        _beast = beast;
        _uiBeast = uiBeast;
    }

    public override IEnumerator Play(UIManager uiManager, SfxManager sfxManager, CompetitiveSoundtrackManager competitiveSoundtrackManager, DialogueManager dialogueManager, CompetitivePlayer currentPlayer, float guardianCutInDuration)
    {
        UIOmnibeastEntrance entrance = Object.Instantiate(uiManager.uiWorld.competitive.uiOmnibeastEntrancePrefab);
        entrance.Init(uiManager);

        // Panning and stars deployment sequence
        uiManager.ShowConstellation(_beast.pop, 0, 0);
        uiManager.uiWorld.constellation.FadeOutSockets(uiManager.T(0.7f));
        competitiveSoundtrackManager.ChangeToLegendaryEntranceSnapshot(0.5f);

        yield return uiManager.uiWorld.stars.FadeInStars(uiManager.T(0.7f));

        uiManager.uiWorld.stars.FadeOutEmptyStars(uiManager.T(0.3f));

        entrance.FadePlacingText(uiManager.T(3f));

        int pop = 0;
        int nStars = uiManager.uiWorld.stars.stars.Count;
        SetGuardianReaction(uiManager, _beast.element, GuardianReaction.Curious);
        var crown = entrance.CreateEntranceCrown(uiManager.uiWorld.competitive.overlayParent);
        crown.Init(uiManager);
        Stars stars = uiManager.uiWorld.stars;
        Transform starTarget = uiManager.uiWorld.competitive.omnibeastStarDestination;
        for (int i = 0; i < stars.stars.Count; i++)
        {
            Star star = stars.stars[i];
            // Each star aims at a point within 40 units of the destination, using a random
            // unit-circle offset in x and y with z at zero, and i is passed as its index. On
            // arrival the callback ramps the sounds by arrival order and fades that star out.
            stars.TravelSingleStar(star, starTarget.position + Vector3.zero.WithXY(Random.insideUnitCircle * 40f), uiManager.T(1f), uiManager.T(0.15f), Star.TangentHintState.Null, i, false, false,
                finishedStar =>
                {
                    pop++;
                    PlayDecorationGrowWithVolumeRamp(sfxManager, pop - 1, nStars);
                    PlayScoreIncreaseWithVolumeRamp(sfxManager, pop - 1, nStars);
                    finishedStar.FadeOut(uiManager.T(0.3f));
                });
        }

        // With pop 6 this is T(1 + 0.9 + 0.3) = T(2.2); the crown glow lasts exactly as long as
        // the wait.
        float duration = uiManager.T(1f + _beast.pop * 0.15f + 0.3f);
        crown.GlowAppear(duration);
        yield return new Delay(duration);

        uiManager.uiWorld.stars.ClearStars(true);

        // Crown growing animation
        yield return new Delay(uiManager.T(.5f));
        // From here the crown, logo and rays are timed with UnscaledT, unlike the T-scaled steps
        // around them; Shrink and the logo FadeOut go back to T.
        crown.CrownAppear(uiManager.UnscaledT(0.5f));
        crown.Grow(uiManager.UnscaledT(1f));
        var logo = entrance.CreateLogo(uiManager.uiWorld.competitive.overlayParent);
        logo.Init(uiManager);
        logo.FadeIn(uiManager.UnscaledT(.5f));
        sfxManager.PlayDefinitionWithName("OmnibeastExtranceFanfare");
        yield return new Delay(uiManager.UnscaledT(1f));
        crown.ShowRays();
        yield return new Delay(uiManager.UnscaledT(.5f));
        logo.ShowText();
        yield return new Delay(uiManager.UnscaledT(1.5f));
        crown.FadeOutRays(uiManager.UnscaledT(1f));
        yield return new Delay(uiManager.UnscaledT(1f));
        crown.Shrink(uiManager.T(1));
        logo.FadeOut(uiManager.T(.5f));

        // Star travelling to beast sequence
        uiManager.uiWorld.stars.CreateStar(crown.transform.position);
        stars.TravelToBeast(_uiBeast, uiManager.T(2f));
        crown.FollowStar(stars.stars[0]);
        uiManager.RemoveConstellationCameraTarget(2f);
        yield return new Delay(uiManager.T(2f));
        competitiveSoundtrackManager.ChangeToMainSnapshot(0.5f);
        stars.ClearStars(true);

        // Beast flashing and magically appearing sequence
        sfxManager.PlayDefinitionWithName("OmnibeastExtranceFlash");
        // In the Flash callback the beast is shown with its omnibeast marker and intro animation.
        // The whole pop is added to the score in one call, rather than one point per star as in
        // the other placements.
        crown.Flash(uiManager.T(1f), () =>
        {
            _uiBeast.Show();
            _uiBeast.GetOmnibeastMarker().Show();
            _uiBeast.PlayAnimationThenIdle("intro");
            uiManager.UpdateScoreDisplayAndBeast(_beast.pop, _beast.element, _uiBeast);
        });

        yield return new Delay(uiManager.T(1.3f));

        // The T(1.3) wait outlasts the T(1) flash, so the crown still exists while it plays.
        Object.Destroy(logo.gameObject);
        Object.Destroy(entrance.gameObject);
        Object.Destroy(crown.gameObject);

        OmnibeastCycler omnibeastCycler = new OmnibeastCycler(uiManager, sfxManager, _beast, _uiBeast);
        IEnumerator cycleOmnibeastCoroutine = omnibeastCycler.Cycle();
        while (cycleOmnibeastCoroutine.MoveNext())
        {
            yield return cycleOmnibeastCoroutine.Current;
        }

        IEnumerator completePlacementCoroutine = CompletePlacement(uiManager, sfxManager, _uiBeast, _beast);
        while (completePlacementCoroutine.MoveNext())
        {
            yield return completePlacementCoroutine.Current;
        }
    }
}
