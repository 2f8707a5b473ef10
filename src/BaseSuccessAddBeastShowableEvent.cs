/*
 * Base for events that add a beast. ProcessQueue looks through the queued events for a
 * seen-new-beast legacy event about the same beast definition and keeps the first one it finds.
 * CompletePlacement then hands that event on, so the reveal flags it ignored and shows the
 * bestiary stamp. The stamp therefore depends on ProcessQueue having run before placement.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

[Serializable]
public abstract class BaseSuccessAddBeastShowableEvent : BaseShowableEvent, IQueueAwareShowableEvent
{
    public readonly BeastDefinition _beastDefinition;
    public ShowableEventManager.ShowableEvent _maybeSeenNewBeastEvent;

    public BaseSuccessAddBeastShowableEvent(BeastDefinition beastDefinition)
    {
        _beastDefinition = beastDefinition;
    }

    public void ProcessQueue(ReadOnlyCollection<ShowableEventManager.ShowableEvent> showableEvents)
    {
        // With a null definition the stored event is left as it was, so no new match is looked
        // for.
        if (_beastDefinition == null) return;

        // Only the first match is kept; if none is found the field becomes null and no stamp is
        // shown.
        _maybeSeenNewBeastEvent = showableEvents.FirstOrDefault(se =>
            se.maybeLegacyShowableEvent != null &&
            se.maybeLegacyShowableEvent.type == LegacyShowableEvent.Type.SeenNewBeast &&
            se.maybeLegacyShowableEvent.beast.definition == _beastDefinition
        );
    }

    /// <summary>
    /// This overload always pauses before the zoom and passes whatever ProcessQueue stored.
    /// </summary>
    protected IEnumerator CompletePlacement(UIManager uiManager, SfxManager sfxManager, UIBeast uiBeast, Beast beast)
    {
        var completePlacementCoroutine = CompletePlacement(uiManager, sfxManager, uiBeast, beast, true, _maybeSeenNewBeastEvent);
        while (completePlacementCoroutine.MoveNext())
        {
            yield return completePlacementCoroutine.Current;
        }
    }
}
