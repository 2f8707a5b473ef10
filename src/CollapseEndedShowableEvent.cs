/*
 * Adds a 1.5 second pause when a collapse ends, but only if other events are still queued.
 * ProcessQueue records whether any queued entry is not this event, and Play waits only in that
 * case, otherwise finishing at once. If ProcessQueue has not run, _wait keeps its default of
 * false.
 */
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;

public class CollapseEndedShowableEvent : BaseShowableEvent, IQueueAwareShowableEvent {
    private bool _wait;

    public void ProcessQueue(ReadOnlyCollection<ShowableEventManager.ShowableEvent> showableEvents) {
        _wait = showableEvents.Where(se => se.maybeShowableEvent != this).Any();
    }

    public override IEnumerator Play(UIManager uiManager, SfxManager sfxManager, CompetitiveSoundtrackManager competitiveSoundtrackManager, DialogueManager dialogueManager, CompetitivePlayer currentPlayer, float guardianCutInDuration) {
        if (_wait) {
            yield return new Delay(uiManager.T(1.5f));
        }
    }
}
