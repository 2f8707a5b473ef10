/*
 * Lets an event inspect the pending showable events without changing them.
 */
using System.Collections.ObjectModel;

public interface IQueueAwareShowableEvent
{
    /// <summary>
    /// The read-only wrapper blocks adding or removing queued events.
    /// </summary>
    void ProcessQueue(ReadOnlyCollection<ShowableEventManager.ShowableEvent> showableEvents);
}
