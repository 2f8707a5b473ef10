/*
 * Picks and plays background music for the competitive game mode, driven entirely by events from
 * GameManager and its sub-managers. Each event handler maps what happened onto a fine-grained
 * GameState, SetState collapses that onto a coarser State (one per music layer), and raises a
 * dirty flag. On the next Update the flag is consumed once: every layer that doesn't belong to the
 * current State is stopped or faded, and the current layer's update method starts or swaps its
 * track. Tracks come from definition assets looked up by name or by region and score level, and
 * run on AudioSources borrowed from a pool, with fades done by tweens on source volume.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;

public class CompetitiveSoundtrackManager : MonoBehaviour
{
    public enum GameState
    {
        Loading,
        Inactive,
        MainMenu,
        GuardianSelect,
        DrawUp,
        World,
        Cave,
        Space,
        CollapseIntro,
        Collapse,
        CollapseNoDamage,
        GameOverIntro,
        GameOver,
        LegendaryMinigame,
    }

    /// <summary>
    /// We exist in only one of the following states at a given moment
    /// </summary>
    public enum State
    {
        Inactive,
        Idle, // Doing nothing
        Menu,
        World,
        CollapseIntro,
        Collapse,
        LegendaryMinigame,
    }

    /// <summary>
    /// Display-score thresholds for region music levels II, III and IV; GetDefLevelForRegion checks
    /// them from IV down, so they are expected to ascend.
    /// </summary>
    public int _level2Threshold;
    public int _level3Threshold;
    public int _level4Threshold;
    /// <summary>
    /// Fade lengths in seconds, one per music layer, passed as the duration to FadeIn and FadeOut.
    /// </summary>
    public float _menuFadeDuration;
    public float _regionFadeDuration;
    /// <summary>
    /// Used instead of _regionFadeDuration when region music resumes after going straight from
    /// Space back to World.
    /// </summary>
    public float _postSpaceRegionFadeDuration;
    public float _collapseIntroFadeDuration;
    public float _collapseFadeDuration;
    public float _minigameFadeDuration;
    /// <summary>
    /// Both curves are evaluated at tween progress from 0 to 1 and their output is used as the lerp
    /// factor for volume.
    /// </summary>
    public AnimationCurve _fadeInCurve;
    public AnimationCurve _fadeOutCurve;
    public AudioMixer _competitiveMixer;
    /// <summary>
    /// Blended by weight in the two snapshot methods, which pass exactly two weights: the first
    /// entry gets full weight in the main mix, the second in the legendary entrance mix.
    /// </summary>
    public AudioMixerSnapshot[] _competitiveSnapshots;

    [Header("Internal")]
    public GameState _gameState;
    /// <summary>
    /// The GameState held before the latest change; UpdateWorld reads it to spot leaving Space or
    /// Cave.
    /// </summary>
    public GameState _lastGameState;
    /// <summary>
    /// The coarse layer derived from _gameState in SetState; Update uses it to decide what to stop
    /// and what to refresh.
    /// </summary>
    public State _state;
    /// <summary>
    /// Set by any event that might change the music and cleared by Update, so a burst of events
    /// within one frame leads to a single update pass.
    /// </summary>
    public bool _dirty;
    /// <summary>
    /// Keyed by asset name; UpdateMenu, UpdateCollapseIntro, UpdateCollapse and UpdateMinigame look
    /// tracks up with fixed string keys.
    /// </summary>
    public Dictionary<string, GenericSoundtrackDefinition> _genericDefinitions;
    /// <summary>
    /// Searched by region and level in UpdateWorld; exactly one entry is expected per pair.
    /// </summary>
    public List<RegionSoundtrackDefinition> _regionDefinitions;
    // Things which currently play collapse music, keyed by definition name
    public Dictionary<string, AudioSource> _activeCollapseSources = new Dictionary<string, AudioSource>();
    /// <summary>
    /// Created in OnInit, so no source can be set up before GameManager has fired onInit.
    /// </summary>
    public AudioSourcePool _pool;
    /// <summary>
    /// Which menu def we're currently playing (not
    /// the same thing as the current game state, sind
    /// fading out old tracks can overlap the appropriate GameState)
    /// </summary>
    public string _activeMenuDefKey;
    // Thing which currently plays menu music, if any
    public AudioSource _activeMenuSource;
    /// <summary>
    /// The last region we played region music for (not
    /// the same thing as the current game state, sind
    /// fading out old tracks can overlap the appropriate GameState)
    /// </summary>
    public BeastModel.Element? _activeRegion;
    /// <summary>
    /// Null whenever no region music is playing; compared against the freshly computed level to
    /// decide whether to swap tracks.
    /// </summary>
    public RegionSoundtrackDefinition.Level? _activeRegionLevel;
    // Thing which currently plays region music, if any
    public AudioSource _activeRegionSource;
    /// <summary>
    /// Playback position saved by StopWorld so that region music resumes at the same point after a
    /// break, such as a menu or a collapse.
    /// </summary>
    public float _lastActiveRegionSourceTime;
    // Thing which currently plays collapse intro music, if any
    public AudioSource _activeCollapseIntroSource;
    // Thing which currently plays legendary minigame music, if any
    public AudioSource _legendaryMinigameSource;
    /// <summary>
    /// How long a fade triggered by an event other than a state change in this class should last
    /// </summary>
    public float? _worldFadeDurationOverride;

    /// <summary>
    /// Must run before any update method looks up a definition. Null entries are skipped, and
    /// ToDictionary throws if two generic definitions share a name.
    /// </summary>
    public void Setup(GenericSoundtrackDefinition[] genericDefinitions, RegionSoundtrackDefinition[] regionDefinitions)
    {
        _genericDefinitions = genericDefinitions
            .Where(def => def != null)
            .ToDictionary(def => def.name, def => def);
        _regionDefinitions = regionDefinitions
            .Where(def => def != null)
            .ToList();
    }

    public bool IsActive()
    {
        return _state != State.Inactive;
    }

    /// <summary>
    /// Weights {1, 0} put the mixer fully on the first snapshot, blending over speed seconds.
    /// </summary>
    public void ChangeToMainSnapshot(float speed)
    {
        _competitiveMixer.TransitionToSnapshots(
            _competitiveSnapshots,
            new float[] { 1.0f, 0.0f },
            speed);
    }

    /// <summary>
    /// Weights {0, 1} put the mixer fully on the second snapshot.
    /// </summary>
    public void ChangeToLegendaryEntranceSnapshot(float speed)
    {
        _competitiveMixer.TransitionToSnapshots(
            _competitiveSnapshots,
            new float[] { 0.0f, 1.0f },
            speed);
    }

    // Unity messages

    private void OnEnable()
    {
        // Only onInit is hooked here; every other subscription waits until OnInit runs.
        GameManager.instance.onInit += OnInit;
    }

    private void OnDisable()
    {
        GameManager.instance.onInit -= OnInit;
    }

    /// <summary>
    /// Unhooks everything OnInit and OnGameStart subscribed to.
    /// </summary>
    private void OnDestroy()
    {
        // Removes the three guardian score listeners added in OnGameStart.
        OnGameEnd();

        GameManager.instance.onSetState -= OnGameManagerSetState;
        GameManager.instance.onGameStart -= OnGameStart;
        GameManager.instance.onGameEnd -= OnGameEnd;
        GameManager.instance.onGameTypeChanged -= OnGameTypeChanged;
        GameManager.instance.collapseManager.competitiveCollapseManager.onStartCompetitiveCollapse -= OnStartCollapse;
        GameManager.instance.collapseManager.competitiveCollapseManager.onCancelCompetitiveCollapse -= OnCancelCollapse;
        GameManager.instance.collapseManager.competitiveCollapseManager.onStartCollapseRunning -= OnStartCollapseRunning;
        GameManager.instance.playerManager.onCurrentPlayerChanged -= OnCurrentPlayerChanged;
        GameManager.instance.turnStepManager.onNewTurnStep -= OnNewTurnStep;
        GameManager.instance.uiManager.cameraManager.onMoveToNewTarget -= OnMoveToNewCameraTarget;
        GameManager.instance.uiManager.competitiveGameOver.onDisplayGameOver -= OnDisplayGameOver;
        GameManager.instance.uiManager.guardianSelect.onSelectionsChanged -= OnGuardianSelectionsChanged;
        GameManager.instance.uiManager.splash.onTransitionSplashOut -= OnTransitionSplashOut;
    }

    /// <summary>
    /// All audio changes happen here rather than inside event handlers, so that several events in
    /// one frame settle on a single final state.
    /// </summary>
    private void Update()
    {
        // Without this guard the active layer would be re-evaluated every frame.
        if (!_dirty)
        {
            return;
        }
        _dirty = false;

        // Runs before the active layer's update, so outgoing layers start fading in the same frame
        // the new one starts.
        StopAllExceptActiveState();
        switch (_state)
        {
            case State.Inactive:
            case State.Idle:
                // Do nothing
                break;
            case State.Menu:
                UpdateMenu();
                break;
            case State.World:
                UpdateWorld();
                break;
            case State.CollapseIntro:
                UpdateCollapseIntro();
                break;
            case State.Collapse:
                UpdateCollapse();
                break;
            case State.LegendaryMinigame:
                UpdateMinigame();
                break;
        }
    }

    // Hooks

    private void OnInit()
    {
        // Set up audio pool
        _pool = gameObject.AddComponent<AudioSourcePool>();

        // Listen to stuff
        GameManager.instance.onSetState += OnGameManagerSetState;
        // Each handler only changes state or sets _dirty; the real work waits for Update.
        GameManager.instance.onGameStart += OnGameStart;
        GameManager.instance.onGameEnd += OnGameEnd;
        GameManager.instance.onGameTypeChanged += OnGameTypeChanged;
        GameManager.instance.collapseManager.competitiveCollapseManager.onStartCompetitiveCollapse += OnStartCollapse;
        GameManager.instance.collapseManager.competitiveCollapseManager.onCancelCompetitiveCollapse += OnCancelCollapse;
        GameManager.instance.collapseManager.competitiveCollapseManager.onStartCollapseRunning += OnStartCollapseRunning;
        GameManager.instance.playerManager.onCurrentPlayerChanged += OnCurrentPlayerChanged;
        GameManager.instance.turnStepManager.onNewTurnStep += OnNewTurnStep;
        GameManager.instance.uiManager.cameraManager.onMoveToNewTarget += OnMoveToNewCameraTarget;
        GameManager.instance.uiManager.competitiveGameOver.onDisplayGameOver += OnDisplayGameOver;
        GameManager.instance.uiManager.guardianSelect.onSelectionsChanged += OnGuardianSelectionsChanged;
        GameManager.instance.uiManager.splash.onTransitionSplashOut += OnTransitionSplashOut;

        // Starts silent. Unless _gameState already holds Inactive, this sets _state to Inactive
        // and marks the manager dirty.
        SetState(GameState.Inactive);
    }

    /// <summary>
    /// Translates GameManager's flow states into soundtrack states; in non-competitive games the
    /// soundtrack stays inactive.
    /// </summary>
    private void OnGameManagerSetState(GameManager.State newState)
    {
        if (!GameManager.instance.competitive)
        {
            SetState(GameState.Inactive);
            return;
        }

        switch (newState)
        {
            case GameManager.State.MainMenu:
                SetState(GameState.MainMenu);
                break;
            case GameManager.State.GuardianSelect:
                SetState(GameState.GuardianSelect);
                break;
            case GameManager.State.DrawUpAtStart:
                SetState(GameState.DrawUp);
                break;
            case GameManager.State.GameBeforePiece:
            case GameManager.State.GamePiecePlayed:
                SetState(GameState.World);
                break;
            // A piece being presented keeps whatever music is playing.
            case GameManager.State.GamePiecePresented:
                break;
            case GameManager.State.End:
                SetState(GameState.GameOverIntro);
                break;
            case GameManager.State.LegendaryMinigame:
                SetState(GameState.LegendaryMinigame);
                break;
            // Any GameManager state not listed here silences the soundtrack.
            default:
                SetState(GameState.Inactive);
                break;
        }
    }

    /// <summary>
    /// Score listeners are attached per game, because the competitive UI is read fresh on each
    /// start and may be null.
    /// </summary>
    private void OnGameStart()
    {
        UIWorldCompetitive uiWorldCompetitive = GameManager.instance.uiManager.uiWorld.competitive;
        if (uiWorldCompetitive != null)
        {
            uiWorldCompetitive.airGuardian.onDisplayScoreChanged += OnAirScoreChanged;
            uiWorldCompetitive.landGuardian.onDisplayScoreChanged += OnLandScoreChanged;
            uiWorldCompetitive.seaGuardian.onDisplayScoreChanged += OnSeaScoreChanged;
        }
    }

    /// <summary>
    /// Mirrors OnGameStart and uses the same null check on the competitive UI.
    /// </summary>
    private void OnGameEnd()
    {
        UIWorldCompetitive uiWorldCompetitive = GameManager.instance.uiManager.uiWorld.competitive;
        if (uiWorldCompetitive != null)
        {
            uiWorldCompetitive.airGuardian.onDisplayScoreChanged -= OnAirScoreChanged;
            uiWorldCompetitive.landGuardian.onDisplayScoreChanged -= OnLandScoreChanged;
            uiWorldCompetitive.seaGuardian.onDisplayScoreChanged -= OnSeaScoreChanged;
        }
    }

    private void OnAirScoreChanged()
    {
        OnScoreChanged(BeastModel.Element.Air);
    }
    private void OnLandScoreChanged()
    {
        OnScoreChanged(BeastModel.Element.Land);
    }
    private void OnSeaScoreChanged()
    {
        OnScoreChanged(BeastModel.Element.Sea);
    }
    /// <summary>
    /// A score change can move a region across a level threshold, which needs a different track.
    /// </summary>
    private void OnScoreChanged(BeastModel.Element region)
    {
        // Only the current player's region is audible, so changes to other regions are ignored.
        if (GameManager.instance.playerManager.currentPlayer.region != region)
        {
            return;
        }
        // Might need to play the song for this region at a different level
        _dirty = true;
    }

    /// <summary>
    /// Re-runs the state mapping for the current GameManager state, so switching into or out of
    /// competitive mode takes effect at once.
    /// </summary>
    private void OnGameTypeChanged()
    {
        OnGameManagerSetState(GameManager.instance.state);
    }

    /// <summary>
    /// A new collapse always restarts the intro from the beginning.
    /// </summary>
    private void OnStartCollapse(CompetitivePlayer player, WeightManager.CollapseType type)
    {
        // Hard stop first, so UpdateCollapseIntro sees no active source and starts a fresh one.
        StopCollapseIntro(shouldFade: false);
        SetState(GameState.CollapseIntro);
        // Needed because SetState returns early when the state is already CollapseIntro and would
        // not mark the manager dirty.
        _dirty = true;
    }

    private void OnCancelCollapse()
    {
        OnGameManagerSetState(GameManager.instance.state);
    }

    private void OnCurrentPlayerChanged()
    {
        _dirty = true;
    }

    /// <summary>
    /// Starts the collapse music afresh whenever the collapse begins running.
    /// </summary>
    private void OnStartCollapseRunning(bool hasDamageSteps)
    {
        // Clears _activeCollapseSources so UpdateCollapse sets up both tracks again rather than
        // skipping ones it already has.
        StopCollapse(shouldFade: false);
        // CollapseNoDamage maps to Idle, so a collapse with no damage steps plays no collapse
        // music.
        SetState(hasDamageSteps ? GameState.Collapse : GameState.CollapseNoDamage);
        // Forces an update even when the state is unchanged, for the same reason as in
        // OnStartCollapse.
        _dirty = true;
    }

    /// <summary>
    /// Turn steps other than Action and DrawUp leave the state alone.
    /// </summary>
    private void OnNewTurnStep(TurnStepManager.TurnStep newTurnStep)
    {
        if (!GameManager.instance.competitive)
        {
            SetState(GameState.Inactive);
            return;
        }
        
        switch (newTurnStep)
        {
            case TurnStepManager.TurnStep.Action:
                SetState(GameState.World);
                break;
            case TurnStepManager.TurnStep.DrawUp:
                SetState(GameState.DrawUp);
                break;
        }
    }
    
    /// <summary>
    /// Camera moves drive the Space and Cave states and pass the camera duration on as a
    /// fade-length hint.
    /// </summary>
    private void OnMoveToNewCameraTarget(UICameraManager.CameraTarget cameraTarget, float duration)
    {
        // Saved so the block below can tell whether this camera move really changed the state.
        GameState originalGameState = _gameState;

        // For some camera targets, always get into a particular game state
        switch (cameraTarget)
        {
            case UICameraManager.CameraTarget.Constellation:
                SetState(GameState.Space);
                break;
            case UICameraManager.CameraTarget.CardCaveSequence:
            case UICameraManager.CameraTarget.CardArea:
                SetState(GameState.Cave);
                break;
            default:
                 // When coming out of space or caves, go back to World mode
                if (originalGameState == GameState.Cave || originalGameState == GameState.Space)
                {
                    SetState(GameState.World);
                }
                break;
        }

        // Checking both conditions keeps a dirty flag left by an earlier event from turning into
        // an override. Example: a move to CardArea lasting 1.5 s switches World to Cave, and
        // UpdateWorld then fades the cave ambience and region music over 1.5 s.
        if (_dirty && _gameState != originalGameState)
        {
            // Change in game state triggered by non-state change event.
            // We should use the camera transition duration as a hint as to how long our
            // fade should be (so that, say, cave ambience and region music don't misalign)
            _worldFadeDurationOverride = duration;
        }
    }

    private void OnDisplayGameOver()
    {
        SetState(GameState.GameOver);
    }

    /// <summary>
    /// Selections only matter on the guardian select screen, where UpdateMenu picks between the two
    /// guardian select tracks based on whether the selection is valid.
    /// </summary>
    private void OnGuardianSelectionsChanged()
    {
        if (_gameState != GameState.GuardianSelect)
        {
            return;
        }
        _dirty = true;
    }

    /// <summary>
    /// Leaving the splash screen goes straight to guardian select music.
    /// </summary>
    private void OnTransitionSplashOut()
    {
        SetState(GameState.GuardianSelect);
    }

    /// <summary>
    /// The single place where _gameState and _state change; every change sets _dirty for Update.
    /// </summary>
    private void SetState(GameState gameState)
    {
        // Something came in and told us to switch into the state we're already in.
        if (gameState == _gameState)
        {
            return;
        }

        // Loading has no case, so switching to it leaves _state as it was.
        switch (gameState)
        {
            // Space maps to Inactive, so all music layers stop while the constellation view is
            // shown.
            case GameState.Inactive:
            case GameState.Space:
                _state = State.Inactive;
                break;
            // These states keep the soundtrack active but play nothing.
            case GameState.CollapseNoDamage:
            case GameState.GameOverIntro:
                _state = State.Idle;
                break;
            case GameState.MainMenu:
            case GameState.GuardianSelect:
            case GameState.GameOver:
                _state = State.Menu;
                break;
            case GameState.DrawUp:
            case GameState.World:
            case GameState.Cave:
                _state = State.World;
                break;
            case GameState.CollapseIntro:
                _state = State.CollapseIntro;
                break;
            case GameState.Collapse:
                _state = State.Collapse;
                break;
            case GameState.LegendaryMinigame:
                _state = State.LegendaryMinigame;
                break;
        }
        // Recorded before overwriting, since UpdateWorld compares the previous and current states.
        _lastGameState = _gameState;
        _gameState = gameState;
        _dirty = true;
        return;
    }

    // State change + update machinery

    private void StopAllExceptActiveState()
    {
        // Each layer is checked on its own, so in any one pass at most one layer survives: the one
        // matching _state.
        if (_state != State.Menu)
        {
            StopMenu();
        }
        // StopWorld keeps the playback position, so region music can pick up where it left off.
        if (_state != State.World)
        {
            StopWorld();
        }
        if (_state != State.CollapseIntro)
        {
            // Transitioning from collapse to collapse no damage happens quickly
            // and we need an immediate stop to avoid noisy-sounding overlap
            StopCollapseIntro(shouldFade: _gameState != GameState.CollapseNoDamage);
        }
        // Because of this condition, entering CollapseIntro cuts any remaining collapse tracks
        // immediately instead of fading them.
        if (_state != State.Collapse)
        {
            // Transitioning from colapse intro to collapse happens quick
            // nd we need an immediate stop to avoid noisy-sounding overlap
            StopCollapse(shouldFade: _state != State.CollapseIntro);
        }
        if (_state != State.LegendaryMinigame)
        {
            StopMinigame();
        }
    }

    /// <summary>
    /// Chooses a menu track from the exact GameState and crossfades to it only when the chosen
    /// track changes.
    /// </summary>
    private void UpdateMenu()
    {
        string desiredDefKey = null;
        switch (_gameState)
        {
            case GameState.MainMenu:
                desiredDefKey = "MainMenu";
                break;
            case GameState.GuardianSelect:
                if (GameManager.instance.uiManager.guardianSelect.IsValid())
                {
                    desiredDefKey = "GuardianSelectWithAmbience";
                }
                else
                {
                    desiredDefKey = "GuardianSelect";
                }
                break;
            case GameState.GameOver:
                desiredDefKey = "GameOver";
                break;
        }

        if (desiredDefKey == null)
        {
            StopMenu();
            return;
        }
        // The same track keeps playing untouched, so repeated dirty passes don't restart it.
        if (_activeMenuDefKey == desiredDefKey)
        {
            return;
        }

        // Determine time
        float initialClipTime = 0f;
        // Crossfade: the old source fades out while the new one fades in over the same
        // _menuFadeDuration.
        if (_activeMenuSource != null)
        {
            // Only moves between the two guardian select tracks carry over the playback position,
            // so the ambience version joins in seamlessly; any other menu track starts from 0.
            if (_activeMenuDefKey == "GuardianSelect" || _activeMenuDefKey == "GuardianSelectWithAmbience")
            {
                initialClipTime = _activeMenuSource.time;
            }
            FadeOut(_activeMenuSource, _menuFadeDuration);
        }

        // Determine definition
        GenericSoundtrackDefinition def = _genericDefinitions[desiredDefKey];
        // A missing key in _genericDefinitions throws before this point.
        _activeMenuSource = SetupSourceForDef(def);
        // Wraps a carried position into the new clip. Example: 42 s carried into a 30 s clip
        // starts at 12 s.
        _activeMenuSource.time = initialClipTime % def.clip.length;
        // Tracks marked not to fade in start at full gain right away.
        if (def.shouldFadeIn)
        {
            FadeIn(_activeMenuSource, def.gain, _menuFadeDuration);
        }
        else
        {
            _activeMenuSource.volume = def.gain;
            _activeMenuSource.Play();
        }
        // Recorded last so the early return above matches on the next pass.
        _activeMenuDefKey = desiredDefKey;
    }

    /// <summary>
    /// Clearing the key makes the next UpdateMenu start its track again instead of treating it as
    /// already playing.
    /// </summary>
    private void StopMenu()
    {
        if (_activeMenuSource != null)
        {
            FadeOut(_activeMenuSource, _menuFadeDuration);
            _activeMenuDefKey = null;
            _activeMenuSource = null;
        }
    }

    /// <summary>
    /// Plays the current player's region track at a level based on that region's display score, and
    /// handles cave ambience and the cave mixer routing.
    /// </summary>
    private void UpdateWorld()
    {
        // Reads the position from the live source, or from the time StopWorld saved, so a
        // replacement track continues from the same point.
        float clipTime = _activeRegionSource == null ? _lastActiveRegionSourceTime : _activeRegionSource.time;
        // The camera-duration override applies to one pass only and is cleared at once.
        float fadeDuration = _worldFadeDurationOverride.HasValue ? _worldFadeDurationOverride.Value : _regionFadeDuration;
        _worldFadeDurationOverride = null;

        // Going from Space to World uses its own fade length, which takes precedence over any
        // camera override.
        if (_lastGameState == GameState.Space && _gameState == GameState.World)
        {
            fadeDuration = _postSpaceRegionFadeDuration;
        }

        // Runs before the player check, so the ambience follows the cave state even when there's
        // no current player.
        UpdateCaveAmbience(fadeDuration);

        if (GameManager.instance.playerManager.currentPlayer == null)
        {
            // Sometimes there really isn't a current player
            StopWorld();
            return;
        }
        // The current player is non-null here; the region and level together select the
        // definition.
        BeastModel.Element region = GameManager.instance.playerManager.currentPlayer.region;
        // Example: with thresholds 10, 20 and 30, a display score of 25 gives level III.
        RegionSoundtrackDefinition.Level level = GetDefLevelForRegion(region);
        // Entering or leaving Cave forces a restart even with the same region and level, so the
        // new source gets the right mixer group (the cave group or the normal one).
        if (_activeRegion == region &&
            _activeRegionLevel == level &&
            _gameState != GameState.Cave &&
            _lastGameState != GameState.Cave)
        {
            return;
        }
        // The old and new sources overlap during the fade, which gives a crossfade at the same
        // clip position.
        if (_activeRegionSource != null)
        {
            FadeOut(_activeRegionSource, fadeDuration);
        }

        // First throws if no definition matches the region and level.
        RegionSoundtrackDefinition def = _regionDefinitions
            .First(d => d.region == region && d.level == level);
        if (!def.shouldFadeIn)
        {
            Logging.LogError("Region soundtrack definition " + def.name + " should not request to not fade in");
        }
        _activeRegionSource = SetupSourceForDef(def);
        _activeRegionSource.time = clipTime % def.clip.length;
        // SetupSourceForDef has already routed to the normal mixer group; this swaps in the cave
        // group.
        if (_gameState == GameState.Cave)
        {
            _activeRegionSource.outputAudioMixerGroup = def.caveMixerGroup;
        }
        // Region music always fades in; a definition asking otherwise is only logged above.
        FadeIn(_activeRegionSource, def.gain, fadeDuration);
        _activeRegion = region;
        _activeRegionLevel = level;
    }

    /// <summary>
    /// Used both as the layer-stop in StopAllExceptActiveState and when there is no current player.
    /// </summary>
    private void StopWorld()
    {
        if (_activeRegionSource != null)
        {
            FadeOut(_activeRegionSource, _regionFadeDuration);
            _activeRegion = null;
            _activeRegionLevel = null;
            // Read before the reference is cleared; UpdateWorld resumes from this time next.
            _lastActiveRegionSourceTime = _activeRegionSource.time;
            _activeRegionSource = null;
        }
    }

    /// <summary>
    /// Cave ambience is a sound effect handled by sfxManager under a fixed name, and it fades over
    /// the same duration as the region music.
    /// </summary>
    private void UpdateCaveAmbience(float fadeDuration)
    {
        string defName = "CardCaveAmbLoop";
        // Any other World-layer state stops the ambience by name.
        if (_gameState == GameState.Cave)
        {
            SoundEffectDefinition def = GameManager.instance.sfxManager.GetDefinitionWithName(defName);
            GameManager.instance.sfxManager.PlayEffect(
                def,
                delay: 0,
                fadeDuration: fadeDuration,
                volume: 1f);
        }
        else
        {
            GameManager.instance.sfxManager.StopSoundEffect(
                defName,
                fadeDuration: fadeDuration);
        }
    }

    /// <summary>
    /// Starts the collapse intro once per collapse; OnStartCollapse clears the source so each new
    /// collapse gets a fresh start.
    /// </summary>
    private void UpdateCollapseIntro()
    {
        if (_activeCollapseIntroSource != null)
        {
            // The minigame starts quicker than the collapse intro is playing just about
            // every time, and we don't want to yank the audio away at that point.
            return;
        }

        // Played straight at full gain; the fade flag only triggers a log.
        GenericSoundtrackDefinition def = _genericDefinitions["CollapseIntro"];
        _activeCollapseIntroSource = SetupSourceForDef(def);
        if (def.shouldFadeIn)
        {
            Logging.LogError("Generic soundtrack definition " + def.name + " should not request to fade in");
        }
        _activeCollapseIntroSource.volume = def.gain;
        _activeCollapseIntroSource.Play();
    }

    /// <summary>
    /// Stopping without a fade is used where a fast switch would otherwise leave two tracks
    /// overlapping.
    /// </summary>
    private void StopCollapseIntro(bool shouldFade = true)
    {
        if (_activeCollapseIntroSource != null)
        {
            if (shouldFade)
            {
                FadeOut(_activeCollapseIntroSource, _collapseIntroFadeDuration);
            }
            else
            {
                _activeCollapseIntroSource.Stop();
            }
            _activeCollapseIntroSource = null;
        }
    }

    /// <summary>
    /// Lines up the collapse main track and climax track so that the climax clip ends exactly when
    /// the collapse reaches game over.
    /// </summary>
    private void UpdateCollapse()
    {
        string mainDefName = "CollapseMain";
        string climaxDefName = "CollapseClimax";
        // First, determine the time until the climax *starts*, which is
        // the time left for us to play the main track before the climax track.
        // If negative, we've missed that moment and the climax should already be underway.
        float timeTillCollapseComplete = GameManager.instance.collapseManager.competitiveCollapseManager.timeUntilGameOver;
        // Example: 100 s until game over and a 40 s climax clip give 60 s until the climax starts.
        float delayUntilCrossfadeEnds = timeTillCollapseComplete - _genericDefinitions[climaxDefName].clip.length;

        // Next, play the main track and/or climax track as required to start things off pretty close to the
        // beginning of the collapse.
        IEnumerable<GenericSoundtrackDefinition> defs = _genericDefinitions
            .Where(kvp => kvp.Key == mainDefName || kvp.Key == climaxDefName)
            .Select(kvp => kvp.Value);
        // Tracks already in _activeCollapseSources are skipped, so repeated passes during one
        // collapse don't restart anything.
        foreach (GenericSoundtrackDefinition def in defs)
        {
            if (_activeCollapseSources.ContainsKey(def.name))
            {
                // Already playing this track
                continue;
            }

            float delayUntilFullyInClip = 0f;
            float clipTime = 0f;
            // Example: a 90 s main clip with 60 s left before the climax starts at 30 s, so it
            // reaches the end of the clip just as the climax begins.
            if (def.name == mainDefName)
            {
                if (delayUntilCrossfadeEnds <= 0f)
                {
                    // The climax should already be playing so
                    // we don't need to play the main track at all
                    continue;
                }
                // We want to start playing from where we would have if we'd
                // been playing the full track the whole time
                clipTime = def.clip.length - delayUntilCrossfadeEnds;
                // Handles a wait longer than the clip. Example: a 50 s clip with 60 s left gives
                // -10, which wraps to 40.
                while (clipTime < 0f)
                {
                    clipTime += def.clip.length;
                }
                // Also maps a result equal to the clip length back to 0.
                clipTime = clipTime % def.clip.length;
            }
            else if (def.name == climaxDefName)
            {
                // Still ahead: the climax waits from its beginning until its start moment.
                if (delayUntilCrossfadeEnds > 0)
                {
                    delayUntilFullyInClip = delayUntilCrossfadeEnds;
                }
                else
                {
                    // Already late: skip into the climax by the overdue amount. Example: 30 s
                    // until game over with a 40 s climax gives -10, so play from 10 s in.
                    clipTime = -delayUntilCrossfadeEnds;
                }
            }

            // Collapse tracks start at full gain with no fade; the flag check only logs.
            AudioSource source = SetupSourceForDef(def);
            if (def.shouldFadeIn)
            {
                Logging.LogError("Generic soundtrack definition " + def.name + " should not request to fade in");
            }
            // PlayScheduled takes its start time on the DSP clock, which gives a sample-accurate
            // start for the climax handoff.
            source.time = clipTime;
            source.volume = def.gain;
            double currentTime = AudioSettings.dspTime;
            double scheduledPlayTime = currentTime + delayUntilFullyInClip;
            source.PlayScheduled(scheduledPlayTime);
            // Only the main track gets an end time, set at the moment the climax starts, so the
            // two tracks hand over with no gap.
            if (def.name == mainDefName)
            {
                // Stop playing the main track as soon as the climax starts
                source.SetScheduledEndTime(scheduledPlayTime + delayUntilCrossfadeEnds);
            }
            // Keyed by definition name, which is also the generic dictionary key filtered on
            // above.
            _activeCollapseSources[def.name] = source;
        }
    }

    /// <summary>
    /// Always empties the dictionary, so the next UpdateCollapse sets up both tracks again.
    /// </summary>
    private void StopCollapse(bool shouldFade = true)
    {
        foreach (KeyValuePair<string, AudioSource> keyVal in _activeCollapseSources)
        {
            AudioSource source = keyVal.Value;
            if (shouldFade)
            {
                FadeOut(source, _collapseFadeDuration);
            }
            else
            {
                source.Stop();
            }
        }
        _activeCollapseSources.Clear();
    }

    /// <summary>
    /// Starts the legendary minigame loop once; it keeps playing until StopMinigame clears the
    /// source.
    /// </summary>
    private void UpdateMinigame()
    {
        if (_legendaryMinigameSource != null)
        {
            return;
        }

        GenericSoundtrackDefinition def = null;
        // FancyPrance is checked first, so if both minigames exist its loop is the one chosen.
        if (GameManager.instance.fancyPranceManager.FancyPranceMinigame != null)
        {
            def = _genericDefinitions["FancyPranceMinigameLoop"];
        }
        else if (GameManager.instance.mobyBrickManager.MobyBrickMinigame != null)
        {
            def = _genericDefinitions["MobyBrickMinigameLoop"];
        }
        _legendaryMinigameSource = SetupSourceForDef(def);
        // The flag is only checked for logging; the loop always starts at full gain without a
        // fade.
        if (!def.shouldFadeIn)
        {
            Logging.LogError("Generic soundtrack definition " + def.name + " should request to fade in");
        }
        _legendaryMinigameSource.volume = def.gain;
        _legendaryMinigameSource.Play();
    }

    /// <summary>
    /// The source reference is dropped right away; a fade-out keeps running on its own and stops
    /// the source at its end.
    /// </summary>
    private void StopMinigame(bool shouldFade = true)
    {
        if (_legendaryMinigameSource != null)
        {
            if (shouldFade)
            {
                FadeOut(_legendaryMinigameSource, _minigameFadeDuration);
            }
            else
            {
                _legendaryMinigameSource.Stop();
            }
            _legendaryMinigameSource = null;
        }
    }

    // Audio management helpers

    private void FadeIn(
        AudioSource source,
        float gain,
        float duration
    )
    {
        // Starting at zero volume before playing avoids a burst of sound before the first tween
        // update.
        source.volume = 0f;
        source.Play();
        // The tween runs over normalized progress from 0 to 1; the curve shapes it and the lerp
        // scales it up to the definition's gain.
        var tween = new AutoTween(
            parent: this,
            duration: duration,
            start: 0f,
            end: 1f);
        tween.onTweenUpdate += t =>
        {
            source.volume = Mathf.Lerp(
                a: 0f,
                b: gain,
                t: _fadeInCurve.Evaluate(t));
        };
        // Snaps to the exact gain at the end, whatever value the curve gives at progress 1.
        tween.onTweenEnd += () => source.volume = gain;
    }

    /// <summary>
    /// Callers drop their reference right after calling this; the tween alone finishes the fade and
    /// stops the source.
    /// </summary>
    private void FadeOut(AudioSource source, float duration)
    {
        // Captured once, so the fade starts from whatever volume the source has now, even partway
        // through a fade-in.
        float initialVolume = source.volume;
        var tween = new AutoTween(
            parent: this,
            duration: duration,
            start: 0f,
            end: 1f);
        tween.onTweenUpdate += t =>
        {
            source.volume = Mathf.Lerp(
                a: initialVolume,
                b: 0f,
                t: _fadeOutCurve.Evaluate(t));
        };
        // Stopping at the end means the source doesn't keep playing silently once the fade is
        // done.
        tween.onTweenEnd += () => source.Stop();
    }

    /// <summary>
    /// Also takes RegionSoundtrackDefinition instances from UpdateWorld. Returns null when the clip
    /// isn't ready, and leaves volume, start time and playback to the caller.
    /// </summary>
    private AudioSource SetupSourceForDef(GenericSoundtrackDefinition def)
    {
        // Streaming clips are exempt because they don't need to be fully loaded before playing.
        if (def.clip.loadState != AudioDataLoadState.Loaded &&
            def.clip.loadType != AudioClipLoadType.Streaming)
        {
            Logging.LogError("Setting up AudioSource to play ", def.ToString(), " but the clip isn't loaded yet");
            return null;
        }
        // Pooled sources need time to change positions
        AudioSource source = _pool.GetSource(0.125f, is3D: false);
        // Loop, mixer group and clip all come from the definition; a pooled source may still hold
        // settings from earlier use.
        source.loop = def.shouldLoop;
        source.outputAudioMixerGroup = def.mixerGroup;
        source.clip = def.clip;
        return source;
    }

    /// <summary>
    /// Reads the display score of the region's guardian from the competitive UI and maps it onto a
    /// soundtrack level.
    /// </summary>
    private RegionSoundtrackDefinition.Level GetDefLevelForRegion(BeastModel.Element region)
    {
        UIWorldGuardian guardian = GameManager.instance.uiManager.uiWorld.competitive.GetGuardian(region);
        int displayScore = guardian.displayScore;
        // Scores below _level2Threshold stay at level I.
        RegionSoundtrackDefinition.Level level = RegionSoundtrackDefinition.Level.I;
        if (displayScore >= _level4Threshold)
        {
            level = RegionSoundtrackDefinition.Level.IV;
        }
        else if (displayScore >= _level3Threshold)
        {
            level = RegionSoundtrackDefinition.Level.III;
        }
        else if (displayScore >= _level2Threshold)
        {
            level = RegionSoundtrackDefinition.Level.II;
        }
        return level;
    }
}
