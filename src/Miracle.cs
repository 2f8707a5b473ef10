/*
 * A Miracle is one challenge tied to a category and optionally to one player; it starts
 * BeforeLive, becomes Live, and ends Passed or Failed. PopulateFromDefinition copies a
 * definition's settings and subscribes handlers to game manager events based on the behaviour, and
 * CleanUpBehaviour removes those subscriptions, so it must run before the behaviour changes or the
 * miracle is removed. Each frame Update runs the per-frame routine for the current behaviour,
 * while the piece-presented, before-piece and piece-played handlers make the miracle Live and
 * decide whether it passes or fails. The presence state gates this work: Background makes the
 * handlers return early and drops the UI, and any card manager state other than Idle pauses the
 * miracle and stops its haste tick audio. The audio callback counts haste ticks, and the timing
 * behaviours compare that count against duration.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public partial class Miracle
{

    /// <summary>
    /// Lifecycle of one round; it should be changed through SetState so the UI, when present, shows
    /// the same state.
    /// </summary>
    public enum State
    {
        BeforeLive,
        Live,
        Passed,
        Failed
    }

    /// <summary>
    /// Used only by the HoldButton behaviour: chosen when the placement timer starts from whether
    /// the hold button is down, then read when the piece is placed.
    /// </summary>
    public enum HoldState
    {
        NotPlaced,
        Failing,
        Passing,
    }

    public enum PresenceState
    {
        Background, // not in foredround, so no UI displayed
        ForegroundRunning, // in the foreground, no overlay up - miracle is running (ticks happening etc)
        ForegroundPaused, // in the foreground, pieces being played, so ticks should be paused?
    }

    public State state;
    /// <summary>
    /// Reset to null when a HoldButton definition is applied; OnStartPlacedTimer restores holdState
    /// from it only when it has a value.
    /// </summary>
    public HoldState? prevHoldState;
    /// <summary>
    /// Starts as ForegroundRunning; Background makes every event handler return early, and
    /// ForegroundPaused stops per-frame timing and the haste tick.
    /// </summary>
    public PresenceState _presenceState;

    public MiracleManager.MiracleCategory category; // settable on new(), only
    public MiracleBehaviour behaviour; // this is where the behaviour of the miracle is applied
    public MiracleManager.MiracleDefinition definition;
    public CompetitivePlayer beneficiaryPlayer; // can be null for all-player miracles
    /// <summary>
    /// For the timing behaviours this is counted in haste ticks, because it is compared against
    /// hasteTickCounter, not against seconds.
    /// </summary>
    public float duration;
    public int count;
    public UIMiracle ui;

    /// <summary>
    /// Counts placed pieces for every behaviour except NewlyPlaced; it is passed to
    /// DealMiracleDefinition when rerolling.
    /// </summary>
    public int turnCount;
    public int stored;

    /// <summary>
    /// Bounds in seconds for Random.Range when picking the wait before the next moon; the
    /// definition overwrites all these moon settings.
    /// </summary>
    public float minMoonWaitInterval = 5f;
    public float maxMoonWaitInterval = 5f;
    /// <summary>
    /// Set to zero when a piece round begins, so the first moon of a round appears on the first
    /// Live update.
    /// </summary>
    float currentMoonWaitInterval;
    public float moonDuration = 5f;
    /// <summary>
    /// Moved forward by each frame's deltaTime while play is collapsed, covered by the tutorial
    /// overlay or not running, so elapsed time stays frozen.
    /// </summary>
    float currentMoonStartTime;
    public float fullMoonChance = 0.25f;
    /// <summary>
    /// Null while no moon is shown; true for a full moon that must be pressed, false for a crescent
    /// that must not be.
    /// </summary>
    public bool? fullMoon;
    public bool pressed;
    /// <summary>
    /// True during the wait before a moon is created, false while a moon is showing.
    /// </summary>
    bool waiting;
    bool over;
    int passedCount;

    public HoldState _holdState;
    /// <summary>
    /// The UI is refreshed only when the value actually changes, and ui must be non-null at that
    /// point.
    /// </summary>
    public HoldState holdState
    {
        get { return _holdState; }
        set
        {
            if (_holdState != value)
            {
                _holdState = value;
                ui.UpdateHoldButton();
            }
            _holdState = value;
        }
    }

    MiracleManager mm;

    // state for haste ticks
    int hasteTickCounter;
    /// <summary>
    /// Seconds between the last haste tick and the next, as reported by the audio callback.
    /// </summary>
    float timeUntilNextTick;
    /// <summary>
    /// Counts down from timeUntilNextTick each running frame, so hasteCounterDelta /
    /// timeUntilNextTick is the fraction of the current tick still left.
    /// </summary>
    float hasteCounterDelta; 
    /// <summary>
    /// Played and mutated while live; swapped to the urgent sound near the end and restored from
    /// hasteTickNonUrgentClean on Pass.
    /// </summary>
    BeastSoundtrackDefinition internalHasteTick;
    BeastSoundtrackDefinition internalUrgentHasteTick;
    BeastSoundtrackDefinition hasteTickNonUrgentClean;


    /// <summary>
    /// Time of the last placement timer cancel, used to spot a timer restart within 0.2 seconds.
    /// </summary>
    float cancelTime;

    /// <summary>
    /// The haste tick definitions are copied into new instances created here, so later Copy calls
    /// on internalHasteTick act on this miracle's own instances, not on the definitions passed in.
    /// ui is still null here, so SetState only records the state.
    /// </summary>
    public Miracle(MiracleManager mm, MiracleManager.MiracleCategory category, CompetitivePlayer beneficiaryPlayer, BeastSoundtrackDefinition hasteTick, BeastSoundtrackDefinition urgentHasteTick)
    {
        this.mm = mm;
        this.category = category;
        this.beneficiaryPlayer = beneficiaryPlayer;

        // haste tick copy
        internalHasteTick = ScriptableObject.CreateInstance<BeastSoundtrackDefinition>();
        internalHasteTick.Copy(hasteTick);

        // create clean version of non haste tick
        hasteTickNonUrgentClean = ScriptableObject.CreateInstance<BeastSoundtrackDefinition>();
        hasteTickNonUrgentClean.Copy(hasteTick);

        // urgent haste tick copy
        internalUrgentHasteTick = ScriptableObject.CreateInstance<BeastSoundtrackDefinition>();
        internalUrgentHasteTick.Copy(urgentHasteTick);

        SetState(State.BeforeLive);

        // we don't know what to do next, but it isn't this
        behaviour = MiracleBehaviour.NewlyPlaced;

        turnCount = 0;
        stored = GameManager.instance.miracleManager.miraclesStartWith;

        _presenceState = PresenceState.ForegroundRunning; // for now, since we add the ui immediately
    }

    public void SetState(State newState)
    {
        state = newState;
        if (ui != null)
        {
            ui.UpdateState(state);
        }
    }

    /// <summary>
    /// Only four behaviours do per-frame work; the others are driven entirely by the game events
    /// subscribed in PopulateFromDefinition.
    /// </summary>
    public void Update()
    {
        switch (behaviour)
        {
            case MiracleBehaviour.FullTiming:
                UpdateFullTiming();
                break;

            case MiracleBehaviour.PlacementTiming:
                UpdatePlacementTiming();
                break;

            case MiracleBehaviour.PlacedCleanly:
                UpdatePlacedCleanly();
                break;

            case MiracleBehaviour.HitMoons:
                UpdateHitMoons();
                break;
        }
    }

    /// <summary>
    /// Does nothing in the background; otherwise it creates the UI hidden, and OnPiecePlayed later
    /// shows it with Hide(false).
    /// </summary>
    public void AddUI()
    {
        if (_presenceState == PresenceState.Background)
        {
            return;
        }
        ui = GameManager.instance.uiManager.AddMiracle(this);
        ui.gameObject.SetActive(true);
        ui.Appear();
        ui.Hide(true);
        ui.SetIconState(category, State.BeforeLive);
    }

    /// <summary>
    /// The ui field keeps pointing at the removed UI object, so a later AddUI replaces it.
    /// </summary>
    public void Background()
    {
        if (_presenceState != PresenceState.Background)
        {
            _presenceState = PresenceState.Background;
            if (ui != null)
            {
                ui.Remove();
                // technically we should delete it
            }
        }
    }

    /// <summary>
    /// Going from Background or ForegroundPaused sets ForegroundRunning directly and creates a new
    /// UI, without the haste tick restart that SetPresenceState performs.
    /// </summary>
    public void Foreground()
    {
        // we need to be entering into a foreground state
        if (_presenceState != PresenceState.ForegroundRunning)
        {
            _presenceState = PresenceState.ForegroundRunning;
            AddUI();
        }
    }

    /// <summary>
    /// Detaching the callback stops hasteTickCounter from advancing.
    /// </summary>
    public void StopHasteTick()
    {
        var sampleInfo = MusicManager.instance.StopMiracleTick(internalHasteTick);
        sampleInfo.onAudioTrigger -= MiracleTickCallback;
    }

    /// <summary>
    /// Accepted only for a Live, running HitMoons miracle while a moon is showing. On a full moon
    /// the first press marks it pressed and later presses are ignored; on a crescent the miracle
    /// fails and fullMoon is cleared, so the next update does not also judge that moon.
    /// </summary>
    public void OnPressMoon()
    {
		if (state == State.Live && _presenceState == PresenceState.ForegroundRunning && behaviour == MiracleBehaviour.HitMoons && fullMoon.HasValue) {
			if (fullMoon.Value) { // full moon
				if (!pressed) {
					pressed = true;
					ui.SetMoonPressedPassed();
					GameManager.instance.sfxManager.PlayDefinitionWithName ("MiraclePass", 1f);
				}
			}
			else { // crescent is Evil
				ui.SetMoonPressedFailed ();
				Fail ();
				fullMoon = null;
			}
		}
		else {
			Logging.LogError ("OnPressMoon but shouldn't be", state.ToString(), " ", behaviour.ToString ());
		}
    }
    
    /// <summary>
    /// A Free miracle is logged as an error but is still failed.
    /// </summary>
    public void Fail()
    {
        if (behaviour == MiracleBehaviour.Free)
        {
            Logging.LogError("Failing Free miracle");
        }

        GameManager.instance.sfxManager.PlayDefinitionWithName("MiracleFail", 1f);
        SetState(State.Failed);
    }

    /// <summary>
    /// Unsubscribes first so no handler fires on a miracle that is leaving the manager's list; if
    /// it was not in the list, that is only logged.
    /// </summary>
    public void Remove()
    {
        CleanUpBehaviour();
        if (ui != null)
        {
            ui.Remove();
        }

        bool didRemove = mm.currentMiracles.Remove(this);
        if (!didRemove) {
            Logging.LogError("Miracle " + ToString() + " not in current mircales");
        }
    }

    /// <summary>
    /// A category mismatch is only logged; the definition is still applied. Every behaviour
    /// subscribes to before-piece, placed, card state and stack events, and HoldButton and
    /// PlacementTiming add the piece-presented event.
    /// </summary>
    public void PopulateFromDefinition(MiracleManager.MiracleDefinition definition)
    {
        if (category != definition.category)
        {
            Logging.LogError("Populating Miracle, but it has the wrong category this:" + category + " definition:" + definition.category);
        }
        this.definition = definition;
        behaviour = definition.behaviour;
        duration = definition.duration;
        count = definition.count;
        minMoonWaitInterval = definition.minMoonWaitInterval;
        maxMoonWaitInterval = definition.maxMoonWaitInterval;
        moonDuration = definition.moonDuration;
        fullMoonChance = definition.fullMoonChance;

        // common behaviours
        if (behaviour == MiracleBehaviour.HoldButton)
        {
            GameManager.instance.piecePresentingManager.onPiecePresented += OnPiecePresented;

            GameManager.instance.piecePlacementManager.onStartPlacedTimer += OnStartPlacedTimer;
            GameManager.instance.piecePlacementManager.onCancelPlacedTimer += OnCancelPlacedTimer;

            holdState = HoldState.NotPlaced;
            prevHoldState = null;
        }

        if (behaviour == MiracleBehaviour.PlacementTiming)
        {
            GameManager.instance.piecePresentingManager.onPiecePresented += OnPiecePresented;

            hasteTickCounter = -1;
            // With the counter at -1 and both times at 10 the ratio is 1, so the remaining time
            // shows exactly duration until the first tick arrives.
            timeUntilNextTick = hasteCounterDelta = 10f;
        }

        if (behaviour == MiracleBehaviour.FullTiming)
        {
            hasteTickCounter = -1;
            timeUntilNextTick = hasteCounterDelta = 10f;
        }

        if (behaviour == MiracleBehaviour.AccelerometerMovement)
        {
        }
        
        GameManager.instance.onGameBeforePiece += OnGameBeforePiece;

        GameManager.instance.piecePlacementManager.onPlaced += OnPiecePlayed;

        // we check against this to allow overlays to come up and not fail anything
        GameManager.instance.cardManager.onStateChanged += OnCardManagerStateChanged;
        GameManager.instance.stackManager.onStackChanged += OnCardManagerStackChanged;
    }

    /// <summary>
    /// Chooses the events to remove from the current behaviour, so it must run before behaviour is
    /// overwritten or some handlers stay subscribed.
    /// </summary>
    public void CleanUpBehaviour()
    {
        // common behaviours
        if (behaviour == MiracleBehaviour.HoldButton)
        {
            GameManager.instance.piecePresentingManager.onPiecePresented -= OnPiecePresented;

            GameManager.instance.piecePlacementManager.onStartPlacedTimer -= OnStartPlacedTimer;
            GameManager.instance.piecePlacementManager.onCancelPlacedTimer -= OnCancelPlacedTimer;
        }

        if (behaviour == MiracleBehaviour.PlacementTiming)
        {
            GameManager.instance.piecePresentingManager.onPiecePresented -= OnPiecePresented;
        }

        GameManager.instance.piecePlacementManager.onPlaced -= OnPiecePlayed;
        GameManager.instance.onGameBeforePiece -= OnGameBeforePiece;

        // we check against this to allow overlays to come up and not fail anything
        GameManager.instance.cardManager.onStateChanged -= OnCardManagerStateChanged;
        GameManager.instance.stackManager.onStackChanged -= OnCardManagerStackChanged;

        // stop sounds that might be playing
        GameManager.instance.sfxManager.StopSoundEffect("MiracleTick");
    }

    /// <summary>
    /// Failed miracles are not rerolled; otherwise a UI event is queued, and ActuallyReroll runs
    /// when that event is shown.
    /// </summary>
    public void QueueReroll()
    {
        if (state != State.Failed)
        {
            GameManager.instance.uiManager.AddLegacyShowableEvent(new LegacyShowableEvent(){ type = LegacyShowableEvent.Type.MiracleReroll, miracle = this});
        }
    }

    /// <summary>
    /// The previous definition and behaviour go to DealMiracleDefinition, and cleanup runs before
    /// repopulating because it reads the old behaviour. A Free definition passes immediately.
    /// </summary>
    public void ActuallyReroll()
    {
        MiracleManager.MiracleDefinition prevDefinition = definition;
        MiracleBehaviour prevBehaviour = behaviour;

        CleanUpBehaviour();

        MiracleManager.MiracleDefinition newDefinition = mm.DealMiracleDefinition(category, turnCount, prevDefinition, prevBehaviour);
        PopulateFromDefinition(newDefinition);

        SetState(State.BeforeLive);
        if (behaviour == MiracleBehaviour.Free)
        {
            SetState(State.Passed);
        }
    }

    /// <summary>
    /// A restart within 0.2 seconds of a cancel with a saved hold state restores that state; any
    /// other start judges by whether the hold button is down right now.
    /// </summary>
    private void OnStartPlacedTimer()
    {
        if (Time.time - cancelTime < 0.2f && prevHoldState.HasValue)
        {
            // went from not placed to cancelled
            holdState = prevHoldState.Value;
        }
        else
        {
            holdState = ui.holdButtonDown ? Miracle.HoldState.Passing : Miracle.HoldState.Failing;
        }
    }

    private void OnCancelPlacedTimer()
    {
        cancelTime = Time.time;

        holdState = Miracle.HoldState.NotPlaced;
    }

    /// <summary>
    /// Fails once the tick count reaches duration, but waits while the placement timer runs, so a
    /// piece being placed can still pass it.
    /// </summary>
    private void UpdateFullTiming()
    {
        if (state == State.Live && _presenceState == PresenceState.ForegroundRunning)
        {
            int currCounter = hasteTickCounter;
            // Example: duration 10, counter 3 and half the current tick left give 10 - (3 + 1 -
            // 0.5) = 6.5; the result is clamped to the range 0 to duration.
            float hasteRemaining = Mathf.Min(duration, Mathf.Max(duration - (currCounter + 1 - (hasteCounterDelta / timeUntilNextTick)), 0));
            ui.UpdateTimeRemaining(hasteRemaining, State.Live);

            hasteCounterDelta -= Time.deltaTime;

            if (currCounter >= duration && !GameManager.instance.piecePlacementManager.placementTimerRunning)
            {
                Fail();
                var sampleInfo = MusicManager.instance.StopMiracleTick(internalHasteTick);
                sampleInfo.onAudioTrigger -= MiracleTickCallback;
            }
        }
    }

    /// <summary>
    /// Counts down only while a piece is presented, and fails as soon as the tick count reaches
    /// duration.
    /// </summary>
    private void UpdatePlacementTiming()
    {
        if (state == State.Live && _presenceState == PresenceState.ForegroundRunning && GameManager.instance.state == GameManager.State.GamePiecePresented)
        {
            int currCounter = hasteTickCounter;
            float hasteRemaining = Mathf.Min(duration, Mathf.Max(duration - (currCounter + 1 - (hasteCounterDelta / timeUntilNextTick)), 0));
            ui.UpdateTimeRemaining(hasteRemaining, State.Live);

            hasteCounterDelta -= Time.deltaTime;

            if (currCounter >= duration)
            {
                Fail();
                var sampleInfo = MusicManager.instance.StopMiracleTick(internalHasteTick);
                sampleInfo.onAudioTrigger -= MiracleTickCallback;
            }
        }
    }

    /// <summary>
    /// Live while a piece is presented; passes when the piece is placed on its first attempt, and
    /// fails as soon as its placement timer starts a second time (it was cancelled before).
    /// </summary>
    private void UpdatePlacedCleanly()
    {
        if (_presenceState != PresenceState.ForegroundRunning)
        {
            return;
        }
        if (state == State.BeforeLive && GameManager.instance.state == GameManager.State.GamePiecePresented)
        {
            SetState(State.Live);
        }
        else if (state == State.Live)
        {
            if (GameManager.instance.piecePlacementManager.placementAttempts > 1)
            {
                Fail();
            }
            else if (GameManager.instance.state == GameManager.State.GamePiecePlayed)
            {
                Pass();
            }
        }
    }

    /// <summary>
    /// Example with a 5 second wait and moonDuration 5: for elapsed 0 to 5 it waits, at 5 a moon is
    /// created, from 5 to 10 the moon shows progress (elapsed - 5) / 5, and after 10 it is
    /// destroyed. An unpressed full moon then fails the miracle; any other moon starts a new wait.
    /// </summary>
    private void UpdateHitMoons()
    {
        if (state == State.Live)
        {

			if (GameManager.instance.collapseManager.collapsed || GameManager.instance.uiManager.tutorialOverlay.visible || _presenceState != PresenceState.ForegroundRunning)
			{
				currentMoonStartTime += Time.deltaTime;
			}

            float elapsed = Time.time - currentMoonStartTime;
            bool moonInTransit = elapsed - currentMoonWaitInterval < 0f;

            if (!moonInTransit && waiting)
            {
                waiting = false;
                // With fullMoonChance 0.25, about one moon in four is full.
                fullMoon = UnityEngine.Random.value < fullMoonChance;
                ui.CreateMoon(fullMoon.Value);
            }

            if (!waiting)
            {
                if (elapsed - currentMoonWaitInterval > moonDuration)
                {
                    ui.DestroyMoon();
                    if (fullMoon.HasValue && fullMoon.Value && !pressed)
                    {
                        Fail();
                    }
                    else
                    {
                        StartNewMoonWait();
                    }
                    // Cleared on both outcomes, so a press after expiry is rejected by
                    // OnPressMoon.
                    fullMoon = null;
                }
                else
                {
                    ui.UpdateMoon((elapsed - currentMoonWaitInterval) / moonDuration);
                }
            }
        }
    }

    private void StartNewMoonWait()
    {
        currentMoonWaitInterval = UnityEngine.Random.Range(minMoonWaitInterval, maxMoonWaitInterval);
        currentMoonStartTime = Time.time;
        waiting = true;
        pressed = false;
    }

    /// <summary>
    /// Starts each piece round: FullTiming goes Live and starts its haste tick, and HitMoons goes
    /// Live with a zero wait so its first moon appears on the next update.
    /// </summary>
    private void OnGameBeforePiece()
    {
        if (_presenceState == PresenceState.Background)
        {
            // game shouldn't be running on this level, so don't touch
            return;
        }

        switch (behaviour)
        {
            // Note: when we add new types here, which we need to use as prereqs immediately, we need to add them to the cases below
            case MiracleBehaviour.FullTiming:
                SetState(State.Live);
                break;

            case MiracleBehaviour.AccelerometerMovement:
                // nothing to do
                break;
        }

        if (behaviour == MiracleBehaviour.HitMoons)
        {
            SetState(State.Live);
            currentMoonWaitInterval = 0f;
            currentMoonStartTime = Time.time;
            waiting = true;
            pressed = false;
        }

        if (behaviour == MiracleBehaviour.FullTiming)
        {
            var sampleInfo = MusicManager.instance.StartMiracleTick(internalHasteTick);
            sampleInfo.onAudioTrigger += MiracleTickCallback;
        }
    }

    /// <summary>
    /// PlacementTiming goes Live, starts its tick and resets the counter for each presented piece;
    /// HoldButton goes Live and raises the sun.
    /// </summary>
    public void OnPiecePresented(PieceStackEntry pieceStackEntry)
    {
        if (_presenceState == PresenceState.Background)
        {
            return;
        }

        switch (behaviour)
        {
            case MiracleBehaviour.PlacementTiming:
                SetState(State.Live);
                var sampleInfo = MusicManager.instance.StartMiracleTick(internalHasteTick);
                sampleInfo.onAudioTrigger += MiracleTickCallback;
                hasteTickCounter = -1;
                timeUntilNextTick = hasteCounterDelta = 10f;
                break;

            case MiracleBehaviour.HoldButton:
                SetState(State.Live);
                
                ui.MoveSunUp();
                break;

            case MiracleBehaviour.AccelerometerMovement:
                // nothing to do
                break;

        }
    }

    /// <summary>
    /// Resolves the round when a piece is placed. Timing and moon behaviours pass only while still
    /// Live, so a miracle that has already failed stays failed. The UI is shown at the end, so ui
    /// must be non-null.
    /// </summary>
    private void OnPiecePlayed()
    {
        if (_presenceState == PresenceState.Background)
        {
            return;
        }

        if (behaviour != MiracleBehaviour.NewlyPlaced)
        {
            turnCount++;
        }

        if (behaviour == MiracleBehaviour.HoldButton)
        {
            if (holdState == Miracle.HoldState.Passing)
            {
                Pass();
            }
            else
            {
                Fail();
            }
        }
        else if (behaviour == MiracleBehaviour.AccelerometerMovement)
        {
            // fails are set from a different point all over the place
            if (state != State.Failed)
            {
                Pass();
            }
		}
        else if (behaviour == MiracleBehaviour.FullTiming || behaviour == MiracleBehaviour.PlacementTiming)
        {

            if (state == State.Live)
            {
                var sampleInfo = MusicManager.instance.StopMiracleTick(internalHasteTick);
                sampleInfo.onAudioTrigger -= MiracleTickCallback;
                Pass();
            }
		}
        else if (behaviour == MiracleBehaviour.HitMoons)
        {
            ui.DestroyMoon();
            if (state == State.Live)
            {
                Pass();
                fullMoon = null;
            }
        }

        ui.Hide(false);
    }

    /// <summary>
    /// Each tick advances the counter and restarts the fractional countdown. Example: with duration
    /// 10 the urgent sound is copied in from counter 4 onward (10 - 4 = 6), keeping nextTrigger so
    /// the tick timing carries on.
    /// </summary>
    private void MiracleTickCallback(BeastSoundtrackDefinition def, float timeUntilNextTrigger)
    {
        hasteTickCounter++;
        timeUntilNextTick = hasteCounterDelta = timeUntilNextTrigger;

        // >= is sufficient, we subtract before we check this
        if (duration - hasteTickCounter <= 6f)
        {
            int savedTrigger = internalHasteTick.nextTrigger;
            internalHasteTick.Copy(internalUrgentHasteTick);
            internalHasteTick.nextTrigger = savedTrigger;
        }
    }

    /// <summary>
    /// Restores the normal tick sound so the next Live round does not start with the urgent one.
    /// </summary>
    private void Pass()
    {
        internalHasteTick.Copy(hasteTickNonUrgentClean);

        SetState(State.Passed);
    }

    private void OnCardManagerStateChanged()
    {
        ReevaluatePrescenceState();
    }

    private void OnCardManagerStackChanged()
    {

        ReevaluatePrescenceState();
    }

    /// <summary>
    /// Idle resumes a paused miracle; any other card manager state pauses a running one. A miracle
    /// in Background is left untouched.
    /// </summary>
    private void ReevaluatePrescenceState()
    {
        CardManager cardManager = GameManager.instance.cardManager;
        switch (cardManager.state)
        {
            case CardManager.State.Idle:
                {
                    // we care about paused becoming running
                    if (_presenceState == PresenceState.ForegroundPaused)
                    {
                        SetPresenceState(PresenceState.ForegroundRunning);
                    }
                }
                break;
            default:
                {
                    // we care about anything else
                    if (_presenceState == PresenceState.ForegroundRunning)
                    {
                        SetPresenceState(PresenceState.ForegroundPaused);
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Stopping and restarting the tick affects only Live timing miracles; hasteTickCounter keeps
    /// its value, and the countdown does not advance while paused because the per-frame timing
    /// routines require ForegroundRunning.
    /// </summary>
    private void SetPresenceState(PresenceState presenceState)
    {
        _presenceState = presenceState;

        if (_presenceState == PresenceState.ForegroundPaused)
        {
            // if we're live then we care (allocate resources) otherwise we don't
            if (behaviour == MiracleBehaviour.FullTiming || behaviour == MiracleBehaviour.PlacementTiming)
            {
                if (state == State.Live)
                {
                    var sampleInfo = MusicManager.instance.StopMiracleTick(internalHasteTick);
                    sampleInfo.onAudioTrigger -= MiracleTickCallback;
                }
            }
        }
        else if (_presenceState == PresenceState.ForegroundRunning)
        {
            if (behaviour == MiracleBehaviour.FullTiming || behaviour == MiracleBehaviour.PlacementTiming)
            {
                if (state == State.Live)
                {
                    var sampleInfo = MusicManager.instance.StartMiracleTick(internalHasteTick);
                    sampleInfo.onAudioTrigger += MiracleTickCallback;
                }
            }
        }
    }
}
