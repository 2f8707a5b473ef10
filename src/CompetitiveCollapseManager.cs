/*
 * Runs the competitive-mode collapse. The player blamed for it loses every point of their beasts'
 * population, one point per second, to falling fireballs, and any priority targets are hit first.
 * StartCollapseIntro builds the damage steps and the projected winners and losers, then starts a
 * cut-in coroutine that hands over to the running phase. UpdateCollapse drives that phase each
 * frame until no steps remain and the state becomes Locked. The state goes Idle, Intro, Running,
 * Locked; Waiting is used when the UI is busy, Skipping when the countdown is skipped, and
 * GameOver is set by ResolveCollapseAsGameOver. EndCollapse and Reset return it to Idle, and other
 * components follow along through the events.
 */
using SVGImporter;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;

public class CompetitiveCollapseManager : BaseCollapseManager {

    /// <summary>
    /// Time zero for damage in the running phase comes this long after StartCollapseIntro, and
    /// timeUntilGameOver adds it to the step count and the epilogue.
    /// </summary>
    public float _timeToShowAlberickCutin; // in seconds
    /// <summary>
    /// Bounds of each fireball's random fall length: its fall begins this many seconds before its
    /// hit time.
    /// </summary>
    public float _maxFireballFallTime; // in seconds
    public float _minFireballFallTime; // in seconds
    public int _collapseEpilogueDuration; // in seconds

    [Header("Internal")]
    public State _state;
    public WeightManager.CollapseType _collapseType;

    /// <summary>
    /// Pending steps in hit order, one second apart; applied steps are removed, so the list empties
    /// as the countdown runs.
    /// </summary>
    public List<CompetitiveDamageStep> _damageSteps;

    /// <summary>
    /// Step count at generation time, kept after _damageSteps shrinks so the overall duration and
    /// each fireball's Init keep the same value.
    /// </summary>
    private int _totalSteps;

    private ReadOnlyCollection<CompetitivePlayer> _futureWinners;
    private ReadOnlyCollection<CompetitivePlayer> _futureLosers;
    /// <summary>
    /// Time.time when the intro began; both timeUntilGameOver and the running phase measure from
    /// here.
    /// </summary>
    private float _startTime;

    public enum State {
        Idle = 0,
        Waiting = 1,
        Intro = 2,
        Running = 3,
        Locked = 4,
        Skipping = 5,
        GameOver = 6
    }

    public delegate void OnStartCompetitiveCollapse(CompetitivePlayer player, WeightManager.CollapseType type);

    public event OnStartCompetitiveCollapse onStartCompetitiveCollapse;

    /// <summary>
    /// Handlers may set the ref argument to beasts to hit first; it stays null when no handler sets
    /// it.
    /// </summary>
    public delegate void OnGetPriorityDamageTargets(ref ReadOnlyCollection<Beast> targetBeasts);

    public event OnGetPriorityDamageTargets onGetPriorityDamageTargets;

    public delegate void OnCancelCollapseCompetitive();

    public event OnCancelCollapseCompetitive onCancelCompetitiveCollapse;

    /// <summary>
    /// The flag is true when any damage steps were generated.
    /// </summary>
    public delegate void OnStartCollapseRunning(bool hasDamageSteps);

    public event OnStartCollapseRunning onStartCollapseRunning;

    public delegate void OnCollapseDamageStepCompleted(Beast beast);

    public event OnCollapseDamageStepCompleted onCollapseDamageStepCompleted;

    public ReadOnlyCollection<CompetitivePlayer> futureWinners
    {
        get
        {
            return _futureWinners;
        }
    }

    public ReadOnlyCollection<CompetitivePlayer> futureLosers
    {
        get
        {
            return _futureLosers;
        }
    }

    public float timeUntilGameOver
    {
        get
        {
            // For example, a 4 second cut-in, 5 steps and a 3 second epilogue give 12 seconds
            // after the intro starts; the value goes negative once that has passed.
            return (_timeToShowAlberickCutin + (float)_totalSteps + (float)_collapseEpilogueDuration) - (Time.time - _startTime);
        }
    }

