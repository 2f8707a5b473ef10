/*
 * Shows a queued piece placement by setting up the constellation for the stored piece type with
 * its lines fully drawn. It then yields the camera-target call for a scaled 0.7 seconds, so the
 * caller waits on that camera move.
 */
using System.Collections;

public class ApplyingQueuedPiecePlamentShowableEvent : BaseShowableEvent {
    private PieceManager.Piece _pieceType;

    public ApplyingQueuedPiecePlamentShowableEvent(PieceManager.Piece pieceType) {
        _pieceType = pieceType;
    }

    public override IEnumerator Play(UIManager uiManager, SfxManager sfxManager, CompetitiveSoundtrackManager competitiveSoundtrackManager, DialogueManager dialogueManager, CompetitivePlayer currentPlayer, float guardianCutInDuration) {
        uiManager.SetupConstellation(_pieceType);
        uiManager.uiWorld.constellation.SetLinesFill(1f);

        yield return uiManager.AddConstellationCameraTarget(uiManager.T(0.7f));
    }
}
