/*
 * Plays a beast becoming fabulous. The become-fab UI is shown and transitioned, the beast's sound
 * and a fixed sound are played, a starburst runs, and then the score is boosted by popChange
 * before the UI is hidden. Before Play, ProcessQueue looks for a queued seen-new-beast event for
 * the same beast definition. If one is found, it is marked as ignored and the added-to-bestiary
 * banner is shown here, with 2 extra seconds of wait.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Collections.ObjectModel;

public class BecomeFabShowableEvent : BaseShowableEvent, IQueueAwareShowableEvent {
    private readonly UIBeast _uiBeast;
    private readonly Beast _beast;
    private readonly int _popChange;
    private ShowableEventManager.ShowableEvent _maybeSeenNewBeastEvent;

    public BecomeFabShowableEvent(UIBeast uiBeast, Beast beast, int popChange) {
        _uiBeast = uiBeast;
        _beast = beast;
        _popChange = popChange;
    }

    public void ProcessQueue(ReadOnlyCollection<ShowableEventManager.ShowableEvent> showableEvents) {
        _maybeSeenNewBeastEvent = showableEvents.FirstOrDefault(se =>
            se.maybeLegacyShowableEvent != null &&
            se.maybeLegacyShowableEvent.type == LegacyShowableEvent.Type.SeenNewBeast &&
            se.maybeLegacyShowableEvent.beast.definition == _beast.definition);
    }

    public override IEnumerator Play(
        UIManager uiManager,
        SfxManager sfxManager,
        CompetitiveSoundtrackManager competitiveSoundtrackManager,
        DialogueManager dialogueManager,
        CompetitivePlayer currentPlayer,
        float guardianCutInDuration) {
        var uiBecomeFab = uiManager.uiBecomeFab;
        uiBecomeFab.Show();
        uiBecomeFab.Setup(_beast, _popChange);

        yield return new Delay(uiManager.T(0.75f));
        yield return uiBecomeFab.StartTransition(uiManager.T(1f));

        yield return new Delay(uiManager.T(0.3f));
        uiBecomeFab.HeroAnim();

        // An exception from the beast's sound is logged and the rest of the sequence still plays.
        try {
            sfxManager.PlaySoundForBeast(_beast);
        } catch (Exception e) {
            Logging.LogException(e);
        }

        sfxManager.PlayDefinitionWithName("BeastBecomesFabulous", volume: 1f);

        // Unlike the other waits, the starburst gets an unscaled 0.3.
        yield return uiBecomeFab.Starburst(0.3f);
        yield return new Delay(uiManager.T(1f));

        if (MaybeRemoveSeenNewBeastShowableEvent()) {
            uiBecomeFab.ShowAddedToBestiary(sfxManager);
            yield return new Delay(uiManager.T(2f));
        }

        yield return new Delay(uiManager.T(0.5f));
        uiBecomeFab.BoostFab(uiManager, sfxManager, _popChange, uiManager.T(1.5f));
        sfxManager.PlayDefinitionWithName("DecorationGrow", volume: 1f);
        // The score update has zero duration while BoostFab animates over 1.5 seconds. The two
        // delays that follow add up to 2 seconds before cleanup.
        uiManager.UpdateScoreDisplayAndBeastAndDecoration(_popChange, _beast.element, _uiBeast, 0f);

        yield return new Delay(uiManager.T(1.5f));
        yield return new Delay(uiManager.T(0.5f));

        _uiBeast.UpdateScoreBg();
        MusicManager.instance.OnPlacedCompleted();
        uiBecomeFab.Hide();
    }

    /// <summary>
    /// Returns true only when a matching event was found, in which case it sets that event's ignore
    /// flag.
    /// </summary>
    private bool MaybeRemoveSeenNewBeastShowableEvent() {
        if (_maybeSeenNewBeastEvent != null) {
            _maybeSeenNewBeastEvent.ignore = true;
            return true;
        }

        return false;
    }
}
