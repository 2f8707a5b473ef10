/*
 * Plays the long entrance of a newly added beast through a MobyBrick entrance object. The
 * constellation's stars fly staggered into the entrance's star target with volume-ramped sounds.
 * Then the stars are cleared, and the entrance's own starfield, the deep-space camera target and
 * the tablet carry a scripted sequence. After the star flight the timings go through UnscaledT
 * rather than T. At the end the element's guardian score gains the beast's displayed pop, the
 * entrance is destroyed and the soundtrack returns to the main snapshot.
 */
using System.Collections;
using UnityEngine;

public class SuccessAddMobyBrickShowableEvent : BaseSuccessAddBeastShowableEvent
{
    private readonly MobyBrickManager _mobyBrickManager;
    private readonly UIBeast _uiBeast;
    private readonly Beast _beast;

    public SuccessAddMobyBrickShowableEvent(MobyBrickManager mobyBrickManager, UIBeast uiBeast, Beast beast) : base(beast.definition)
    {
        _mobyBrickManager = mobyBrickManager;
        _uiBeast = uiBeast;
        _beast = beast;
    }

    public override IEnumerator Play(
        UIManager uiManager,
        SfxManager sfxManager,
        CompetitiveSoundtrackManager competitiveSoundtrackManager,
        DialogueManager dialogueManager,
        CompetitivePlayer currentPlayer,
        float guardianCutInDuration
    )
    {
        // Shows the constellation for the beast's pop so there are stars to gather. The scan
        // select sprite is hidden for the sequence.
        uiManager.ShowConstellation(_beast.pop, 0, 0);
        uiManager.uiWorld.scanSelectSprite.hidden = true;

        competitiveSoundtrackManager.ChangeToLegendaryEntranceSnapshot(0f);

        UIMobyBrickEntrance mobyBrickEntrance = _mobyBrickManager.CreateMobyBrickEntrance(uiManager.uiWorld.competitive.overlayParent);
        Stars stars = uiManager.uiWorld.stars;
        Transform starTarget = mobyBrickEntrance.GetStarTarget();
        // Stars are brought to the star target's depth before they travel toward it.
        stars.MatchDepth(starTarget.position);

        uiManager.uiWorld.constellation.FadeOutSockets(uiManager.T(0.7f));
        yield return uiManager.uiWorld.stars.FadeInStars(uiManager.T(0.7f));
        stars.FadeOutEmptyStars(uiManager.T(0.3f));

        // pop counts the star callbacks. pop - 1 is the zero-based index passed with nStars to the
        // ramped sounds, so with 5 stars the indices run 0 to 4.
        int pop = 0;
        int nStars = uiManager.uiWorld.stars.stars.Count;
        SetGuardianReaction(uiManager, _beast.element, GuardianReaction.Awed);
        sfxManager.PlayDefinitionWithName("MobyBrickBuildUp");
        stars.TravelToPositionStaggered(starTarget.position, uiManager.T(1f), uiManager.T(0.15f), delegate (Star star)
        {
            ++pop;
            PlayDecorationGrowWithVolumeRamp(sfxManager, pop - 1, nStars);
            PlayScoreIncreaseWithVolumeRamp(sfxManager, pop - 1, nStars);
        });
        // The wait is 0.15 per pop, the same step as the stagger, so a pop of 4 waits T(0.6).
        yield return new Delay(uiManager.T((float)_beast.pop * 0.15f));

        // Replaces the gathered stars with the entrance's own starfield and sets up the beast at
        // its pop, shown with annotations hidden.
        stars.ClearStars(true);
        mobyBrickEntrance.InitialiseStarfield();
        mobyBrickEntrance.Init(_uiBeast);
        _uiBeast.SetPop(_beast.pop, true, false, false);
        _uiBeast.Show();
        _uiBeast.HideAnnotations();

        mobyBrickEntrance.SwapStarDirection();
        // From here on every duration uses UnscaledT instead of T.
        mobyBrickEntrance.AccelerateStars(uiManager.UnscaledT(2.5f));
        yield return new Delay(uiManager.UnscaledT(0.5f));

        uiManager.AddDeepSpaceCameraTarget();
        uiManager.RemoveConstellationCameraTarget(0f);
        yield return new Delay(uiManager.UnscaledT(2f));

        mobyBrickEntrance.DecelerateStars(uiManager.UnscaledT(2f));
        yield return new Delay(uiManager.UnscaledT(1.5f));

        _uiBeast.PlayAnimation("idle");
        mobyBrickEntrance.MoveMobyBrickOnScreen(uiManager.UnscaledT(1f));
        yield return new Delay(uiManager.UnscaledT(1f));

        mobyBrickEntrance.ShowBanner(uiManager.UnscaledT(3f));
        yield return new Delay(uiManager.UnscaledT(7.5f));
        mobyBrickEntrance.HideBanner(uiManager.UnscaledT(0.5f));

        _uiBeast.PlayAnimation("gawp");
        sfxManager.PlayDefinitionWithName("MobyBrickGrunt");
        yield return new Delay(uiManager.UnscaledT(1.5f));

        mobyBrickEntrance.MoveMobyBrickOffScreen(uiManager.UnscaledT(0.25f));
        yield return new Delay(uiManager.UnscaledT(0.25f));

        _uiBeast.PlayAnimation("falling");
        sfxManager.PlayDefinitionWithName("MobyBrickFalling");

        // The star direction is swapped a second time as the beast falls, this time accelerating
        // over 4.
        mobyBrickEntrance.SwapStarDirection();
        mobyBrickEntrance.AccelerateStars(uiManager.UnscaledT(4f));
        yield return new Delay(uiManager.UnscaledT(2.5f));

        mobyBrickEntrance.MoveMobyBrickAboveScreen(uiManager.UnscaledT(2f));
        yield return new Delay(uiManager.UnscaledT(1f));

        _mobyBrickManager.MobyBrickTablet.FadeIn(uiManager.UnscaledT(2f));
        yield return new Delay(uiManager.UnscaledT(1.5f));

        mobyBrickEntrance.DecelerateStars(uiManager.UnscaledT(2f));
        yield return new Delay(uiManager.UnscaledT(1.8f));

        uiManager.RemoveDeepSpaceCameraTarget();
        _mobyBrickManager.MobyBrickTablet.FadeOut(uiManager.UnscaledT(0.5f));
        yield return new Delay(uiManager.UnscaledT(0.5f));

        UIWorldGuardian guardian = uiManager.uiWorld.competitive.GetGuardian(_beast.element);

        // Raises the guardian's displayed score by the beast's displayed pop, so a score of 10 and
        // a pop of 3 give 13.
        guardian.SetScore(guardian.displayScore + _uiBeast.displayPop);

        // The scale is reset before the entrance is destroyed, and the beast is shown again
        // afterwards.
        mobyBrickEntrance.ResetMobyBrickScale();
        _mobyBrickManager.DestroyMobyBrickEntrance();
        _uiBeast.Show();

        competitiveSoundtrackManager.ChangeToMainSnapshot(0f);
    }

}
