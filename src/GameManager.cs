/*
 * Runs the app's top-level flow: it starts the session, drives a single State machine, reacts to
 * the Bluetooth platform connecting and disconnecting, and sends analytics events at the main
 * milestones. Init is the entry point; whether the platform is connected decides if the session
 * starts at once or waits in PreConnect until BluetoothConnectedAfterPreConnect resumes it. Every
 * state change goes through SetState, which calls TurnOff for the old state and TurnOn for the new
 * one, and most of those cases just show or hide a UIManager screen. Game starts go through
 * BeginPlay or ActuallyStartCompetitiveGame, both of which use PrepareToStartGame to reset and
 * count the game. Switching between cooperative and competitive mode swaps the additively loaded
 * game scene in a coroutine.
 */
using System; // For [NonSerialized].
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AmazonFireTV;
using static BluetoothManagerBoth;
using UINavigation; // For UINavigationManager.
using UnityEngine;
using UnityEngine.Analytics; // For Analytics.
using UnityEngine.SceneManagement; // For SceneManager.

public class GameManager : MonoBehaviour {
    /// <summary>
    /// Static, so one log is shared by the whole process and is not tied to a particular
    /// GameManager instance.
    /// </summary>
    public static BluetoothManagerLogger bluetoothLogger = new BluetoothManagerLogger();
    /// <summary>
    /// Gives a text view of the shared logger that contains only the entry descriptions.
    /// </summary>
    public static string bluetoothLog { get { return bluetoothLogger.GetCurrentLogDecriptionsOnly(); } }

    /// <summary>
    /// Cache for the instance property; it is filled lazily on first access, not in Awake.
    /// </summary>
    [NonSerialized] private static GameManager _instance;
    /// <summary>
    /// Static, so the PlatformConnected event goes out at most once per process, even across
    /// reconnects or a new GameManager.
    /// </summary>
    [NonSerialized] private static bool sentDeviceInfo = false;
    public static bool isLoaded { get { return _instance != null; } }
    public static GameManager instance {
        get {
            // Returns null in edit mode, so editor code that reads the singleton never caches an
            // object from the scene being edited.
            if (Application.isEditor && !Application.isPlaying) {
                return null;
            }
            if (_instance == null) {
                // Searches the loaded scenes only while the cache is empty; once an instance is
                // found it is reused until it is destroyed.
                GameManager[] objs = FindObjectsOfType<GameManager>();
                if (objs.Length == 0) {
                    // Instance not found; no GameManager was yet instantiated.
                    return null;
                } else {
                    // If several GameManagers exist, whichever one the search returns first
                    // becomes the singleton and the rest are ignored.
                    _instance = objs[0];
                }
            }
            return _instance;
        }
    }

    public BluetoothInterface bluetooth;
    public WeightManager weightManager;
    public UIManager uiManager;
    public PieceManager pieceManager;
    public BeastModel beastModel;
    public ScoreManager scoreManager;
    public SfxManager sfxManager;
    public MiracleManager miracleManager;
    public PersistenceManager persistenceManager;
    public CooperativeTutorialManager cooperativeTutorialManager;
    public DIYModeService diyModeService;
    public DebugUI debugUI;
    public JukeRandomness jukeRandomness;
    public ZeroWeight zeroWeight;
    public ResurrectionManager resurrectionManager;

    public TurnStepManager turnStepManager;
    public GameFlowManager gameFlowManager;
    public StackManager stackManager;
    public PiecePlacementManager piecePlacementManager;
    public PiecePresentingManager piecePresentingManager;
    public CollapseManager collapseManager;

    // Competitive mode
    public CompetitivePlayerManager playerManager;
    public CardManager cardManager;
    public WeatherManager weatherManager;
    public PersistentCardEffectManager persistentCardEffectManager;
    public BaitAndSwitchManager baitAndSwitchManager;
    public TheHexManager theHexManager;
    public ImmuneCocoonManager immuneCocoonManager;
    public HotbellyManager hotbellyManager;
    public FancyPranceManager fancyPranceManager;
    public MobyBrickManager mobyBrickManager;

    // Misc
    public RemoteConfigurationManager remoteConfigurationManager;
    public StoreDemoManager storeDemoManager;
    public DialogueManager dialogueManager;
    public CompetitiveSoundtrackManager competitiveSoundtrackManager;
    public AvailabilityManager availabilityManager;
    public ARManager arManager;
    public GuardianDrawUpPromptManager guardianDrawUpPromptManager;
    public OmnibeastManager omnibeastManager;

    // Tracking time.
    public int gamesPlayed;
    /// <summary>
    /// Stored as Time.realtimeSinceStartup in PrepareToStartGame, and all the game-duration
    /// analytics compare against that same clock.
    /// </summary>
    public float gameStartTime;
    public float gameEndTime;
    /// <summary>
    /// turnStartTime, presentedTime and playedTime are stored from Time.time in TurnOn, so they
    /// pause with game time, unlike gameStartTime and gameEndTime.
    /// </summary>
    public float turnStartTime;
    public float presentedTime;
    public float playedTime;

    // Misc variables.
    public int turn;
    public State state;
    /// <summary>
    /// Set by BluetoothDisconnected and cleared by BluetoothConnected, and it feeds pauseFlow.
    /// </summary>
    public bool platformDisconnected;
    /// <summary>
    /// Set by Victory and cleared at every game start in PrepareToStartGame.
    /// </summary>
    public bool victory;

    // Modes.
    public GameType gameType;
    public CompetitiveGameType competitiveGameType;
    public LegendaryRequirements legendaryRequirements;

    // Editor-only debugging features.
    public bool editorOnlyPretendWeHaveABTConnection;
    public bool editorOnlyDoTutorial;
    /// <summary>
    /// Unlike editorOnlyDoTutorial, this is not limited to the editor; disableTutorial still
    /// overrides it in ShouldStartFirstRunTutorial.
    /// </summary>
    public bool alwaysDoTutorial;
    public bool disableTutorial;
    public LanguageName editorLanguageOverride;