    public override void StartCollapse(WeightManager.CollapseType collapseType)
    {
        _collapseType = collapseType;

        // The intro starts at once only when no UI sequence is showing and no legendary minigame
        // is running or pending; otherwise the state parks in Waiting and the UI is asked to skip
        // ahead.
        if(!GameManager.instance.uiManager.InUISequence() && GameManager.instance.state != GameManager.State.LegendaryMinigame && !GameManager.instance.legendaryMinigameToPlay)
        {
            StartCollapseIntro();
        }
        else
        {
            _state = State.Waiting;

            GameManager.instance.uiManager.SkipUI();
        }
    }

    public override void UpdateCollapse()
    {
        if(_state == State.Running)
        {
            UpdateCollapseRunning();
        }
    }

    public override bool IsCollapseLocked()
    {
        return _state == State.Locked;
    }

    public override bool IsCollapseFinished()
    {
        // Skipping counts as finished at once, while a normal run in Locked also waits out the
        // epilogue after the last hit.
        return (_state == State.Locked && timeUntilGameOver <= 0f) || _state == State.Skipping;
    }

    public override void EndCollapse()
    {
        // Cleanup runs only for a collapse still on screen; from Locked, Skipping or Waiting the
        // state just drops to Idle.
        var isCollapsing = _state == State.Running || _state == State.Intro;
        var wasOnIntro = _state == State.Intro;

        _state = State.Idle;

        if(isCollapsing)
        {
            GameManager.instance.uiManager.ShowVolcanoAftereffects(0);
            MusicManager.instance.StopCollapse();
            GameManager.instance.sfxManager.StopSoundEffect(GameManager.instance.gameType.CollapseSoundEffectDefinitionName(), -1f);

            onCancelCompetitiveCollapse?.Invoke();

            GameManager.instance.beastModel.ResetCascades();
            GameManager.instance.scoreManager.UpdateScore();

            // Fireballs are cancelled rather than exploded, so no damage is dealt and no fury
            // marker pips are spent.
            foreach(var step in _damageSteps) {
                step.targetUIBeast.SetVisualEndangerment(false);
                step.Cancel(); // This kills all the fireballs
            }

            Reset();

            // The intro had moved the camera to the cut-in, so it is brought back unless a
            // guardian draw-up is in progress.
            if(wasOnIntro && !GameManager.instance.guardianDrawUpPromptManager.IsDrawingUp()) {
                GameManager.instance.uiManager.worldCamera.LerpToMainScreen(0.25f);
            }

            GameManager.instance.uiManager.StartPostCollapseSequence();
        }
    }

    public override void ResolveCollapseAsGameOver()
    {
        _state = State.GameOver;

        GameManager.instance.sfxManager.PlayDefinitionWithName("CompetitiveCollapseEnd", 1f);
    }

    public bool HasCollapseResolvedAsGameOver()
    {
        return _state == State.GameOver;
    }

    /// <summary>
    /// Stops the cut-in coroutine, drops the projections and steps, and in competitive games clears
    /// guardian reactions, speech and the eruption. It does not touch fireballs, which is why
    /// EndCollapse cancels them before calling this.
    /// </summary>
    public void Reset()
    {
        _state = State.Idle;

        StopAllCoroutines();

        _futureWinners = null;
        _futureLosers = null;

        _damageSteps.Clear();

        if(GameManager.instance.competitive)
        {
            ResetGuardianReactions();

            GameManager.instance.uiManager.uiWorld.competitive.alberick.HideSpeech();
            GameManager.instance.uiManager.uiWorld.competitive.eruption.SetActive(false);
        }
    }

    /// <summary>
    /// Order matters: steps must exist before winners are computed, since projected scores subtract
    /// their damage. Both must also exist before the cut-in reads them after its first one-second
    /// wait.
    /// </summary>
    public void StartCollapseIntro()
    {
        var playerCausingCollapse = GetPlayerCausingCollapse();

        _state = State.Intro;

        StartCollapse();

        onStartCompetitiveCollapse?.Invoke(playerCausingCollapse, _collapseType);

        GameManager.instance.sfxManager.PlayDefinitionWithName("CollapseCountdownTic_0", 1f);

        GenerateDamageSteps(playerCausingCollapse);
        ComputeWinnersGivenCollapseByPlayer(playerCausingCollapse);

        StartCoroutine(ShowAlberickCutIn(_totalSteps));

        // Set after the coroutine starts but in the same frame, so cut-in timing and running
        // timing share one origin.
        _startTime = Time.time;

        SetGuardianReaction();
    }

