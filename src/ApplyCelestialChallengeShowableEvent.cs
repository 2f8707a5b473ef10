/*
 * Plays the base card-effect intro and then the outro with nothing in between, forwarding every
 * value the two coroutines yield so the caller waits for both.
 */
using System.Collections;

public class ApplyCelestialChallengeShowableEvent : BaseShowableEvent {
    public override IEnumerator Play(UIManager uiManager, SfxManager sfxManager, CompetitiveSoundtrackManager competitiveSoundtrackManager, DialogueManager dialogueManager, CompetitivePlayer currentPlayer, float guardianCutInDuration) {
        var startCardEffectCoroutine = StartCardEffectCoroutine(uiManager);
        while (startCardEffectCoroutine.MoveNext()) {
            yield return startCardEffectCoroutine.Current;
        }

        var endCardEffectCoroutine = EndCardEffectCoroutine(uiManager);
        while (endCardEffectCoroutine.MoveNext()) {
            yield return endCardEffectCoroutine.Current;
        }
    }
}