    /* Prototype variants */
    [Header("Prototype variants")]
    public bool useJukedRandomness = false;
    public bool languageFallback;
    public bool enableErrorForcing = false;

    public delegate void OnInit();
    /// <summary>
    /// Raised in Init after persistence has been initialised, so listeners can read persisted
    /// values.
    /// </summary>
    public event OnInit onInit;

    public delegate void OnGameStart();
    public event OnGameStart onGameStart;

    public delegate void OnGameEnd();
    public event OnGameEnd onGameEnd;

    public delegate void OnResetGame();
    public event OnResetGame onResetGame;

    public delegate void OnSetState(State state);
    /// <summary>
    /// Raised after the new state's TurnOn has run, with the state that was just entered.
    /// </summary>
    public event OnSetState onSetState;

    public delegate void OnGameBeforePiece();
    public event OnGameBeforePiece onGameBeforePiece;

    public delegate void OnGameTypeChanged();
    public event OnGameTypeChanged onGameTypeChanged;

    /// <summary>
    /// Flow pauses while the platform is disconnected in any mode, but a collapse pauses it only in
    /// cooperative play; in a competitive game with a collapse and a live connection it stays
    /// false.
    /// </summary>
    public bool pauseFlow {
        get {
            return (collapseManager.collapsed && !competitive) || platformDisconnected;
        }
    }

    public bool competitive {
        get { return gameType == GameType.Competitive; }
    }

    public bool withCards {
        get { return competitiveGameType == CompetitiveGameType.WithCards; }
    }

    /// <summary>
    /// True while either legendary minigame manager reports a minigame that has not been played
    /// yet.
    /// </summary>
    public bool legendaryMinigameToPlay {
        get { return fancyPranceManager.HasUnplayedMinigame() || mobyBrickManager.HasUnplayedMinigame(); }
    }

    /// <summary>
    /// Persistence must be initialised before onInit fires and before the timesConnected counters
    /// below are used. The debug parameter, the editor-only flag or a real connection all lead to
    /// the same connected path.
    /// </summary>
    public void Init(bool debugPretendWeHaveABTConnection = false) {
        this.persistenceManager.MaybeInitializePersistenceObject();
        this.onInit?.Invoke();

        if (this.bluetooth.connected || (Application.isEditor && editorOnlyPretendWeHaveABTConnection) || debugPretendWeHaveABTConnection) {
            // Picks the first screen (store demo, first-run tutorial or main menu) before the
            // connection handlers are attached.
            this.StartSession();

            // Called directly because the connection already exists, so onConnected will not fire
            // for it; this clears platformDisconnected and updates the UI.
            this.BluetoothConnected();
            this.bluetooth.onConnected += this.BluetoothConnected;
            this.bluetooth.onDisconnected += this.BluetoothDisconnected;
            // Asks the platform for its device info after 5 seconds; DeviceInfoCallback sends it
            // to analytics only once.
            this.FetchPlatformVersionWithDelay(5.0f);

            this.persistenceManager.timesConnected++;
            this.persistenceManager.Save();
            Analytics.CustomEvent("StartedWithConnection", new Dictionary<string, object> {
                    {"deviceModel", SystemInfo.deviceModel},
                    {"os", SystemInfo.operatingSystem},
                    {"timesConnected", this.persistenceManager.timesConnected},
                    {"timesStarted", this.persistenceManager.timesStarted},
                    {"timesPlayed", this.persistenceManager.timesPlayed},
                    {"lastDeviceInfo", this.persistenceManager.lastDeviceInfo},
                    {"lastBatteryLevel", this.persistenceManager.lastBatteryLevel},
                    {"timeInSession", Time.realtimeSinceStartup}});
        } else {
            // Without a connection the app waits in PreConnect, and the first onConnected is sent
            // to BluetoothConnectedAfterPreConnect instead of the normal handler.
            this.SetState(State.PreConnect);
            // Disconnects before waiting, so the app enters PreConnect from a disconnected
            // starting point.
            this.bluetooth.Disconnect();
            this.bluetooth.onConnected += this.BluetoothConnectedAfterPreConnect;
            Analytics.CustomEvent("StartedWithoutConnection", new Dictionary<string, object> {
                    {"deviceModel", SystemInfo.deviceModel},
                    {"os", SystemInfo.operatingSystem},
                    {"timesConnected", this.persistenceManager.timesConnected},
                    {"timesStarted", this.persistenceManager.timesStarted},
                    {"timesPlayed", this.persistenceManager.timesPlayed},
                    {"lastDeviceInfo", this.persistenceManager.lastDeviceInfo},
                    {"lastBatteryLevel", this.persistenceManager.lastBatteryLevel},
                    {"timeInSession", Time.realtimeSinceStartup}});
        }

        // If another app is already playing music, the game's music starts muted.
        if (DetectMusicPlayer.Detect()) {
            MusicManager.instance.musicMuted = true;
        }

        // Subscribed on both paths, so battery updates are recorded whether or not the platform
        // was connected at start.
        bluetooth.onNewBatteryLevel += NewBatteryLevel;

        // On TV platforms the in-game beast navigation is set up here, once per Init.
        if (Platform.AnyTV) {
            InGameBeastNavigation.Instance.InitInGameBeast();
        }
    }

    public void TurnOnMainCanvas() {
        uiManager.ShowMainCanvas();
    }

    public void StartingFromTroubleshooting() {
        StartSession();
    }

