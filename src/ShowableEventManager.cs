/*
 * Runs a queue of showable events of two kinds: BaseShowableEvents, which play through their own
 * Play coroutine, and legacy events, which are played by the switch in PlayLegacy.
 * PumpShowableEvents is itself an iterator that a caller steps through. On each pass it lets
 * queue-aware events see the queue, takes the front entry, marks it as playing and forwards its
 * yields, catching any exception thrown by a step. Skip state is set on the manager, passed to the
 * playing and queued events, applied to events added later, and read by legacy cases to leave out
 * camera close-ups. Static helpers build the migrate star flight and the pan down from the
 * constellation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Queues the showable events of a UI sequence and plays them in order inside it. An event that
/// throws is logged and the rest of the queue still plays.
/// </summary>
[Serializable]
public class ShowableEventManager
{
    /// <summary>
    /// One queued entry; exactly one of the two events is set. Entries marked ignore are passed
    /// over when their turn comes.
    /// </summary>
    public class ShowableEvent
    {
        public BaseShowableEvent maybeShowableEvent;
        public LegacyShowableEvent maybeLegacyShowableEvent;
        public bool ignore;

        public override string ToString()
        {
            return maybeShowableEvent != null ? maybeShowableEvent.GetType().Name : maybeLegacyShowableEvent + (ignore ? " (ignored)" : "");
        }
    }

    private readonly List<ShowableEvent> _queue = new List<ShowableEvent>();
    /// <summary>
    /// Keeps the entry whose steps are running, so that Skip and CancelSkip still reach it after it
    /// has left _queue.
    /// </summary>
    private ShowableEvent _playing;

    public bool skipping { get; private set; }

    public void Skip()
    {
        skipping = true;
        foreach (var se in PlayingAndQueued())
        {
            se.maybeShowableEvent.Skip();
        }
    }

    public void CancelSkip()
    {
        skipping = false;
        foreach (var se in PlayingAndQueued())
        {
            se.maybeShowableEvent.CancelSkip();
        }
    }

    IEnumerable<ShowableEvent> PlayingAndQueued()
    {
        // The playing entry goes first. Legacy entries are filtered out because only
        // BaseShowableEvent has Skip and CancelSkip.
        return (_playing != null ? _queue.Prepend(_playing) : _queue).Where(se => se.maybeShowableEvent != null).ToList();
    }

    public bool HasShowableEvents()
    {
        // Counts only the queued entries, so it is false while the last event is still playing.
        return _queue.Count > 0;
    }

    public void AddShowableEvent(BaseShowableEvent showableEvent)
    {
        if (skipping)
        {
            // An event added during a skip is skipped at once, to match those already queued.
            showableEvent.Skip();
        }
        _queue.Add(new ShowableEvent { maybeShowableEvent = showableEvent });
    }

    public void AddLegacyShowableEvent(LegacyShowableEvent legacyShowableEvent)
    {
        // Legacy events are not told about skipping; PlayLegacy reads the skipping flag itself.
        _queue.Add(new ShowableEvent { maybeLegacyShowableEvent = legacyShowableEvent });
    }

    public void ClearShowableEvents()
    {
        _queue.Clear();
        _playing = null;
    }

    /// <summary>
    /// Plays the queue from the front, including events queued while it plays.
    /// </summary>
    public IEnumerable<YieldInstruction> PumpShowableEvents()
    {
        var gm = GameManager.instance;
        while (_queue.Count > 0)
        {
            // This runs before the front entry is taken and before its ignore flag is checked, so
            // the queue-aware events see the entry about to play. The read-only view lets them
            // look at the list without changing its order.
            foreach (var aware in _queue.Select(se => se.maybeShowableEvent).OfType<IQueueAwareShowableEvent>().ToList())
            {
                aware.ProcessQueue(_queue.AsReadOnly());
            }

            var current = _queue[0];
            // The entry is removed before it plays, so events queued during its play go to the
            // back and are played by later passes of the while loop.
            _queue.RemoveAt(0);
            if (current.ignore)
            {
                continue;
            }

            _playing = current;
            Logging.LogInfo("ShowableEvent ", current);
            gm.uiManager._displayStateVerifier.LogShowableEvent(current);
            IEnumerator steps = current.maybeShowableEvent != null
                ? current.maybeShowableEvent.Play(gm.uiManager, gm.sfxManager, gm.competitiveSoundtrackManager, gm.dialogueManager, gm.playerManager.currentPlayer, BaseShowableEvent.DEFAULT_GUARDIAN_CUT_IN_DURATION)
                : PlayLegacy(gm.uiManager, gm.sfxManager, current.maybeLegacyShowableEvent);
            while (true)
            {
                // Only MoveNext is inside the try, because C# does not allow yield return inside a
                // try that has a catch. An exception ends only the current event, and the loop
                // goes on to the next entry.
                try
                {
                    if (!steps.MoveNext())
                    {
                        break;
                    }
                }
                catch (Exception e)
                {
                    Logging.LogException(e);
                    break;
                }
                // A step whose Current is not a YieldInstruction, such as a nested IEnumerator, is
                // forwarded as null.
                yield return steps.Current as YieldInstruction;
            }
            _playing = null;
            // a guardian reacts to an event only while it plays
            if (gm.competitive)
            {
                foreach (var player in gm.playerManager.players)
                {
                    gm.uiManager.uiWorld.competitive.GetGuardian(player.region).ClearReaction();
                }
            }
        }
    }

    IEnumerator PlayLegacy(UIManager uiManager, SfxManager sfxManager, LegacyShowableEvent se)
    {
        UIWorld uiWorld = uiManager.uiWorld;
        // Each case ends with its own wait. A type with no case does nothing and yields nothing.
        switch (se.type)
        {
            case LegacyShowableEvent.Type.SuccessElement:
                uiManager.UpdateScoreDisplayAndBeastAndDecoration(se.cappedChangeDueToElement, se.beast.element, se.uiBeast, uiManager.T(1f));
                yield return new Delay(uiManager.T(1f));
                break;
            case LegacyShowableEvent.Type.ResurrectBeast:
                // The new UI beast takes the old one's place before the old one is removed, and it
                // is given the beast's current pop.
                uiWorld.SubstituteUIBeast(se.resurrectionFromUIBeast, se.uiBeast);
                se.uiBeast.Resurrect(se.beast.pop);
                uiWorld.RemoveBeast(se.resurrectionFromUIBeast);
                uiManager.UpdateScoreDisplayAndBeastAndDecoration(se.beast.pop, se.beast.element, se.uiBeast, uiManager.T(1f));
                yield return new Delay(uiManager.T(1f));
                break;
            case LegacyShowableEvent.Type.BeastExtinct:
                // The sound plays even during a skip; only the close-up is left out.
                sfxManager.PlayDefinitionWithName("Extinct");
                if (!skipping)
                {
                    // The using block ends the hiding when the close-up finishes, so the rest of
                    // the world shows again. Random.Range on ints excludes its upper bound, so the
                    // key ends in a number from 1 to 9.
                    using (uiWorld.HideAllButForBlock(se.uiBeast))
                    {
                        uiManager.worldCamera.CutToBeast(se.uiBeast);
                        se.uiBeast.ShowExtinctZoomedUI(se.beast.name, Localizer.Value("game.zoom.itsadead" + UnityEngine.Random.Range(1, 10)));
                        yield return new Delay(uiManager.T(2f));
                        se.uiBeast.HideZoomedUI();
                        uiManager.worldCamera.CutToMainScreen();
                    }
                }
                // what the beast still shows leaves the score (a booby trap's blast has already taken it, leaving less than none)
                uiManager.UpdateScoreDisplay(-Mathf.Max(0, se.uiBeast.displayPop), se.beast.element);
                se.uiBeast.MakeExtinct();
                break;
            case LegacyShowableEvent.Type.CantUseBlock:
                yield return uiWorld.bigMessage.Show(se.text, uiManager.T(0.5f));
                yield return new Delay(uiManager.T(2f));
                yield return uiWorld.bigMessage.Hide(uiManager.T(0.5f));
                break;
            case LegacyShowableEvent.Type.MiracleAdded:
                se.miracle.AddUI();
                // the stars a miracle starts with count towards the co-op score (a guardian's score is its beasts' alone); a jealousy's stars arrive with its own event
                int startsWith = GameManager.instance.miracleManager.miraclesStartWith;
                if (se.miracle.ui != null)
                {
                    while (se.miracle.ui.displayedStored < startsWith) se.miracle.ui.IncrementDisplayedStored();
                }
                if (!GameManager.instance.competitive) uiManager.UpdateScoreDisplay(startsWith, BeastModel.Element.Air);
                yield return new Delay(uiManager.T(0.5f));
                break;
            case LegacyShowableEvent.Type.MiracleFailed:
                // a failed miracle's stars leave the co-op score with it
                if (!GameManager.instance.competitive) uiManager.UpdateScoreDisplay(-(se.miracle.ui != null ? se.miracle.ui.displayedStored : se.miracle.stored), BeastModel.Element.Air);
                se.miracle.Remove();
                yield return new Delay(uiManager.T(0.5f));
                break;
            case LegacyShowableEvent.Type.Victory:
                // With newPoints at 50 and pointsIncrease at 10, the transition shows 40 and then
                // the added 10.
                yield return uiManager.victoryTransition.Show(se.newPoints - se.pointsIncrease, se.pointsIncrease);
                uiManager.UpdateScoreDisplay(se.pointsIncrease, BeastModel.Element.Air);
                yield return new Delay(uiManager.T(0.5f));
                break;
            case LegacyShowableEvent.Type.SuccessMigrate:
                uiWorld.stars.ClearStars(true);
                uiWorld.stars.CreateStars(se.sourceUIBeast1.transform.position, se.beast.identity.cursed ? 0 : se.beast.pop, 0, se.beast.identity.cursed ? se.beast.pop : 0);
                // The source's displayed pop leaves the score before its UI beast is removed.
                uiManager.UpdateScoreDisplayAndBeastAndDecoration(-se.sourceUIBeast1.displayPop, se.sourceBeast1.element, se.sourceUIBeast1, uiManager.T(1f));
                uiWorld.RemoveBeast(se.sourceUIBeast1);
                // The result is non-null only when the tutorial pauses, and only then is it waited
                // on.
                var pausedForTut = GameManager.instance.cooperativeTutorialManager.MaybeShowFireflyFeedbackForMigrate(se);
                if (pausedForTut != null)
                {
                    yield return pausedForTut;
                }
                var destinations = MakeMigrateCrossDestinations(uiManager, se.beast, se.uiBeast);
                uiWorld.stars.TravelToBeastsStaggered(destinations, true);
                // Waits for the latest landing: with a pop of 4, that is T(2) + 3·T(0.3).
                yield return new Delay(destinations.Max(d => d.duration));
                // Undoes the +0.05 pitch step that each landing star added.
                sfxManager.ResetPitchOffset("DecorationGrow");
                uiWorld.stars.ClearStars(true);
                yield return new Delay(uiManager.T(0.3f));
                if (!skipping)
                {
                    using (uiWorld.HideAllButForBlock(se.uiBeast))
                    {
                        uiManager.worldCamera.CutToBeast(se.uiBeast);
                        se.uiBeast.ShowNewCrossedMigratedBeastZoomedUI(se.beast.name, Localizer.Value("game.havemigrated", new Dictionary<string, string> { { "frombeast", se.sourceBeast1.name } }));
                        yield return new Delay(uiManager.T(3f));
                        se.uiBeast.HideZoomedUI();
                        uiManager.worldCamera.CutToMainScreen();
                    }
                }
                break;
            case LegacyShowableEvent.Type.MiracleReroll:
                se.miracle.ActuallyReroll();
                yield return new Delay(uiManager.T(0.5f));
                break;
            case LegacyShowableEvent.Type.SeenNewBeast:
                uiWorld.bestiaryStamp.SetActive(true);
                sfxManager.PlayDefinitionWithName("AddedToBestiary", 1);
                yield return new Delay(uiManager.T(2f));
                uiWorld.bestiaryStamp.SetActive(false);
                break;
            case LegacyShowableEvent.Type.ApplyPlaceholderCard:
                yield return new Delay(uiManager.T(0.5f));
                break;
            case LegacyShowableEvent.Type.WeatherUpdate:
                sfxManager.PlayDefinitionWithName("WeatherChange");
                yield return new Delay(uiManager.T(1f));
                break;
            case LegacyShowableEvent.Type.FailedSelection:
                var failure = GameManager.instance.dialogueManager.GetCardFailureDialogueSequence(se.playedCard.action, se.playedCard.player.region);
                // The dialogue event is played inline and its yields are forwarded. An exception
                // from it ends this event through the pump's catch.
                var dialogue = new ShowDialogueSequenceShowableEvent(failure).Play(uiManager, sfxManager, GameManager.instance.competitiveSoundtrackManager, GameManager.instance.dialogueManager, se.playedCard.player, BaseShowableEvent.DEFAULT_GUARDIAN_CUT_IN_DURATION);
                while (dialogue.MoveNext())
                {
                    yield return dialogue.Current;
                }
                break;
            case LegacyShowableEvent.Type.CardResultGuardianCutinCustomText:
                uiManager.ShowGuardianSpeech(se.playedCard.player, se.text);
                yield return new Delay(uiManager.T(BaseShowableEvent.DEFAULT_GUARDIAN_CUT_IN_DURATION));
                uiManager.HideGuardianSpeech();
                break;
        }
    }

    /// <summary>
    /// Pans the camera from the constellation back down to the world once its stars have faded
    /// in. With exiting and not save, the stars are cleared, as nothing will carry them on.
    /// </summary>
    public static IEnumerator PanDownFromConstellation(UIManager uiManager, bool save, bool exiting)
    {
        yield return uiManager.uiWorld.stars.FadeInStars(uiManager.T(0.5f));
        yield return uiManager.RemoveConstellationCameraTarget(uiManager.T(0.7f));
        // After the pan the stars stay in place unless the caller is exiting without saving.
        if (exiting && !save)
        {
            uiManager.uiWorld.stars.ClearStars(true);
        }
    }

    /// <summary>
    /// One destination a star of the beast's pop, staggered T(0.3) apart after T(2); each star
    /// that lands shows the beast and adds a point to it, the score and the decoration.
    /// </summary>
    public static List<Stars.BeastCountDurations> MakeMigrateCrossDestinations(UIManager uiManager, Beast beast, UIBeast uiBeast)
    {
        var variety = beast.identity.cursed ? Star.Variety.Cursed : Star.Variety.Normal;
        var destinations = new List<Stars.BeastCountDurations>();
        // A pop of 0 gives an empty list.
        for (int i = 0; i < beast.pop; i++)
        {
            // The lambda needs a copy of i: a for-loop variable is one variable shared by every
            // lambda made in the loop, so without the copy each star would see the final i.
            int index = i;
            destinations.Add(new Stars.BeastCountDurations
            {
                uiB = uiBeast.transform,
                count = 1,
                starVariety = variety,
                duration = uiManager.T(2f) + i * uiManager.T(0.3f),
                onComplete = star =>
                {
                    star.gameObject.SetActive(false);
                    if (index == 0)
                    {
                        uiBeast.Show();
                    }
                    uiManager.UpdateScoreDisplayAndBeastAndDecoration(1, beast.element, uiBeast, uiManager.T(0.2f));
                    // Particles are left out while events are being skipped, but the score still
                    // rises.
                    if (!uiManager.skippingShowableEvents)
                    {
                        uiBeast.PlayStarsEnterParticles(null, variety);
                    }
                    // The volume rises with each star: with a pop of 4, the first star plays at
                    // Lerp(0.5, 1, 0.25) = 0.625 and the last at 1. The pitch step after it lifts
                    // every playing copy of this sound, so each later star sounds higher.
                    GameManager.instance.sfxManager.PlayDefinitionWithName("DecorationGrow", Mathf.Lerp(0.5f, 1f, (index + 1f) / beast.pop));
                    GameManager.instance.sfxManager.SetPlayingSoundPitchRelative("DecorationGrow", 0.05f);
                }
            });
        }
        return destinations;
    }
}
