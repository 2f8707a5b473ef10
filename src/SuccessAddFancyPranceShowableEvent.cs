/*
 * Plays the arrival of the fancy prance beast. Its constellation is shown, and its stars fade in
 * and fly to the entrance object's star target. A rainbow entrance follows, then the beast is
 * shown, a close-up intro runs on the legendary camera, and the beast exits while its guardian's
 * score rises. The soundtrack switches to the legendary entrance snapshot at the start and back to
 * main at the end. Waits after the star flight use UnscaledT, while earlier ones use T.
 */
using System.Collections;
using UnityEngine;

[System.Serializable]
public class SuccessAddFancyPranceShowableEvent : BaseSuccessAddBeastShowableEvent
{
    private readonly FancyPranceManager _fancyPranceManager;
    private readonly UIBeast _uiBeast;
    private readonly Beast _beast;

    public SuccessAddFancyPranceShowableEvent(FancyPranceManager fancyPranceManager, UIBeast uiBeast, Beast beast) : base(beast.definition)
    {
        _fancyPranceManager = fancyPranceManager;
        _uiBeast = uiBeast;
        _beast = beast;
    }

    public override IEnumerator Play(
        UIManager uiManager,
        SfxManager sfxManager,
        CompetitiveSoundtrackManager competitiveSoundtrackManager,
        DialogueManager dialogueManager,
        CompetitivePlayer currentPlayer,
        float guardianCutInDuration)
    {
        uiManager.uiWorld.scanSelectSprite.hidden = true;
		competitiveSoundtrackManager.ChangeToLegendaryEntranceSnapshot(0.5f);

		UIFancyPranceEntrance fancyPranceEntrance = _fancyPranceManager.CreateFancyPranceEntrance(uiManager.uiWorld.competitive.overlayParent);
        uiManager.ShowConstellation(_beast.pop, 0, 0);
		Stars stars = uiManager.uiWorld.stars;
        Transform starTarget = fancyPranceEntrance.GetStarTarget();
        stars.MatchDepth(starTarget.position);
		uiManager.uiWorld.constellation.FadeOutSockets(uiManager.T(0.7f));
		// Play waits for the fade-in to finish, while the socket fade started above runs alongside
		// it.
		yield return uiManager.uiWorld.stars.FadeInStars(uiManager.T(0.7f));
		stars.FadeOutEmptyStars(uiManager.T(0.3f));
        uiManager.RemoveConstellationCameraTarget(uiManager.T(1f));

        int pop = 0;
        // The star count is read before the flight, and pop counts arrivals, so with 4 stars the
        // ramp steps go 0 to 3.
        int nStars = uiManager.uiWorld.stars.stars.Count;

        SetGuardianReaction(uiManager, _beast.element, GuardianReaction.Awed);

        stars.TravelToPos(starTarget.position, uiManager.T(1f), uiManager.T(0.15f), Star.TangentHintState.OffScreen, star =>
        {
            pop++;
            PlayDecorationGrowWithVolumeRamp(sfxManager, pop - 1, nStars);
            PlayScoreIncreaseWithVolumeRamp(sfxManager, pop - 1, nStars);
            star.ClearOnPathEnd();
        });
        // Waits T(1 + pop·0.15), the flight time plus one stagger per star; pop 6 gives T(1.9).
        yield return new Delay(uiManager.T(1f + _beast.pop * 0.15f));
        stars.ClearStars();

        sfxManager.PlayDefinitionWithName("FancyPranceRainbowEntrance");
        sfxManager.PlayDefinitionWithName("FancyPranceBuildUp");
        fancyPranceEntrance.RainbowEntrance(uiManager.UnscaledT(1.5f));
        yield return new Delay(uiManager.UnscaledT(1.5f));

        // The pop is set before Show so the beast appears with its score.
        _uiBeast.SetPop(_beast.pop);
        _uiBeast.Show();
        _uiBeast.HideAnnotations();

        fancyPranceEntrance.FancyPranceEntrance(_uiBeast, uiManager.UnscaledT(3.5f));
        // The entrance is given 3.5 but only 2 is waited, so the intro starts while it still runs.
        yield return new Delay(uiManager.UnscaledT(2f));

        fancyPranceEntrance.ShowFancyPranceIntro(uiManager.UnscaledT(5f));

        uiManager.worldCamera.CutToLegendary(fancyPranceEntrance.GetZoomTarget());

        sfxManager.PlayDefinitionWithName("FancyPranceNeigh1");

        yield return new Delay(uiManager.UnscaledT(5f));

        uiManager.worldCamera.CutToMainScreen();

        fancyPranceEntrance.HideFancyPranceIntro();

        fancyPranceEntrance.FancyPranceExit(uiManager.UnscaledT(3f));

        UIWorldGuardian guardian = uiManager.uiWorld.competitive.GetGuardian(_beast.element);
        // The guardian gains the UI beast's displayed pop, read after SetPop above.
        guardian.SetScore(guardian.displayScore + _uiBeast.displayPop);

        fancyPranceEntrance.RainbowExit(uiManager.UnscaledT(1.5f));

        yield return new Delay(uiManager.UnscaledT(1.5f));

        sfxManager.PlayDefinitionWithName("FancyPranceNeigh1");
        fancyPranceEntrance.PortalExit(uiManager.UnscaledT(0.5f));

        yield return new Delay(uiManager.UnscaledT(2f));

        _fancyPranceManager.DestroyFancyPranceEntrance();

		competitiveSoundtrackManager.ChangeToMainSnapshot(0.5f);
	}
}