    /// <summary>
    /// Always runs TurnOff for the current state and then TurnOn for the new one, even when they
    /// are equal; in that case it only logs the repeat, so a screen can be rebuilt by setting the
    /// same state again.
    /// </summary>
    public void SetState(State newState) {
        Logging.LogInfo("setting state to ", newState.ToString());
        if (this.state == newState) {
            Logging.LogInfo("setting state to ", newState.ToString(), " but it is already!");
        }
        TurnOff(this.state);
        this.state = newState;
        TurnOn(this.state);

        this.onSetState?.Invoke(newState);

        // In-game placement states and MainMenu come up often and are skipped; every other state
        // sends an event named after it, for example "SetStateEnd" when entering End.
        if (this.state != State.GameBeforePiece && this.state != State.GamePiecePlayed && this.state != State.GamePiecePresented && this.state != State.MainMenu) {
            Analytics.CustomEvent("SetState" + this.state, new Dictionary<string, object> {
                    {"gameInSession", this.gamesPlayed},
                    {"gameEver", this.persistenceManager.timesPlayed},
                    {"timeInSession", Time.realtimeSinceStartup}
            });
        }
    }

    /// <summary>
    /// Every State value needs a case here and in TurnOff, since an unhandled value throws
    /// ArgumentOutOfRangeException; the cases with only a break show no screen of their own.
    /// </summary>
    public void TurnOn(State state) {
        switch (state) {
            case State.MainMenu: {
                // Going back to the main menu fires onResetGame before the splash is shown, and
                // then frees assets that are no longer referenced.
                this.onResetGame?.Invoke();
                this.uiManager.ShowSplashInstant();
                Resources.UnloadUnusedAssets();
                break;
            }
            case State.Bestiary: {
                this.uiManager.ShowBestiary();
                break;
            }
            case State.ParentalLock: {
                this.uiManager.ShowParentalLock();
                break;
            }
            case State.AppSettings: {
                this.uiManager.ShowAppSettings();
                break;
            }
            case State.GameBeforePiece: {
                this.uiManager.ShowGameBeforePiece();
                // This and the next two timestamps use Time.time, and SendPiecePlayedAnalytics
                // subtracts turnStartTime from Time.time to get timeSinceLastTurn.
                this.turnStartTime = Time.time;
                break;
            }
            case State.GamePiecePresented: {
                this.uiManager.ShowGamePiecePresented();
                this.presentedTime = Time.time;
                break;
            }
            case State.GamePiecePlayed: {
                this.uiManager.ShowGamePiecePlayed();
                this.playedTime = Time.time;
                break;
            }
            case State.End: {
                // Uses real time so it can be compared with gameStartTime, which is also taken
                // from realtimeSinceStartup.
                this.gameEndTime = Time.realtimeSinceStartup;
                this.uiManager.ShowEnd();
                break;
            }
            case State.PreConnect: {
                this.uiManager.ShowPreConnect();
                break;
            }
            case State.TutorialIntro: {
                this.uiManager.ShowTutorialIntro();
                break;
            }
            case State.NotZeroStart: {
                this.uiManager.ShowZeroWeight();
                break;
            }
            case State.Credits: {
                this.uiManager.ShowCredits();
                break;
            }
            case State.DIYMode: {
                this.uiManager.ShowDIYMode();
                break;
            }
            case State.SendTicket: {
                this.uiManager.ShowSendTicket();
                break;
            }
            case State.GuardianSelect: {
                // The true argument is passed to ShowGuardianSelect on entry.
                this.uiManager.ShowGuardianSelect(true);
                break;
            }
            case State.DrawUpAtStart: {
                break;
            }
            case State.MoreFun: {
                this.uiManager.ShowMoreFun();
                break;
            }
            case State.StoreDemoStart: {
                this.uiManager.ShowStoreDemo();
                break;
            }
            case State.StoreDemoEnd: {
                break;
            }
            case State.RulesReference: {
                break;
            }
            case State.LegendaryMinigame: {
                break;
            }
            default: {
                throw new ArgumentOutOfRangeException();
            }
        }
    }

    /// <summary>
    /// Undoes what TurnOn showed for the state being left, and the same rule holds: an unlisted
    /// State value throws.
    /// </summary>
    public void TurnOff(State state) {
        switch (state) {
            case State.MainMenu: {
                this.uiManager.HideSplash();
                // Leaving MainMenu also hides guardian select, since BeginPlay in competitive mode
                // moves from MainMenu straight to GuardianSelect.
                this.uiManager.HideGuardianSelect();
                break;
            }
            case State.Bestiary: {
                this.uiManager.HideBestiary();
                break;
            }
            case State.ParentalLock: {
                this.uiManager.HideParentalLock();
                break;
            }
            case State.AppSettings: {
                this.uiManager.HideAppSettings();
                break;
            }
            case State.GameBeforePiece: {
                this.uiManager.HideGameBeforePiece();
                break;
            }
            case State.GamePiecePresented: {
                this.uiManager.HideGamePiecePresented();
                break;
            }
            case State.GamePiecePlayed: {
                this.uiManager.HideGamePiecePlayed();
                break;
            }
            case State.End: {
                // Hides both game-over screens, because either the cooperative or the competitive
                // one may be showing.
                this.uiManager.cooperativeGameOver.Hide();
                this.uiManager.competitiveGameOver.Hide();
                break;
            }
            case State.PreConnect: {
                this.uiManager.HidePreConnect();
                break;
            }
            case State.TutorialIntro: {
                this.uiManager.HideTutorialIntro();
                break;
            }
            case State.NotZeroStart: {
                this.uiManager.HideZeroWeight();
                break;
            }
            case State.Credits: {
                this.uiManager.HideCredits();
                break;
            }
            case State.DIYMode: {
                this.uiManager.HideDIYMode();
                break;
            }
            case State.SendTicket: {
                this.uiManager.HideSendTicket();
                break;
            }
            case State.GuardianSelect: {
                this.uiManager.HideGuardianSelect();
                break;
            }
            case State.DrawUpAtStart: {
                break;
            }
            case State.MoreFun: {
                this.uiManager.HideMoreFun();
                break;
            }
            case State.StoreDemoStart: {
                break;
            }
            case State.StoreDemoEnd: {
                break;
            }
            case State.RulesReference: {
                break;
            }
            case State.LegendaryMinigame: {
                // Leaving the minigame state destroys both minigames and the MobyBrick tablet,
                // whichever one was actually played.
                fancyPranceManager.DestroyFancyPranceMinigame();
                mobyBrickManager.DestroyMobyBrickMinigame();
                mobyBrickManager.DestroyMobyBrickTablet();
                break;
            }
            default: {
                throw new ArgumentOutOfRangeException();
            }
        }
    }

