/*
 * Plays a booby trap going off on a set of beasts. After the base card-effect intro, it spawns one
 * trap effect per beast, or a single untargeted effect when the beast list is empty. It then plays
 * a tick sound, sets the current player's guardian to panicked and waits. Finally it lowers each
 * beast's score by its damage and destroys every effect before the card-effect outro. The beast,
 * UI beast and damage lists are read together by index up to the beast count, so the other two
 * must be at least that long.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ApplyBoobyTrapShowableEvent : BaseShowableEvent {
    private readonly List<Beast> _maybeBeasts;
    private readonly List<UIBeast> _maybeUIBeasts;
    private readonly List<UIBoobyTrapEffect> _trapEffects;
    /// <summary>
    /// Holds the effects spawned during Play until they are destroyed. It is cleared afterwards so
    /// a later Play starts from an empty list.
    /// </summary>
    private readonly List<int> _damageDealtPerBeast;

    public ApplyBoobyTrapShowableEvent(List<Beast> beasts, List<UIBeast> uiBeasts, List<int> damageDealtPerBeast) {
        _maybeBeasts = beasts;
        _maybeUIBeasts = uiBeasts;
        _trapEffects = new List<UIBoobyTrapEffect>();
        _damageDealtPerBeast = damageDealtPerBeast;
    }

    public override IEnumerator Play(UIManager uiManager, SfxManager sfxManager, CompetitiveSoundtrackManager competitiveSoundtrackManager, DialogueManager dialogueManager, CompetitivePlayer currentPlayer, float guardianCutInDuration) {
        // Inner coroutines are drained by hand so that each value they yield passes straight up to
        // whoever runs Play.
        var startCardEffectCoroutine = StartCardEffectCoroutine(uiManager);
        while (startCardEffectCoroutine.MoveNext()) {
            yield return startCardEffectCoroutine.Current;
        }

        // With no beasts, one effect is still shown, left under the world transform with null
        // targets.
        if (_maybeBeasts.Count > 0) {
            for (int i = 0; i < _maybeBeasts.Count; i++) {
                _trapEffects.Add(BoobyTrap(uiManager, _maybeBeasts[i], _maybeUIBeasts[i], uiManager.T(1f)));
            }
        } else {
            _trapEffects.Add(BoobyTrap(uiManager, null, null, uiManager.T(1f)));
        }

        sfxManager.PlayDefinitionWithName("CollapseCountdownTic_1", volume: 1.0f);
        uiManager.uiWorld.competitive.SetGuardianReaction(currentPlayer.region, GuardianReaction.Panicked);

        yield return new Delay(uiManager.T(2f));

        // This runs only after the 2 second wait, and it loops over the beast list again. An empty
        // list therefore changes no score, even though an untargeted effect was shown. Damage is
        // negated because the display is told the change, not the loss.
        for (int i = 0; i < _maybeBeasts.Count; i++) {
            uiManager.UpdateScoreDisplayAndBeast(-_damageDealtPerBeast[i], _maybeBeasts[i].element, _maybeUIBeasts[i], false);
        }

        foreach (UIBoobyTrapEffect trapEffect in _trapEffects) {
            Object.Destroy(trapEffect.gameObject);
        }
        _trapEffects.Clear();

        var endCardEffectCoroutine = EndCardEffectCoroutine(uiManager);
        while (endCardEffectCoroutine.MoveNext()) {
            yield return endCardEffectCoroutine.Current;
        }
    }

    /// <summary>
    /// The effect is created under the world and then moved under the beast when one is given.
    /// Durations come from time: with time 1, fade in and fade out take 1 while scale and explosion
    /// take 0.5.
    /// </summary>
    private UIBoobyTrapEffect BoobyTrap(UIManager uiManager, Beast maybeBeast, UIBeast maybeUIBeast, float time) {
        UIBoobyTrapEffect boobyTrap = Object.Instantiate(uiManager.uiWorld.competitive.boobyTrapEffectPrefab, uiManager.uiWorld.transform);
        if (maybeUIBeast != null) {
            boobyTrap.transform.parent = maybeUIBeast.transform;
        }

        boobyTrap.Activate(
            maybeTargetBeast: maybeBeast,
            maybeUIBeast: maybeUIBeast,
            cardActivation: false,
            fadeInDuration: time,
            scaleDuration: time * 0.5f,
            fadeOutDuration: time,
            explosionDuration: time * 0.5f
        );
        return boobyTrap;
    }
}
