/*
 * Cuts the world camera back to the main screen and finishes at once without waiting.
 */
using System.Collections;

public class DrawUpCompletedShowableEvent : BaseShowableEvent {
    public override IEnumerator Play(UIManager uiManager, SfxManager sfxManager, CompetitiveSoundtrackManager competitiveSoundtrackManager, DialogueManager dialogueManager, CompetitivePlayer currentPlayer, float guardianCutInDuration) {
        uiManager.worldCamera.CutToMainScreen();
        yield break;
    }
}
