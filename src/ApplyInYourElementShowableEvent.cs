/*
 * Plays a short cutscene for one player's region. The region's guardian speaks a localized line
 * picked by that region, the speech is hidden, the world camera moves to that guardian, an element
 * marker is shown on it, and the camera returns to the main screen. Every duration and wait goes
 * through uiManager.T.
 */
using System.Collections;

public class ApplyInYourElementShowableEvent : BaseShowableEvent
{
    private CompetitivePlayer _cardPlayer;

    public ApplyInYourElementShowableEvent(CompetitivePlayer cardPlayer)
    {
        _cardPlayer = cardPlayer;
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
        uiManager.ShowGuardianSpeech(_cardPlayer, Localizer.Value("card.results.InYourElement.by" + _cardPlayer.region.ToString()));
        yield return new Delay(uiManager.T(guardianCutInDuration));

        uiManager.HideGuardianSpeech();

        yield return new Delay(uiManager.T(0.5f));

        UIWorldGuardian guardian = uiManager.uiWorld.competitive.GetGuardian(_cardPlayer.region);
        uiManager.worldCamera.LerpToGuardian(guardian, uiManager.T(0.5f));
        // Each raw wait is slightly longer than the motion it follows: 0.6 after the 0.5 camera
        // move, 1.6 after the 1.5 marker, and 0.7 after the 0.5 return.
        yield return new Delay(uiManager.T(0.6f));

        guardian.ShowElementEffectMarker(uiManager.T(1.5f));
        yield return new Delay(uiManager.T(1.6f));

        uiManager.worldCamera.LerpToMainScreen(uiManager.T(0.5f));
        yield return new Delay(uiManager.T(0.7f));
    }
}