    public void SkipCollapse()
    {
        _state = State.Skipping;

        // Steps land one second apart, so the remaining step count roughly equals the seconds left
        // until the last hit.
        var secondsRemaining = _damageSteps.Count();
        var eventData = new Dictionary<string, object> {
            { "gameInSession", GameManager.instance.gamesPlayed},
            { "timeInSession", GameManager.instance.playedTime},
            { "secondsRemaining", secondsRemaining},
            { "numberOfPlayers", GameManager.instance.playerManager.players.Count()}
        };

        Analytics.CustomEvent("SkipCollapse", eventData);

        // All remaining damage lands at once without audio. The state is already Skipping, so
        // UpdateCollapse no longer processes steps.
        foreach(var step in _damageSteps) {
            DoDamage(step, false);
            step.Explode();
        }

        _damageSteps.Clear();
    }

    void StartCollapseRunning()
    {
        _state = State.Running;

        GameManager.instance.uiManager.AddShowableEvent(new CollapseEndedShowableEvent());

        onStartCollapseRunning?.Invoke(_damageSteps.Any());
    }

    void UpdateCollapseRunning()
    {
        // The coroutine switches to Running after 1 s plus the cut-in time minus 1.5 s, so this
        // value starts near -0.5 and no step fires until it passes 1.
        var timeInCollapse = Time.time - _startTime - _timeToShowAlberickCutin;

        var appliedSteps = new List<CompetitiveDamageStep>();

        foreach(var step in _damageSteps)
        {
            if(step.damageTime < timeInCollapse)
            {
                DoDamage(step, true);
                step.Explode(); // Kills all the fireball for the step
                appliedSteps.Add(step);
            }
        }

        foreach(var step in appliedSteps)
        {
            onCollapseDamageStepCompleted?.Invoke(step.targetBeast);
        }

        // Except keeps the untouched steps in their original order, so the list stays sorted by
        // hit time.
        _damageSteps = _damageSteps.Except(appliedSteps).ToList();

        // Reset the reaction state
        if(appliedSteps.Any() && _damageSteps.Any() && appliedSteps.First().targetBeast.element != _damageSteps.First().targetBeast.element)
        {
            // Panic moves to the next target's guardian only when the element being hit changes.
            ResetGuardianReactions();
            SetGuardianReaction();
        }

        // Beasts carrying a fury marker are flagged one at a time, the next one to be hit; without
        // any marker, every remaining target is flagged at once.
        if (_damageSteps.Any(step => step.targetUIBeast.HasAlbericksFuryMarker ()))
        {
            _damageSteps.First(step => step.targetUIBeast.HasAlbericksFuryMarker ()).targetUIBeast.SetVisualEndangerment(true); // Next beast to be killed
        }
        else
        {
            _damageSteps.ForEach(step => step.targetUIBeast.SetVisualEndangerment(true)); // All beasts endangered on all screens
        }

        // update fireballs
        foreach(var step in _damageSteps)
        {
            if(step.InPrelude(timeInCollapse))
            {
                // A fireball is created the first frame its step is inside the prelude window, and
                // the same fireball is moved on later frames.
                if(!step.HasFireball())
                {
                    CollapseFireball firePrefab = Instantiate(GameManager.instance.uiManager.uiWorld.competitive.collapseFireballPrefab, GameManager.instance.uiManager.uiWorld.competitive.overlayParent);
                    firePrefab.Init(step, _totalSteps);
                    step.SetFireball(firePrefab);
                }

                step.UpdateFireball(timeInCollapse);
            }
        }

        // Locked holds until timeUntilGameOver runs out, which IsCollapseFinished checks.
        if(!_damageSteps.Any())
        {
            _state = State.Locked;
        }
    }

    /// <summary>
    /// Each call removes one step's damage from its beast, then lets the beast model check for
    /// extinction.
    /// </summary>
    void DoDamage(CompetitiveDamageStep step, bool withAudio)
    {
        step.targetBeast.DecreaseDueToFireball(step.damage);
        GameManager.instance.beastModel.CheckExtinctionFromFireball();

        if(withAudio)
        {
            GameManager.instance.sfxManager.PlayDefinitionWithName("CompetitiveCollapseFireballHit", 1f);
            GameManager.instance.sfxManager.PlayDefinitionWithName("CollapseCountdownDebris", 1f);
        }
    }

