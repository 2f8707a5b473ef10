/*
 * Runs the shared pan down from the constellation with its flags set to false and true. Each
 * yielded value is forwarded so the caller waits until the pan is done.
 */
using System.Collections;

public class PiecePlacedToApplyLaterShowableEvent : BaseShowableEvent {
    public override IEnumerator Play(UIManager uiManager, SfxManager sfxManager, CompetitiveSoundtrackManager competitiveSoundtrackManager, DialogueManager dialogueManager, CompetitivePlayer currentPlayer, float guardianCutInDuration) {
        var panDownFromConstellation = ShowableEventManager.PanDownFromConstellation(uiManager, false, true);
        while (panDownFromConstellation.MoveNext()) {
            yield return panDownFromConstellation.Current;
        }
    }
}