    /// <summary>
    /// The two elapsed values use different clocks: timeSinceLastTurn uses game time, and
    /// timeInGame and timePlacing use real time since startup.
    /// </summary>
    public void SendPiecePlayedAnalytics(PieceManager.Piece piece, int placementAttempts) {
        Analytics.CustomEvent("PiecePlayed", new Dictionary<string, object> {
            {"type", piece.ToString()},
            {"beasts", beastModel.beasts.Count()},
            {"gameInSession", gamesPlayed},
            {"gameEver", persistenceManager.timesPlayed},
            {"turn", this.turn},
            {"timeSinceLastTurn", Time.time - this.turnStartTime},
            {"score", this.scoreManager.score},
            {"timeInGame", Time.realtimeSinceStartup - this.gameStartTime},
            {"timePlacing",  Time.realtimeSinceStartup - this.piecePresentingManager.piecePresentedTime},
            {"placementAttempts", placementAttempts},
            {"gameType", this.gameType.ToString()}
        });
    }

    /// <summary>
    /// Appends the shared end-of-game values to a dictionary built by the caller, overwriting any
    /// existing entry with the same key.
    /// </summary>
    public void AddGameOverGenericEventParameters(Dictionary<string, object> dictionary) {
        dictionary["score"] = this.scoreManager.score;
        dictionary["beasts"] = this.beastModel.beasts.Count();
        // Counts only the beasts whose extinct flag is set, while "beasts" counts them all.
        dictionary["extinct"] = this.beastModel.beasts.Count(b => b.extinct);
        dictionary["miraclesPlayed"] = this.miracleManager.miraclesPlayed;
        dictionary["miraclesTurns"] = this.miracleManager.miraclesTurns;
        dictionary["gameInSession"] = this.gamesPlayed;
        dictionary["gameEver"] = this.persistenceManager.timesPlayed;
        dictionary["gameDuration"] = Time.realtimeSinceStartup - this.gameStartTime;
        dictionary["collapses"] = this.collapseManager.collapses;
        dictionary["turns"] = this.turn;
        dictionary["gameType"] = this.gameType.ToString();
    }

    public void SendGameOverAnalytics() {
        // In competitive games each region whose player is missing reports a score of 0, so all
        // three score keys are always present.
        if (this.competitive) {
            CompetitivePlayer airPlayer = this.playerManager.GetPlayerByRegion(BeastModel.Element.Air);
            CompetitivePlayer landPlayer = this.playerManager.GetPlayerByRegion(BeastModel.Element.Land);
            CompetitivePlayer seaPlayer = this.playerManager.GetPlayerByRegion(BeastModel.Element.Sea);
            var dictionary = new Dictionary<string, object> {
                {"competitiveGameType", competitiveGameType.ToString()},
                {"legendaryRequirements", legendaryRequirements.ToString()},
                {"airScore", (airPlayer != null) ? airPlayer.GetScore() : 0},
                {"landScore", (landPlayer != null) ? landPlayer.GetScore() : 0},
                {"seaScore", (seaPlayer != null) ? seaPlayer.GetScore() : 0}
            };
            AddGameOverGenericEventParameters(dictionary);
            Analytics.CustomEvent("CompetitiveGameOver", dictionary);
        } else {
            // A cooperative game over carries only the generic parameters.
            var dictionary = new Dictionary<string, object> {};
            AddGameOverGenericEventParameters(dictionary);
            Analytics.CustomEvent("GameOver", dictionary);
        }
    }

    public void SendCoopGameStartAnalytics() {
        Dictionary<string, object> dictionary = new Dictionary<string, object> {};
        AddGameStartGenericEventParameters(dictionary);
        Analytics.CustomEvent("CoopNewGame", dictionary);
    }

    /// <summary>
    /// Reads playerManager.players, so it must run after SetPlayers; ActuallyStartCompetitiveGame
    /// calls it in that order.
    /// </summary>
    public void SendCompetitiveGameStartAnalytics() {
        Dictionary<string, object> dictionary = new Dictionary<string, object> {
            {"competitiveGameType", competitiveGameType.ToString()},
            {"legendaryRequirements", legendaryRequirements.ToString()},
            {"numberOfPlayers", playerManager.players.Count()},
            {"airActive", playerManager.players.Any(player => player.region == BeastModel.Element.Air)},
            {"landActive", playerManager.players.Any(player => player.region == BeastModel.Element.Land)},
            {"seaActive", playerManager.players.Any(player => player.region == BeastModel.Element.Sea)}
        };
        AddGameStartGenericEventParameters(dictionary);
        Analytics.CustomEvent("CompetitiveNewGame", dictionary);
    }

    /// <summary>
    /// The current player comes from playerManager, and cardPlayer is the owner of the scanned
    /// card; only the event name differs between the three wrappers below.
    /// </summary>
    public void SendGenericDrawUpCardScanAnalytics(string eventName, CompetitivePlayer cardPlayer, CardDefinition card) {
        Analytics.CustomEvent(eventName, new Dictionary<string, object> {
            {"currentPlayer", playerManager.currentPlayer.region.ToString()},
            {"cardPlayer", cardPlayer.region.ToString()},
            {"cardScanned", card.action.ToString()}
        });
    }

    public void SendStartDrawUpCardScanAnalytics(CompetitivePlayer cardPlayer, CardDefinition card) {
        SendGenericDrawUpCardScanAnalytics("StartDrawUpCardScan", cardPlayer, card);
    }

