/*
 * Shows a booby-trap card being chosen. After the card-effect intro it turns on screen shake,
 * spawns an untargeted booby-trap effect in card-activation mode and waits for it. The card
 * owner's guardian then speaks a region-specific success line for 3 seconds, after which the
 * effect is destroyed and the outro plays.
 */
using System.Collections;
using UnityEngine;

public class SelectBoobyTrapArtefactShowableEvent : BaseShowableEvent {
    private readonly CardStackEntry _cardStackEntry;

    public SelectBoobyTrapArtefactShowableEvent(CardStackEntry cardStackEntry) {
        _cardStackEntry = cardStackEntry;
    }

    public override IEnumerator Play(UIManager uiManager, SfxManager sfxManager, CompetitiveSoundtrackManager competitiveSoundtrackManager, DialogueManager dialogueManager, CompetitivePlayer currentPlayer, float guardianCutInDuration) {
        var startCardEffectCoroutine = StartCardEffectCoroutine(uiManager);
        while (startCardEffectCoroutine.MoveNext()) {
            yield return startCardEffectCoroutine.Current;
        }

        uiManager.uiWorld.competitive.screenshake.enabled = true;
        uiManager.uiWorld.competitive.screenshake.magnitude = 3.33f;
        yield return new Delay(uiManager.T(1f));

        UIBoobyTrapEffect boobyTrap = Object.Instantiate(uiManager.uiWorld.competitive.boobyTrapEffectPrefab, uiManager.uiWorld.transform);
        boobyTrap.Activate(
            maybeTargetBeast: null,
            maybeUIBeast: null,
            cardActivation: true,
            fadeInDuration: uiManager.T(1f),
            scaleDuration: uiManager.T(0.3f),
            fadeOutDuration: uiManager.T(0.3f),
            explosionDuration: uiManager.T(0.3f)
        );

        // The 1.3 seconds equal the 1 second fade in plus the 0.3 second scale set just above.
        yield return new Delay(uiManager.T(1.3f));

        // The text key ends with the player's region, so every region needs its own entry.
        uiManager.ShowGuardianSpeech(_cardStackEntry.player, Localizer.Value("card.results.BoobyTrap.successful.by" + _cardStackEntry.player.region));
        yield return new Delay(uiManager.T(3f));
        uiManager.HideGuardianSpeech();

        Object.Destroy(boobyTrap.gameObject);

        var endCardEffectCoroutine = EndCardEffectCoroutine(uiManager);
        while (endCardEffectCoroutine.MoveNext()) {
            yield return endCardEffectCoroutine.Current;
        }
    }
}
