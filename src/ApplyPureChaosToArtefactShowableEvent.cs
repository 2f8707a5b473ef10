/*
 * Plays the pure chaos effect that swaps one artefact piece for another. The cave view opens for
 * the piece's player, showing the old artefact inside fading spirals. A randomisation animation
 * over the potential pieces then lands on the new piece. A guardian speech names both artefacts
 * before the camera target is dropped, selection ends and the new piece is presented. The effect
 * object created at the start is destroyed only after the shared end sequence.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ApplyPureChaosToArtefactShowableEvent : BaseShowableEvent
{
    public readonly PieceStackEntry _pieceStackEntry;
    public readonly List<PieceManager.Piece> _potentialPieces;
    public readonly CompetitivePlayer _piecePlayer;
    public readonly PieceManager.Piece _newPiece;
    public readonly PieceManager.Piece _oldPiece;

    public ApplyPureChaosToArtefactShowableEvent(PieceStackEntry pieceStackEntry, List<PieceManager.Piece> potentialPieces, PieceManager.Piece newPiece, PieceManager.Piece oldPiece, CompetitivePlayer piecePlayer) {
        _pieceStackEntry = pieceStackEntry;
        _potentialPieces = potentialPieces;
        _newPiece = newPiece;
        _piecePlayer = piecePlayer;
        _oldPiece = oldPiece;
    }

    public override IEnumerator Play( 
        UIManager uiManager, 
        SfxManager sfxManager,
        CompetitiveSoundtrackManager competitiveSoundtrackManager,
        DialogueManager dialogueManager, 
        CompetitivePlayer currentPlayer, 
        float guardianCutInDuration
    ) {
        // Created before the shared start sequence and destroyed after the end sequence, so the
        // effect object lives for the whole event.
        UIPureChaos pureChaos = Object.Instantiate(uiManager.uiWorld.competitive.pureChaosEffectPrefab, uiManager.uiWorld.competitive.uiCardArea.transform);

        
        IEnumerator startCardEffectCoroutine = StartCardEffectCoroutine(uiManager);
        while (startCardEffectCoroutine.MoveNext()) {
            yield return startCardEffectCoroutine.Current;
        }

        // The cave is shown with whatever entry is currently on top of the game's stack.
        uiManager.uiWorld.competitive.uiCardArea.DisplayPureChaosCave(_piecePlayer, GameManager.instance.stackManager.AttemptGetTopStackEntry());
        
        pureChaos.ShowOldArtefact(_oldPiece, _piecePlayer);
        pureChaos.SetSpirals(_piecePlayer);
        pureChaos.FadeInSpirals(uiManager.T(1f));
        yield return new Delay(uiManager.T(1f));
        
        // The randomisation is stepped inline with a T(4) duration, so the dialogue starts only
        // after it finishes.
        IEnumerator randomEffectCoroutine = pureChaos.AnimateArtefactRandomisation(_pieceStackEntry, _newPiece, _potentialPieces, _piecePlayer, uiManager.T(4f));
        while (randomEffectCoroutine.MoveNext()) {
            yield return randomEffectCoroutine.Current;
        }
        
        // The fade-out is not waited on; it runs while the guardian speech is showing.
        pureChaos.FadeOutSpirals(uiManager.T(2f));
        
        IEnumerator showPostEffectDialogueCoroutine = ShowPostEffectDialogue(uiManager, currentPlayer);

        while (showPostEffectDialogueCoroutine.MoveNext()) {
            yield return showPostEffectDialogueCoroutine.Current;
        }

        
        // The 0.7 camera transition is passed as is, not scaled through T like the other timings.
        uiManager.cameraManager.RemoveCameraTarget(UICameraManager.CameraTarget.CardCaveSequence, 0.7f);
        uiManager.uiWorld.scanSelectSprite.DoneSelecting();
        uiManager.ShowPiecePresentation(_newPiece);
        
        IEnumerator endCardEffectCoroutine = EndCardEffectCoroutine(uiManager);
        while (endCardEffectCoroutine.MoveNext()) {
            yield return endCardEffectCoroutine.Current;
        }
        Object.Destroy(pureChaos.gameObject);
    }
    
     /// <summary>
     /// The key ends in "by" plus the player's region as a string. The newartefact and oldartefact
     /// placeholders take the pieces' names. The speech stays for T(3) and then hides.
     /// </summary>
     private IEnumerator ShowPostEffectDialogue(UIManager uiManager, CompetitivePlayer player)
    {
        uiManager.ShowGuardianSpeech(player, Localizer.Value($"card.results.PureChaos.successful.artefact.by{player.region}", 
            new Dictionary<string, string> {{"newartefact", _newPiece.GetName()}, {"oldartefact", _oldPiece.GetName()}}
        ));
        yield return new Delay(uiManager.T(3f));
        uiManager.HideGuardianSpeech();
    }
}
