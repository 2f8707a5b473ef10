/*
 * Plays the hotbelly arriving from the volcano. The constellation's stars fade in and fly to the
 * volcano target, each arrival advancing the entrance prologue. The camera then cuts to the zoom
 * target with a logo and music, followed by a roar, the beast's appearance and intro text, and a
 * cut back. The beast flies to its board spot, gets its pop, is shown, adds its displayed pop to
 * its guardian, and the base CompletePlacement finishes. The volcano music and roar use
 * GameManager.instance.sfxManager, while the ramp sounds use the sfxManager passed in.
 */
using System.Collections;
using UnityEngine;

[System.Serializable]
public class SuccessAddHotbellyShowableEvent : BaseSuccessAddBeastShowableEvent
{
	public readonly UIBeast _uiBeast;
    public readonly Beast _beast;

    public SuccessAddHotbellyShowableEvent(UIBeast uiBeast, Beast beast) : base(beast.definition)
    {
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
        HotbellyManager hotbellyManager = GameManager.instance.hotbellyManager;

        uiManager.ShowConstellation(_beast.pop, 0, 0);
		Stars stars = uiManager.uiWorld.stars;
        Transform starTarget = uiManager.uiWorld.volcanoStarTarget;
        stars.MatchDepth(starTarget.position);
        uiManager.uiWorld.constellation.FadeOutSockets(uiManager.T(0.7f));
        
        competitiveSoundtrackManager.ChangeToLegendaryEntranceSnapshot(0.5f);
        // Play waits for the fade-in, so the entrance is created only once the stars are visible.
        yield return uiManager.uiWorld.stars.FadeInStars(uiManager.T(0.7f));

        UIHotbellyEntrance hotbellyEntrance = hotbellyManager.CreateHotbellyEntrance(uiManager.uiWorld.volcanoEntrancePosition);
        hotbellyEntrance.Init(uiManager);

        stars.FadeOutEmptyStars(uiManager.T(0.3f));
        uiManager.RemoveConstellationCameraTarget(uiManager.T(1f));

        int pop = 0;
        int nStars = uiManager.uiWorld.stars.stars.Count;

        hotbellyEntrance.StartPrologue();
        SetGuardianReaction(uiManager, _beast.element, GuardianReaction.Awed);

        stars.TravelToPositionStaggered(starTarget.position, uiManager.T(1f), uiManager.T(0.15f),
        star =>
        {
            pop++;
            // Progress is arrivals over the star count read before the flight; 3 of 12 gives 0.25,
            // and the last arrival gives 1.
            hotbellyEntrance.SetPrologueProgress((float)pop / nStars);
            PlayDecorationGrowWithVolumeRamp(sfxManager, pop - 1, nStars);
            PlayScoreIncreaseWithVolumeRamp(sfxManager, pop - 1, nStars);
        });

        // Waits T(1 + pop·0.15), the flight time plus one stagger per star.
        yield return new Delay(uiManager.T(1f + _beast.pop * 0.15f));

		// The screenshake is reset and disabled before the camera cut, and again before the roar.
		uiManager.uiWorld.competitive.screenshake.Reset();
		uiManager.uiWorld.competitive.screenshake.enabled = false;

		UIHotbellyLogo hotbellyLogo = hotbellyManager.CreateHotbellyLogo(uiManager.uiWorld.competitive.volcanoEntranceZoomTarget.transform);
		uiManager.worldCamera.CutToLegendary(uiManager.uiWorld.competitive.volcanoEntranceZoomTarget);
        hotbellyEntrance.ShowLogo(hotbellyLogo);

		GameManager.instance.sfxManager.PlayDefinitionWithName("HotbellyVolcanoEntranceMusic");

        yield return new Delay(uiManager.UnscaledT(3f));

		GameManager.instance.sfxManager.StopSoundEffect("HotbellyVolcanoEntranceMusic");

		GameManager.instance.sfxManager.PlayDefinitionWithName("HotbellyRoar");

		uiManager.uiWorld.competitive.screenshake.Reset();
		uiManager.uiWorld.competitive.screenshake.enabled = false;
        
		hotbellyEntrance.SetupHotbelly(_beast, _uiBeast.facing);
		hotbellyEntrance.ShowIntroText();
		// Appear returns its own length, which is passed through UnscaledT for the wait.
		float appearanceTime = hotbellyEntrance.Appear();

        yield return new Delay(uiManager.UnscaledT(appearanceTime));

        yield return new Delay(uiManager.UnscaledT(3.5f));
        GameObject.Destroy(hotbellyLogo.gameObject);

        uiManager.worldCamera.CutToMainScreen();
        competitiveSoundtrackManager.ChangeToMainSnapshot(0.5f);
        // The stars are cleared only after the camera is back on the main screen.
        stars.ClearStars();

        // Play waits for the flight from the volcano to the UI beast's transform before the beast
        // is shown.
        yield return hotbellyEntrance.Fly(uiManager.uiWorld.volcanoEntrancePosition, _uiBeast.transform);

        _uiBeast.SetPop(_beast.pop);
        _uiBeast.Show();

        UIWorldGuardian guardian = uiManager.uiWorld.competitive.GetGuardian(_beast.element);
        guardian.SetScore(guardian.displayScore + _uiBeast.displayPop);

        GameObject.Destroy(hotbellyEntrance.gameObject);

        // Placement runs after the entrance object has been destroyed and the guardian's score
        // raised.
        IEnumerator completePlacementCoroutine = CompletePlacement(uiManager, sfxManager, _uiBeast, _beast);
        while (completePlacementCoroutine.MoveNext()) yield return completePlacementCoroutine.Current;
    }
}