    /// <summary>
    /// Blames the player whose piece is waiting on the stack to be placed, if there is one;
    /// otherwise the player whose turn it is.
    /// </summary>
    private static CompetitivePlayer GetPlayerCausingCollapse()
    {
        CompetitivePlayer playerCausingCollapse = null;

        var stackEntry = GameManager.instance.stackManager.AttemptGetPieceStackEntryToPlace();

        if(stackEntry != null)
        {
            playerCausingCollapse = stackEntry.pieceStackEntry.maybeCompetitivePlayerToPlace;
        }
        else
        {
            playerCausingCollapse = GameManager.instance.playerManager.currentPlayer;
        }

        return playerCausingCollapse;
    }

    /// <summary>
    /// Creates one step per population point: priority targets first, then random picks among the
    /// blamed player's beasts until their total reaches zero.
    /// </summary>
    void GenerateDamageSteps(CompetitivePlayer targetPlayer)
    {
        _damageSteps.Clear();

        IDictionary<Beast, int> populationByBeast = targetPlayer.GetBeasts().ToDictionary(b => b, b => b.pop);

        ReadOnlyCollection<Beast> targetBeasts = null;
        onGetPriorityDamageTargets?.Invoke(ref targetBeasts);

        if(targetBeasts != null)
        {
            // Distinct is needed because the list may repeat a beast; repeats become extra steps
            // capped by that beast's population. For example, targets A, A, B with A at 1 and B at
            // 3 give one step on A and one on B.
            IDictionary<Beast, int> remainingPopulationByBeastTarget = targetBeasts.Distinct().ToDictionary(b => b, b => b.pop);

            foreach(var targetBeast in targetBeasts.Shuffle())
            {
                if(remainingPopulationByBeastTarget[targetBeast] > 0)
                {
                    CompetitiveDamageStep step = AddDamageStep(targetBeast);

                    // Priority targets may belong to other players; only the blamed player's own
                    // beasts reduce what the random pass must still take.
                    if(populationByBeast.ContainsKey(targetBeast))
                    {
                        populationByBeast[targetBeast] -= step.damage;
                    }

                    remainingPopulationByBeastTarget[targetBeast] -= step.damage;
                }
            }
        }

        // Each pass takes one point from a random beast that still has population, so every point
        // of the blamed player's remaining population gets a step.
        while(populationByBeast.Values.Sum() > 0)
        {
            Beast beast = populationByBeast.Where(t => t.Value > 0).PickRandom().Key;

            CompetitiveDamageStep step = AddDamageStep(beast);

            populationByBeast[step.targetBeast] -= step.damage;
        }

        _totalSteps = _damageSteps.Count;
    }

    void ComputeWinnersGivenCollapseByPlayer(CompetitivePlayer playerCausingCollapse)
    {
        List<CompetitivePlayer> players = GameManager.instance.playerManager.players;

        // get the scores for each player
        var scoresByPlayer = players.ToDictionary(p => p, p => p.GetScore() - _damageSteps.Where(ds => ds.targetBeast.element == p.region).Sum(ds => ds.damage));
        var maxScore = scoresByPlayer.Max(s => s.Value);

        // The blamed player never wins. If only they reach the top score, winners is empty and
        // every player is a loser.
        var winners = players.Where(p => p != playerCausingCollapse && scoresByPlayer[p] == maxScore).ToList();
        _futureWinners = winners.AsReadOnly();

        var losers = players.Except(_futureWinners).ToList();
        _futureLosers = losers.AsReadOnly();
    }

    private CompetitiveDamageStep AddDamageStep(Beast targetBeast)
    {
        // Steps hit at whole seconds 1, 2, 3 and so on after the running phase's time zero, each
        // for one point.
        int addOffset = _damageSteps.Count + 1;

        // This is the moment the fall starts. For example, the third step with a random 1.5 starts
        // falling at 1.5 and hits at 3.
        var preludeDuration = addOffset - UnityEngine.Random.Range(_minFireballFallTime, _maxFireballFallTime);
        var damageTime = addOffset;
        var damage = 1;

        UIBeast targetUIBeast = GameManager.instance.uiManager.uiWorld.GetUIBeastForBeast(targetBeast);

        CompetitiveDamageStep step = new CompetitiveDamageStep(targetBeast, targetUIBeast, preludeDuration, damageTime, damage);
        _damageSteps.Add(step);

        return step;
    }