    public void SendDrawUpCardScanAnalytics(CompetitivePlayer cardPlayer, CardDefinition card) {
        SendGenericDrawUpCardScanAnalytics("DrawUpCardScan", cardPlayer, card);
    }

    public void SendAdHocCardScanAnalytics(CompetitivePlayer cardPlayer, CardDefinition card) {
        SendGenericDrawUpCardScanAnalytics("AdHocDrawUpCardScan", cardPlayer, card);
    }

    /// <summary>
    /// Unlike the draw-up variants, the caller supplies the current player here.
    /// </summary>
    public void SendPlayedCardScanAnalytics(CompetitivePlayer currentPlayer, CompetitivePlayer cardPlayer, CardDefinition card) {
        Analytics.CustomEvent("PlayedCardScan", new Dictionary<string, object> {
            {"currentPlayer", currentPlayer.region.ToString()},
            {"cardPlayer", cardPlayer.region.ToString()},
            {"cardScanned", card.action.ToString()}
        });
    }

    /// <summary>
    /// Also runs at the start of Init when a connection already exists, not only from the
    /// onConnected event.
    /// </summary>
    public void BluetoothConnected() {
        Logging.LogInfo("BluetoothConnected");
        this.platformDisconnected = false;
        this.uiManager.BluetoothConnected();
    }

    /// <summary>
    /// Handles the first connection after a start without the platform and then replaces itself
    /// with the normal connect and disconnect handlers.
    /// </summary>
    private void BluetoothConnectedAfterPreConnect() {
        // A connection that arrives on the feedback screen first goes back to PreConnect, so the
        // block below still runs.
        if (this.state == State.SendTicket) {
            this.SetState(State.PreConnect);
        }

        if (this.state == State.PreConnect) {
            if (!this.uiManager.uiPreConnect.inTroubleshooting) {
                this.uiManager.uiPreConnect.ShowTroubleshooting();
            }
            this.uiManager.uiPreConnect.troubleshooting.CanLaunch();
            // Unsubscribed only in this branch; in any other state the handler stays attached and
            // runs again on the next connection.
            this.bluetooth.onConnected -= this.BluetoothConnectedAfterPreConnect;
            this.bluetooth.onConnected += this.BluetoothConnected;
            this.bluetooth.onDisconnected += this.BluetoothDisconnected;
            // Same 5-second device-info request as the connected path in Init.
            this.FetchPlatformVersionWithDelay(5.0f);

            this.persistenceManager.timesConnected++;
            this.persistenceManager.Save();

            this.bluetooth.onNewBatteryLevel += NewBatteryLevel;
        } else {
            Logging.LogError("bluetooth connected after pre connect, but we escaped preconnect somehow");
        }

        // Sent whether or not the state check above succeeded.
        Analytics.CustomEvent("StartedWithoutConnectionButNowConnected", new Dictionary<string, object> {
                {"deviceModel", SystemInfo.deviceModel},
                {"os", SystemInfo.operatingSystem},
                {"timesConnected", this.persistenceManager.timesConnected},
                {"timesStarted", this.persistenceManager.timesStarted},
                {"timesPlayed", this.persistenceManager.timesPlayed},
                {"lastDeviceInfo", this.persistenceManager.lastDeviceInfo},
                {"lastBatteryLevel", this.persistenceManager.lastBatteryLevel},
                {"timeInSession", Time.realtimeSinceStartup}});
    }

    private void AddGameStartGenericEventParameters(Dictionary<string, object> dictionary) {
        dictionary["gameInSession"] = this.gamesPlayed;
        dictionary["gameEver"] = this.persistenceManager.timesPlayed;
        dictionary["timeInSession"] = Time.realtimeSinceStartup;
        dictionary["speed"] = this.persistenceManager.uiSpeed;
        // Packs both mute flags into one short string, with 0 meaning muted and 1 meaning on; for
        // example, muted effects with music on gives "s0m1".
        dictionary["muted"] = "s" + (this.persistenceManager.sfxMuted ? "0" : "1") + "m" + (this.persistenceManager.musicMuted ? "0" : "1");
        dictionary["diyUnlocked"] = this.persistenceManager.diyUnlocked;
        dictionary["parentalLock"] = this.persistenceManager.hasParentalLock;
        dictionary["piecesSeen"] = this.persistenceManager.piecesSeen.Count();
        dictionary["gameType"] = this.gameType.ToString();
    }

    /// <summary>
    /// Stores the charge scaled by 1000 when veryLow is true, so the two cases stay apart in one
    /// int; for example, 5% very low is stored as 5000, and 40% normal is stored as 40.
    /// </summary>
    private void NewBatteryLevel(bool veryLow, int percentageCharge) {
        this.persistenceManager.lastBatteryLevel = (veryLow ? 1000 : 1) * percentageCharge;
    }

    private void FetchPlatformVersionWithDelay(float delay) {
        StartCoroutine(this._FetchPlatformVersionWithDelay(delay));
    }
    /// <summary>
    /// Waits the given number of seconds of scaled game time before asking for device info.
    /// </summary>
    private IEnumerator _FetchPlatformVersionWithDelay(float delay) {
        yield return new WaitForSeconds(delay);
        this.FetchPlatformVersion();
    }

    private void FetchPlatformVersion() {
        Logging.LogInfo("FetchPlatformVersion");
        this.bluetooth.GetDeviceInfo(this.DeviceInfoCallback);
    }

