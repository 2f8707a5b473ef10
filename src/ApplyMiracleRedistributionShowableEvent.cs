/*
 * Animates a redistribution miracle. Stars leave each source beast and are drawn into a portal,
 * then come back out to each destination beast. ProcessQueue has to run before Play, because Play
 * iterates the list ProcessQueue fills. Play builds one UISingleBeastRedistribution per index of
 * the parallel lists and drives the portal through its appear, absorb, reverse, emit and disappear
 * phases. It then destroys the spawned objects, clears the stars and runs CompletePlacement for
 * each matching queued event.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;
using static BeastModel;

[System.Serializable]
public class ApplyMiracleRedistributionShowableEvent : BaseShowableEvent, IQueueAwareShowableEvent
{
    private const float PULSE_DURATION = 0.3f;

    /// <summary>
    /// The five lists are parallel: Play reads index i from each, so every list needs at least as
    /// many entries as _sourceBeasts. _replacedUIBeasts entries may be null, which
    /// UISingleBeastRedistribution.Init checks.
    /// </summary>
    public readonly List<Beast> _sourceBeasts;
    public readonly List<UIBeast> _sourceUIBeasts;
    public readonly List<Beast> _desinationBeasts;
    public readonly List<UIBeast> _destinationUIBeasts;
    public readonly List<UIBeast> _replacedUIBeasts;

    public List<ShowableEventManager.ShowableEvent> _seenNewBeastShowableEvents;

    public ApplyMiracleRedistributionShowableEvent(
        List<Beast> sourceBeasts,
        List<UIBeast> sourceUIBeasts,
        List<Beast> desinationBeasts,
        List<UIBeast> destinationUIBeasts,
        List<UIBeast> replacedUIBeasts
    )
    {
        _sourceBeasts = sourceBeasts;
        _sourceUIBeasts = sourceUIBeasts;
        _desinationBeasts = desinationBeasts;
        _destinationUIBeasts = destinationUIBeasts;
        _replacedUIBeasts = replacedUIBeasts;
    }

    public void ProcessQueue(ReadOnlyCollection<ShowableEventManager.ShowableEvent> showableEvents)
    {
        // Keeps only queued legacy SeenNewBeast events whose UI beast is one of this miracle's
        // destinations, so their placement plays at the end of this event. Events with no legacy
        // payload are skipped.
        _seenNewBeastShowableEvents = showableEvents
            .Where(se => (
                se.maybeLegacyShowableEvent != null
                && se.maybeLegacyShowableEvent.type == LegacyShowableEvent.Type.SeenNewBeast
                && _destinationUIBeasts.Contains(se.maybeLegacyShowableEvent.uiBeast)
            ))
            .ToList();
    }

    public override IEnumerator Play(
        UIManager uiManager,
        SfxManager sfxManager,
        CompetitiveSoundtrackManager competitiveSoundtrackManager,
        DialogueManager dialogueManager,
        CompetitivePlayer currentPlayer,
        float guardianCutInDuration
    )
    {
        uiManager.uiWorld.constellation.FadeOutSockets(uiManager.T(0.7f));
        yield return uiManager.RemoveConstellationCameraTarget(uiManager.T(1f));

        // Takes each distinct element across sources and destinations, so a guardian on both sides
        // is set to Awed only once.
        IEnumerable<BeastModel.Element> regions = _sourceBeasts.Concat(_desinationBeasts).Select(b => b.element).Distinct();
        foreach (BeastModel.Element element in regions)
        {
            SetGuardianReaction(uiManager, element, GuardianReaction.Awed);
        }

        // The portal is parented to the same transform whose position the star flights use as
        // their target.
        UIRedistributionPortal portal = GameObject.Instantiate<UIRedistributionPortal>(uiManager.uiWorld.competitive.redistributionPortalPrefab, uiManager.uiWorld.competitive.miracleOfRedistributionStarDestination);
        portal.Init(uiManager, sfxManager);

        List<UISingleBeastRedistribution> redistributions = new List<UISingleBeastRedistribution>();

        portal.Appear(uiManager.T(0.25f));
        yield return new Delay(uiManager.T(PULSE_DURATION));

        // All redistribution objects are created and initialised before any animation. Init may
        // already move destination UI beasts into the slots of replaced beasts.
        for (int i = 0; i < _sourceBeasts.Count; ++i)
        {
            UISingleBeastRedistribution redistribution = GameObject.Instantiate<UISingleBeastRedistribution>(uiManager.uiWorld.competitive.singleBeastRedistributionPrefab);

            redistribution.Init(
                uiManager,
                sfxManager,
                _sourceBeasts[i],
                _sourceUIBeasts[i],
                _desinationBeasts[i],
                _destinationUIBeasts[i],
                _replacedUIBeasts[i]
            );

            redistributions.Add(redistribution);
        }

        // Sources start 0.25 apart. The first arriving star of each source calls back to pulse the
        // portal, so there is one pulse per source.
        foreach (UISingleBeastRedistribution redistribution in redistributions)
        {
            redistribution.PlayStarsMovingToPortal(() =>
            {
                portal.PulseForAbsorb(uiManager.T(PULSE_DURATION));
            });

            yield return new Delay(uiManager.T(0.25f));
        }

        yield return new Delay(uiManager.T(1f));

        // Halfway through the 2-unit reversal the portal flips its rotation and starts emitting.
        // The extra 0.5 wait follows before the first destination emits.
        portal.ReverseDirection(uiManager.T(2f));
        yield return new Delay(uiManager.T(2f));

        yield return new Delay(uiManager.T(0.5f));
        // Each destination gets an emit pulse as its stars leave the portal, again staggered by
        // 0.25.
        foreach (UISingleBeastRedistribution redistribution in redistributions)
        {
            portal.PulseForEmit(uiManager.T(PULSE_DURATION));
            redistribution.PlayStarsMovingFromPortal(uiManager);
            yield return new Delay(uiManager.T(0.25f));
        }

        yield return new Delay(uiManager.T(1f));

        portal.Disappear(uiManager.T(0.25f));
        yield return new Delay(uiManager.T(1.3f));

        // This point comes after the 0.25 disappear plus a 1.3 wait. A redistribution whose
        // outward timer is still running cancels it in its own OnDestroy.
        foreach (UISingleBeastRedistribution redistribution in redistributions)
        {
            GameObject.Destroy(redistribution.gameObject);
        }
        GameObject.Destroy(portal.gameObject);

        // Clears the stars left over from the emission flights before the placements start.
        uiManager.uiWorld.stars.ClearStars(true);

        // Passed as true to CompletePlacement for the first queued event only, and false for the
        // rest.
        bool firstSeenNewBeastShowableEvent = true;
        foreach (ShowableEventManager.ShowableEvent showableEvent in _seenNewBeastShowableEvents)
        {
            UIBeast uiBeast = showableEvent.maybeLegacyShowableEvent.uiBeast;
            Beast beast = showableEvent.maybeLegacyShowableEvent.beast;
            IEnumerator completePlacementCoroutine = CompletePlacement(uiManager, sfxManager, uiBeast, beast, firstSeenNewBeastShowableEvent, showableEvent);
            // The nested coroutine is stepped by hand, so each value it yields passes straight out
            // of this one.
            while (completePlacementCoroutine.MoveNext())
            {
                yield return completePlacementCoroutine.Current;
            }
            firstSeenNewBeastShowableEvent = false;
        }
    }

}
