/*
 * Plays the pure chaos effect that swaps one card for another. The cave view opens for the card's
 * player, showing the old card inside fading spirals. A randomisation animation over the potential
 * cards then lands on the new card. A guardian speech names both cards before the camera target is
 * dropped and the shared end runs. Unlike the artefact variant, it neither finishes the scan
 * selection nor presents a piece afterwards.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ApplyPureChaosToCardShowableEvent : BaseShowableEvent
{
    public readonly CardStackEntry _cardStackEntry;
    public readonly List<CardDefinition> _potentialCards;
    public readonly List<PieceManager.Piece> _potentialPieces;
    public readonly CompetitivePlayer _cardPlayer;
    public readonly CardDefinition _newCard;
    public readonly CardDefinition _oldCard;

    public ApplyPureChaosToCardShowableEvent(CardStackEntry cardStackEntry, List<CardDefinition> potentialCards, CardDefinition newCard, CardDefinition oldCard, CompetitivePlayer cardPlayer) {
        _cardStackEntry = cardStackEntry;
        _potentialCards = potentialCards;
        _newCard = newCard;
        _cardPlayer = cardPlayer;
        _oldCard = oldCard;
    }

    public override IEnumerator Play( 
        UIManager uiManager, 
        SfxManager sfxManager,
        CompetitiveSoundtrackManager competitiveSoundtrackManager,
        DialogueManager dialogueManager, 
        CompetitivePlayer currentPlayer, 
        float guardianCutInDuration
    ) {
        // The effect object exists from before the shared start until after the shared end.
        UIPureChaos pureChaos = Object.Instantiate(uiManager.uiWorld.competitive.pureChaosEffectPrefab, uiManager.uiWorld.competitive.uiCardArea.transform);
        
        IEnumerator startCardEffectCoroutine = StartCardEffectCoroutine(uiManager);
        while (startCardEffectCoroutine.MoveNext()) {
            yield return startCardEffectCoroutine.Current;
        }
        // The cave uses the entry currently on top of the game's stack.
        uiManager.uiWorld.competitive.uiCardArea.DisplayPureChaosCave(_cardPlayer, GameManager.instance.stackManager.AttemptGetTopStackEntry());
        pureChaos.ShowOldCard(_oldCard, _cardPlayer);
        pureChaos.SetSpirals(_cardPlayer);
        pureChaos.FadeInSpirals(uiManager.T(1f));
        yield return new Delay(uiManager.T(1f));
        
        // Stepped inline, so the speech waits for the full T(4) randomisation.
        IEnumerator randomEffectCoroutine = pureChaos.AnimateCardRandomisation(_cardStackEntry, _newCard, _potentialCards, _cardPlayer, uiManager.T(4f));
        while (randomEffectCoroutine.MoveNext()) {
            yield return randomEffectCoroutine.Current;
        }
        
        // The fade-out runs unawaited, overlapping the guardian speech.
        pureChaos.FadeOutSpirals(uiManager.T(2f));
        
        IEnumerator showPostEffectDialogueCoroutine = ShowPostEffectDialogue(uiManager, currentPlayer);

        while (showPostEffectDialogueCoroutine.MoveNext()) {
            yield return showPostEffectDialogueCoroutine.Current;
        }

        // The 0.7 transition is not scaled through T.
        uiManager.cameraManager.RemoveCameraTarget(UICameraManager.CameraTarget.CardCaveSequence, 0.7f);
        
        IEnumerator endCardEffectCoroutine = EndCardEffectCoroutine(uiManager);
        while (endCardEffectCoroutine.MoveNext()) {
            yield return endCardEffectCoroutine.Current;
        }
        Object.Destroy(pureChaos.gameObject);
    }
    
    /// <summary>
    /// The key ends in "by" plus the region's string form. The newcard and oldcard placeholders
    /// take each card's upperName. The speech shows for T(3) and then hides.
    /// </summary>
    private IEnumerator ShowPostEffectDialogue(UIManager uiManager, CompetitivePlayer player)
    {
        uiManager.ShowGuardianSpeech(player, Localizer.Value($"card.results.PureChaos.successful.card.by{player.region}", 
            new Dictionary<string, string> {{"newcard", _newCard.upperName}, {"oldcard", _oldCard.upperName}}
        ));
        yield return new Delay(uiManager.T(3f));
        uiManager.HideGuardianSpeech();
    }
}