    private void DeviceInfoCallback(BluetoothInterface.DeviceInfo deviceInfo) {
        // Ignores any callback after the first in this process, so reconnects do not send more
        // PlatformConnected events or update lastDeviceInfo again.
        if (GameManager.sentDeviceInfo) { return; }

        GameManager.sentDeviceInfo = true;
        Logging.LogInfo("got device info");
        Logging.LogInfo(deviceInfo);

        Analytics.CustomEvent("PlatformConnected", new Dictionary<string, object> {
                {"manufacturer", deviceInfo.manufacturer},
                {"modelNumber", deviceInfo.modelNumber},
                {"serialNumber", deviceInfo.serialNumber},
                {"hardwareRevision", deviceInfo.hardwareRevision},
                {"firmwareRevision", deviceInfo.firmwareRevision},
                {"softwareRevision", deviceInfo.softwareRevision},
                {"systemId", deviceInfo.systemId}});

        // Saved to persistence so later StartedWith... events can report the device seen last.
        this.persistenceManager.lastDeviceInfo = deviceInfo.ToString();
    }

    /// <summary>
    /// Marks the platform disconnected, which pauses flow through pauseFlow, shows the disconnected
    /// UI and asks the Bluetooth interface to reconnect at once.
    /// </summary>
    public void BluetoothDisconnected() {
        this.platformDisconnected = true;
        this.uiManager.ShowDisconnected();
        this.bluetooth.ConnectImmediately();
    }

    /// <summary>
    /// Competitive play first goes to guardian selection, and ActuallyStartCompetitiveGame does the
    /// game setup later. Cooperative play is set up here before the zero-weight check.
    /// </summary>
    public void BeginPlay() {
        if (this.competitive) {
            if (this.state == State.MainMenu) {
                // From the main menu the state change waits until the splash has animated out;
                // from any other state it happens at once.
                this.uiManager.splash.TransitionSplashOut(() => {
                    this.SetState(State.GuardianSelect);
                });
                this.sfxManager.PlayDefinitionWithName("GameStart");
            } else {
                this.SetState(State.GuardianSelect);
            }
        } else {
            // Runs before any transition, so the reset events and counters happen even while the
            // UI is still animating.
            this.PrepareToStartGame();

            if (this.state == State.MainMenu) {
                this.uiManager.TransitionToGame(() => {
                    // The game begins only through ShowWarningOrStartGame's callback, which enters
                    // GameBeforePiece.
                    this.zeroWeight.ShowWarningOrStartGame(() => {
                        GameManager.instance.SetState(State.GameBeforePiece);
                    });
                });
                sfxManager.PlayDefinitionWithName("GameStart");
            } else {
                this.zeroWeight.ShowWarningOrStartGame(() => {
                    GameManager.instance.SetState(State.GameBeforePiece);
                });
            }
        }
    }

    /// <summary>
    /// The mode fields must be set before PrepareToStartGame, which persists them and branches on
    /// competitive.
    /// </summary>
    public void ActuallyStartCompetitiveGame(List<BeastModel.Element> regions, bool playWithCards, bool requirementsOn) {
        this.gameType = GameType.Competitive;
        this.competitiveGameType = playWithCards ? CompetitiveGameType.WithCards : CompetitiveGameType.WithoutCards;
        this.legendaryRequirements = requirementsOn ? LegendaryRequirements.RequirementsOn : LegendaryRequirements.RequirementsOff;

        this.PrepareToStartGame();

        // Players are set after PrepareToStartGame has raised onResetGame and before the start
        // analytics read them.
        this.playerManager.SetPlayers(regions);

        SendCompetitiveGameStartAnalytics();

        // Draw-up happens only when playing with cards and the starting hand size is positive;
        // with a hand size of 0 the game goes straight to GameBeforePiece.
        if (withCards && cardManager.startHandSize > 0) {
            zeroWeight.ShowWarningOrStartGame(() => {
                GameManager.instance.SetState(State.DrawUpAtStart);
                GameManager.instance.turnStepManager.StartNewTurn();
            });
        } else {
            zeroWeight.ShowWarningOrStartGame(() => {
                GameManager.instance.SetState(State.GameBeforePiece);
                GameManager.instance.turnStepManager.StartNewTurn();
            });
        }
        
        // Called right away, not inside the ShowWarningOrStartGame callback.
        uiManager.StartStartOfTurnSequence();
    }

    /// <summary>
    /// Acts only during draw-up at the start of a competitive game with cards; in any other
    /// situation it logs a warning and changes nothing.
    /// </summary>
    public void SwitchToCompetitiveWithoutCardsGameType() {
        if (this.competitive && withCards && this.state == State.DrawUpAtStart) {
            this.competitiveGameType = CompetitiveGameType.WithoutCards;
            // Persisting the switch makes the next competitive game default to playing without
            // cards.
            persistenceManager.lastCompetitiveGameType = competitiveGameType;

            Analytics.CustomEvent("SkipDrawUp", new Dictionary<string, object> {
                {"gameInSession", this.gamesPlayed},
                {"gameEver", this.persistenceManager.timesPlayed},
                {"timeInSession", Time.realtimeSinceStartup},
                {"cardsOwned", persistenceManager.cardsSeen.Any()},
                {"numberOfPlayers", playerManager.players.Count()}
            });

            // The draw-up is marked complete before the state change and the new turn, just as if
            // it had finished normally.
            guardianDrawUpPromptManager.DrawUpCompleted();
            this.SetState(State.GameBeforePiece);
            turnStepManager.StartNewTurn();
            uiManager.StartStartOfTurnSequence();
        } else {
            Logging.LogWarning("In unexpected state when trying to switch to non-cards competitive play mode");
        }
    }

    /// <summary>
    /// Cooperative mode runs its tutorial in the game, and the first-run variant also turns the
    /// world on; competitive mode opens an external tutorial page.
    /// </summary>
    public void StartTutorial(bool firstRunTutorial) {
        if (!this.competitive) {
            this.cooperativeTutorialManager.StartTutorial(firstRunTutorial);
            this.SetState(State.TutorialIntro);
            if (firstRunTutorial) {
                uiManager.uiWorld.TurnOn();
            }
        } else {
            OpenExternalTutorial();
        }
    }