    /// <summary>
    /// The parameter receives the total step count, which goes to the countdown announcement. The
    /// sequence waits 1 s, shows the cut-in, waits the rest of the cut-in time minus 1.5 s, then
    /// starts the eruption and running.
    /// </summary>
    private IEnumerator ShowAlberickCutIn(int timeInCollapse)
    {
        yield return new WaitForSeconds(1f);

        var uiManager = GameManager.instance.uiManager;

        // CUT-IN
        uiManager.worldCamera.LerpToAlberick(0.25f);
        uiManager.uiWorld.competitive.alberick.AnnounceCountdown(_futureWinners, _futureLosers, timeInCollapse);

        yield return new WaitForSeconds(_timeToShowAlberickCutin - 1.5f);

        uiManager.uiWorld.competitive.eruption.SetActive(true);
        uiManager.worldCamera.LerpToMainScreen(0.25f);

        uiManager.uiWorld.competitive.alberick.HideSpeech();

        StartCollapseRunning();
    }

    private void SetGuardianReaction()
    {
        // Check what change of guardian reaction is appropriated
        if(_damageSteps.Any())
        {
            // The first pending step decides which region's guardian panics.
            var target = _damageSteps.First().targetBeast;

            UIWorldGuardian guardian = GameManager.instance.uiManager.uiWorld.competitive.GetGuardian(target.element);
            guardian.SetReaction(GuardianReaction.Panicked);
        }
    }

    private void ResetGuardianReactions()
    {
        foreach(var player in GameManager.instance.playerManager.players)
        {
            UIWorldGuardian guardian = GameManager.instance.uiManager.uiWorld.competitive.GetGuardian(player.region);
            guardian.ClearReaction();
        }
    }
}

/// <summary>
/// One scheduled fireball hit: its beast and UI widget, when the fall starts, when it lands and its
/// damage. It holds the fireball object from SetFireball until Explode or Cancel.
/// </summary>
[Serializable]
public class CompetitiveDamageStep {

    public Beast _target;
    public UIBeast _targetUIBeast;
    public float _preludeDuration;
    public float _damageTime;
    public int _damage;
    public CollapseFireball _fireball;

    public CompetitiveDamageStep(Beast target, UIBeast targetUIBeast, float preludeDuration, float damageTime, int damage)
    {
        _target = target;
        _targetUIBeast = targetUIBeast;

        _preludeDuration = preludeDuration;
        _damageTime = damageTime;
        _damage = damage;
    }

    public Beast targetBeast
    {
        get
        {
            return _target;
        }
    }

    public UIBeast targetUIBeast
    {
        get
        {
            return _targetUIBeast;
        }
    }

    public float damageTime
    {
        get
        {
            return _damageTime;
        }
    }

    public int damage
    {
        get
        {
            return _damage;
        }
    }

    /// <summary>
    /// On landing, explodes the fireball and spends one pip of the target's fury marker, never
    /// going below zero.
    /// </summary>
    public void Explode()
    {
        if(_fireball != null)
        {
            _fireball.Explode();
            _fireball = null;
        }

        if(_targetUIBeast.HasAlbericksFuryMarker())
        {
            UIAlbericksFuryMarker marker = _targetUIBeast.GetAlbericksFuryMarker();
            if(marker.GetPips() != 0)
            {
                marker.DecreasePips();
            }
        }
    }

    public void Cancel()
    {
        if(_fireball != null) {
            _fireball.Cancel();
            _fireball = null;
        }
    }

    public bool HasFireball()
    {
        return _fireball != null;
    }

    public void SetFireball(CollapseFireball fireball)
    {
        _fireball = fireball;
    }

    /// <summary>
    /// Requires a fireball; the manager calls this only after HasFireball or SetFireball.
    /// </summary>
    public void UpdateFireball(float time)
    {
        float fireballT = GetPreludeT(time);

        _fireball.UpdatePosition(fireballT);
    }

    /// <summary>
    /// Strictly between 0 and 1, so at exactly the fall start or the hit time the step is outside
    /// its prelude.
    /// </summary>
    public bool InPrelude(float time)
    {
        var t = GetPreludeT(time);
        return t > 0f && t < 1f;
    }

    /// <summary>
    /// Maps time linearly: 0 when the fall starts, 1 at the hit. With a start of 1.5 and a hit at
    /// 3, time 2.25 gives 0.5.
    /// </summary>
    float GetPreludeT(float time)
    {
        float diff = time - _preludeDuration;

        return diff / (_damageTime - _preludeDuration);
    }
}
