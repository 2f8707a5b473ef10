/*
 * Tells a player they have run out of pieces for the celestial challenge. Inside the card-effect
 * intro and outro, it shows the out-of-pieces prompt for 5 scaled seconds and then hides it.
 */
using System.Collections;

public class ShowOutOfPiecesForCelestialChallengeShowableEvent : BaseShowableEvent {
    private CompetitivePlayer _player;

    public ShowOutOfPiecesForCelestialChallengeShowableEvent(CompetitivePlayer player) {
        _player = player;
    }

    public override IEnumerator Play(UIManager uiManager, SfxManager sfxManager, CompetitiveSoundtrackManager competitiveSoundtrackManager, DialogueManager dialogueManager, CompetitivePlayer currentPlayer, float guardianCutInDuration) {
        var startCardEffectCoroutine = StartCardEffectCoroutine(uiManager);
        while (startCardEffectCoroutine.MoveNext()) {
            yield return startCardEffectCoroutine.Current;
        }

        // The prompt uses the region of the player given to the constructor, not the currentPlayer
        // passed to Play.
        uiManager.uiWorld.competitive.uiCompetitiveSelmevoPrompt.ShowOutOfPiecesPrompt(_player.region);
        yield return new Delay(uiManager.T(5f));
        uiManager.uiWorld.competitive.uiCompetitiveSelmevoPrompt.Hide();

        var endCardEffectCoroutine = EndCardEffectCoroutine(uiManager);
        while (endCardEffectCoroutine.MoveNext()) {
            yield return endCardEffectCoroutine.Current;
        }
    }
}