    public void StartStoreDemo() {
        this.SetState(State.StoreDemoStart);
    }

    public void Victory() {
        this.victory = true;
        this.scoreManager.Victory();
    }

    /// <summary>
    /// Analytics go out first, while turn, score and gameStartTime still describe the game that
    /// just ended; then End records gameEndTime and the end events fire.
    /// </summary>
    public void ProcessEndGame() {
        SendGameOverAnalytics();
        this.SetState(State.End);
        uiManager.FireEndEvents();
        this.onGameEnd?.Invoke();
    }

    public void CancelSkipUI() {
        this.uiManager.CancelSkipUI();
        // Also drops the cached piece in piecePresentingManager, along with cancelling the skip
        // UI.
        this.piecePresentingManager.ClearCachedPiece();
    }

    /// <summary>
    /// Starts each placement cycle: the turn count rises before GameBeforePiece is entered, so
    /// TurnOn and onGameBeforePiece listeners already see the new turn.
    /// </summary>
    public void StartNewPlacementCycle() {
        this.turn++;
        this.SetState(State.GameBeforePiece);

        // Uses the same 0.7f value that EnterPlacementCycleAtGamePiecePresented passes when adding
        // the constellation camera target.
        uiManager.RemoveConstellationCameraTarget(0.7f);

        onGameBeforePiece?.Invoke();
    }

    public void EnterPlacementCycleAtGamePiecePresented() {
        this.SetState(State.GamePiecePresented);

        uiManager.AddConstellationCameraTarget(0.7f);
    }

    /// <summary>
    /// Outside TV platforms this opens the store page in the browser, with the current state name,
    /// plus a NeverConnected suffix if the platform has never connected, as a query value; TV
    /// platforms show the in-app MoreFun screen.
    /// </summary>
    public void OpenShop() {
        if (!Platform.AnyTV) {
            Application.OpenURL("https://shop.example/store/?utm_source=app_" +
                                this.state +
                                (this.persistenceManager.timesConnected > 0 ? "" : "NeverConnected") +
                                "&utm_medium=storeview");
        } else {
            this.SetState(State.MoreFun);
        }
    }

    /// <summary>
    /// The scene swap starts only after the splash's game-type transition has finished.
    /// </summary>
    public void ChangeMode() {
        this.uiManager.splash.TransitionGameTypeOut(() => {
            this.StartCoroutine(this.FinishTransitionGameTypeOutCoroutine());
        });
    }

    public void SendFeedback() {
        SetState(State.SendTicket);
    }

    /// <summary>
    /// Counts draw-up, the rules reference and legendary minigames as in-game, but not End or the
    /// tutorial intro.
    /// </summary>
    public bool IsInGame() {
        return (
            state == State.GameBeforePiece ||
            state == State.GamePiecePlayed ||
            state == State.GamePiecePresented ||
            state == State.DrawUpAtStart ||
            state == State.RulesReference ||
            state == State.LegendaryMinigame);
    }

    public bool IsInTutorialForCurrentGameType() {
        // Only cooperative games have a tutorial here, so this is always false in competitive
        // mode.
        return this.gameType == GameType.Coop && this.cooperativeTutorialManager.inTutorial;
    }

    private void OnRemoteConfigurationReadyOpenFeedbackForum() {
        this.remoteConfigurationManager.onConfigurationReady -= this.OnRemoteConfigurationReadyOpenFeedbackForum;
        Application.OpenURL(remoteConfigurationManager.feedbackForumUrl);
    }

    /// <summary>
    /// With a parental lock the passcode screen is shown first; success and cancel both go back to
    /// the previous state, and only success opens the tutorial.
    /// </summary>
    private void OpenExternalTutorial() {
        if (GameManager.instance.persistenceManager.hasParentalLock) {
            var uiParentalLock = GameManager.instance.uiManager.parentalLock;
            // Saved before the state changes to ParentalLock, so the callbacks can restore it.
            var oldState = GameManager.instance.state;
            // If parental lock is enabled, then need to show the parental lock interface after which we
            // can open the tutorial.

            GameManager.instance.SetState(State.ParentalLock);
            uiParentalLock.CheckPasscode(() => {
                GameManager.instance.SetState(oldState);
                OpenExternalTutorialUrl();
            }, () => {
                GameManager.instance.SetState(oldState);
            });
        } else {
            OpenExternalTutorialUrl();
        }
    }

    /// <summary>
    /// Needs the remotely configured URL; if the configuration is not ready yet, opening is put off
    /// until the configuration becomes ready.
    /// </summary>
    private void OpenExternalTutorialUrl() {
        if (this.remoteConfigurationManager.ConfigurationReady) {
            Application.OpenURL(remoteConfigurationManager.externalTutorialUrl);
            Analytics.CustomEvent("OpenCompetitiveTutorial",
                                            new Dictionary<string, object> {
                {"gameInSession", this.gamesPlayed},
                {"gameEver", this.persistenceManager.timesPlayed},
                {"timeInSession", Time.realtimeSinceStartup}
            });
        } else {
            // Removing the handler before adding it keeps it subscribed only once, even if this is
            // called several times before the configuration arrives.
            this.remoteConfigurationManager.onConfigurationReady -= this.OnRemoteConfigurationReadyOpenExternalTutorial;
            this.remoteConfigurationManager.onConfigurationReady += this.OnRemoteConfigurationReadyOpenExternalTutorial;
        }
    }

    private void OnRemoteConfigurationReadyOpenExternalTutorial() {
        // The handler removes itself first, so it opens the URL only once per subscription.
        this.remoteConfigurationManager.onConfigurationReady -= this.OnRemoteConfigurationReadyOpenExternalTutorial;
        Application.OpenURL(remoteConfigurationManager.externalTutorialUrl);
    }

    void OnApplicationFocus(bool hasFocus) {
    }

    /// <summary>
    /// Drops the Bluetooth link when the app is paused, if it is connected.
    /// </summary>
    void OnApplicationPause(bool pauseStatus) {
        if (pauseStatus && bluetooth.connected) {
            bluetooth.Disconnect();
        }
    }

    /// <summary>
    /// Picks the first screen in priority order: the store demo build, then the first-run tutorial,
    /// then the main menu.
    /// </summary>
    private void StartSession() {
        if (Version.IsStoreDemo()) {
            StartStoreDemo();
        } else if (ShouldStartFirstRunTutorial()) {
            StartTutorial(firstRunTutorial: true);
        } else {
            this.SetState(State.MainMenu);
        }
    }

    private bool ShouldStartFirstRunTutorial() {
        // && binds tighter than ||, so the first group is timesPlayed being 0, the editor-only
        // flag in the editor, or alwaysDoTutorial. For example, with 3 games played and
        // alwaysDoTutorial set, a cooperative non-alpha build returns true unless disableTutorial
        // is set.
        return (this.persistenceManager.timesPlayed == 0 || (Application.isEditor && this.editorOnlyDoTutorial || this.alwaysDoTutorial)) && !this.disableTutorial && !Version.IsAlpha() && (this.gameType == GameType.Coop);
    }

    public enum LanguageName {
        None,
        English,
        French,
        German,
        ChineseSimplified,
        ChineseTraditional,
        Spanish,
        Japanese,
        Italian,
        Korean
    }

    /// <summary>
    /// Each value needs matching cases in both TurnOn and TurnOff, since those switches throw for
    /// unhandled states.
    /// </summary>
    public enum State {
        MainMenu,
        Bestiary,
        AppSettings,
        ParentalLock,
        GameBeforePiece,
        GamePiecePresented,
        GamePiecePlayed,
        End,
        PreConnect,
        TutorialIntro,
        NotZeroStart,
        Credits,
        DIYMode,
        SendTicket,
        GuardianSelect,
        DrawUpAtStart,
        MoreFun,
        StoreDemoStart,
        StoreDemoEnd,
        RulesReference,
        LegendaryMinigame
    }

    public enum GameType {
        Coop,
        Competitive
    };

    /// <summary>
    /// Saved as lastCompetitiveGameType in PrepareToStartGame and
    /// SwitchToCompetitiveWithoutCardsGameType.
    /// </summary>
    public enum CompetitiveGameType {
        WithCards,
        WithoutCards,
    };
    
    /// <summary>
    /// Saved as respectLegendaryRequirements at game start and read back when switching into a
    /// mode.
    /// </summary>
    public enum LegendaryRequirements {
        RequirementsOn,
        RequirementsOff
    };

    /// <summary>
    /// Swaps to the other mode's game scene. The old scene is unloaded before the new one loads
    /// additively, so the scenes for both modes are never loaded together.
    /// </summary>
    private IEnumerator FinishTransitionGameTypeOutCoroutine() {
        var nextGameType = GameType.Coop;
        string gameSceneToLoadName = null;
        string gameSceneToUnloadName = null;
        if (gameType == GameType.Coop) {
            nextGameType = GameType.Competitive;
            gameSceneToLoadName = "game_battles";
            gameSceneToUnloadName = "game";
        } else {
            nextGameType = GameType.Coop;
            gameSceneToLoadName = "game";
            gameSceneToUnloadName = "game_battles";
        }
        yield return SceneManager.UnloadSceneAsync(gameSceneToUnloadName);
        yield return SceneManager.LoadSceneAsync(gameSceneToLoadName, LoadSceneMode.Additive);

        // The new scene has its own UIWorld, so UIManager must be pointed at it before anything
        // uses uiWorld.
        var uiWorld = FindObjectOfType<UIWorld>();
        uiManager.uiWorld = uiWorld;

        // The new game type is set only after the new scene is in place, so onGameTypeChanged
        // listeners see the right mode and scene.
        gameType = nextGameType;
        persistenceManager.lastGameType = gameType;
        // Restores the last saved legendary requirements choice for the new mode.
        legendaryRequirements = persistenceManager.respectLegendaryRequirements;
        onGameTypeChanged?.Invoke();
        uiWorld.Reset();
        uiWorld.EndGame();
        // Waits for the end of the frame after the world reset and end-game calls before the
        // splash animation starts.
        yield return new WaitForEndOfFrame();
        uiManager.ShowSplashAnimated(OnShowSplashAnimatedFinished);
    }

    /// <summary>
    /// Shared setup for every game start: it raises reset and then start events, clears TV
    /// navigation focus, resets the turn and victory, and counts and saves the game per mode.
    /// </summary>
    private void PrepareToStartGame() {
        onResetGame?.Invoke();
        onGameStart?.Invoke();
        if (Platform.AnyTV) {
            UINavigationManager.RegisterNewSelectedObject(null);
        }

        this.turn = 0;
        this.victory = false;

        if (competitive) {
            persistenceManager.lastCompetitiveGameType = competitiveGameType;
            persistenceManager.respectLegendaryRequirements = legendaryRequirements;
            // The competitive counter read by OnShowSplashAnimatedFinished rises here, so the beta
            // warning stops after the first competitive game.
            persistenceManager.competititveTimesPlayed++;
        } else {
            persistenceManager.cooperativeTimesPlayed++;
        }
        persistenceManager.Save();

        gamesPlayed++;
        gameStartTime = Time.realtimeSinceStartup;
        // Competitive start analytics are sent by ActuallyStartCompetitiveGame once players are
        // set, so only cooperative games report here.
        if (!competitive) {
            SendCoopGameStartAnalytics();
        }
    }

    private void OnShowSplashAnimatedFinished() {
        // Shows the competitive beta warning when the splash returns in competitive mode and no
        // competitive game has been played yet.
        if (competitive && persistenceManager.competititveTimesPlayed == 0) {
            availabilityManager.ShowCompetitiveBetaWarning();
        }
    }
}
