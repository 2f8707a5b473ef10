/*
 * Runs the guided store demo on top of the normal game by reacting to GameManager state changes,
 * collapse-timer events and the game-end event, and by driving the UIStoreDemo overlay with text
 * messages and step videos. StartDemo resets progress and registers handlers for three game
 * states. OnPieceScanned records which piece was scanned. When the game next waits for a piece,
 * OnGameWaitingForPiece recomputes progress from the placed pieces and then either runs the
 * reaction stored for that piece or shows the current step. Text reactions chain through the
 * overlay's hide callbacks and end in ShowStep, which plays the clip of demoList[scanState]; in
 * free play the tutorial handlers return early.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StoreDemoManager : MonoBehaviour {

    /// <summary>
    /// Prefab cloned by HighlightScores behind each score display.
    /// </summary>
    [SerializeField] public GameObject scoreHighligherPrefab;

    // State management 
    private Dictionary<GameManager.State, System.Action> actionList = new Dictionary<GameManager.State, System.Action>();
    /// <summary>
    /// Reaction per piece type, filled once in AwakeSetup and run by OnGameWaitingForPiece for the
    /// most recently scanned piece.
    /// </summary>
    private Dictionary<PieceManager.Piece, System.Action> pieceList = new Dictionary<PieceManager.Piece, System.Action>();
    /// <summary>
    /// Ordered demo steps; scanState indexes this list, and a scanState equal to demoList.Count
    /// means every step is done.
    /// </summary>
    public List<DemoPiece> demoList = new List<DemoPiece>();

    /// <summary>
    /// Set only in OnPieceScanned and StartDemo, so the same piece's reaction runs on each
    /// wait-for-piece state until another piece is scanned.
    /// </summary>
    private PieceManager.Piece lastScanned;
    /// <summary>
    /// Index of the current step; StartDemo resets it to 0 and ValidateDemoState only moves it
    /// forward.
    /// </summary>
    private int scanState;
    /// <summary>
    /// Last beast in the beast model when the CreatureLand1 reaction ran; ShowStep watches its
    /// population for the extinction messages.
    /// </summary>
    private Beast warthogBeast;
    /// <summary>
    /// Built from the scan sprite's beast on each scan and null after StartDemo; the
    /// ElementFireFire reaction reads its target beast.
    /// </summary>
    private BeastSelection beastSelection;
    /// <summary>
    /// Set by the placement reactions and by ValidateDemoState; they pick which follow-up message a
    /// reaction shows.
    /// </summary>
    private bool placedWarthog;
    private bool placedShark;
    /// <summary>
    /// One-shot flags so ShowStep shows the low-population and extinction messages at most once per
    /// run.
    /// </summary>
    private bool extinctWarning;
    private bool extinctHappened;
    /// <summary>
    /// When true, the tutorial handlers and the overlay's text messages do nothing.
    /// </summary>
    public bool isFreePlay { get; private set; }
    /// <summary>
    /// Moved each frame by UIStoreDemo.Update to follow the scan sprite while the magnifying glass
    /// is on.
    /// </summary>
    public Transform magnifyingCamera;
    /// <summary>
    /// Seconds between the game-end event and the short trailer; read once in AwakeSetup into
    /// gameOverDelay.
    /// </summary>
    public float delayUntilGameOver = 2.0f;
    
    private WaitForSeconds gameOverDelay;
    
    /// <summary>
    /// Resets all demo progress for a new run and rebinds the state handlers; setting enabled to
    /// true subscribes to GameManager events through OnEnable when the component was disabled.
    /// </summary>
    public void StartDemo(bool freeplay = false) {
        GameManager.instance.persistenceManager.uiSpeed = UIManager.UISpeed.Medium;
        gameObject.SetActive(true);
        scanState = 0;
        // Cast from -1 to mark that nothing has been scanned yet this run.
        lastScanned = (PieceManager.Piece)(-1);
        isFreePlay = freeplay;
        enabled = true;

        beastSelection = null;
        warthogBeast = null;
        placedWarthog = false;
        placedShark = false;
        extinctWarning = false;
        extinctHappened = false;
        
        // Cleared first so repeated starts leave no stale entries; only these three states get
        // handlers.
        actionList.Clear();
        actionList[GameManager.State.GameBeforePiece] = OnGameWaitingForPiece;
        actionList[GameManager.State.GamePiecePresented] = OnPieceScanned;
        actionList[GameManager.State.GamePiecePlayed] = OnPiecePlaced;

        // DemoPiece is a struct, so the list returns a copy that must be written back. Step 0's
        // clip is reset because OnPieceScanned may have switched it to PlayWarthogAfterShark in an
        // earlier run.
        var item = demoList[0];
        item.clip = StoreDemoVideoContainer.VideoList.ScanWarthog;
        demoList[0] = item;

        GameManager.instance.uiManager.storeDemoOverlay.TogglePersistentRestartButton(true);
        GameManager.instance.uiManager.storeDemoOverlay.ToggleVictoryButtons(false);
        GameManager.instance.uiManager.storeDemoOverlay.btnLogoPlay.SetActive(false);
        GameManager.instance.uiManager.storeDemoOverlay.btnLogoSkip.SetActive(false);
        GameManager.instance.uiManager.uiWorld.scanSelectSprite.ForceNotActive();
    }
    
    /// <summary>
    /// Disabling first unsubscribes the handlers, so the switch to MainMenu runs without demo
    /// reactions; StartDemo re-enables the component before the demo start state and BeginPlay.
    /// </summary>
    public void RestartDemo(bool freeplay = false) {
        enabled = false;
        GameManager.instance.uiManager.worldCamera.CutToMainScreen();
        GameManager.instance.SetState(GameManager.State.MainMenu);
        StartDemo(freeplay);
        GameManager.instance.SetState(GameManager.State.StoreDemoStart);
        GameManager.instance.BeginPlay();
    }

    /// <summary>
    /// Outside store demo builds the component and its object are switched off, so no handler ever
    /// subscribes.
    /// </summary>
    void Awake() {
        if (Version.IsStoreDemo()) {
            AwakeSetup();
        } else {
            this.enabled = false;
            this.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Builds the one-time data: the cached game-over wait and the per-piece reactions. Each
    /// reaction shows one or two text messages chained through the overlay's hide callback and ends
    /// in ShowStep, so the step video appears only after the last message closes.
    /// </summary>
    private void AwakeSetup() {
        isFreePlay = false;
        gameOverDelay = new WaitForSeconds(delayUntilGameOver);
        pieceList[PieceManager.Piece.CreatureLand1] = () => {
            placedWarthog = true;
            var beasts = GameManager.instance.beastModel.beasts;
            // Takes the last entry of the beast list as the warthog just placed.
            warthogBeast = beasts[beasts.Count - 1];
            
            // With the other creature already placed the GetScore hint is skipped; the shark
            // reaction below mirrors this.
            if (placedShark) {
                GameManager.instance.uiManager.storeDemoOverlay.Show(Localizer.Value("menu.demo.WarthogSuccess"), false, ShowStep);
            } else {
                GameManager.instance.uiManager.storeDemoOverlay.Show(Localizer.Value("menu.demo.WarthogSuccess"), false, () => {
                    GameManager.instance.uiManager.storeDemoOverlay.Show(Localizer.Value("menu.demo.GetScore"), false, ShowStep);
                });
            }
        };
        pieceList[PieceManager.Piece.CreatureSea2] = () => {
            placedShark = true;
            if (placedWarthog) {
                GameManager.instance.uiManager.storeDemoOverlay.Show(Localizer.Value("menu.demo.SharkSuccess"), false, ShowStep);
            } else { 
                GameManager.instance.uiManager.storeDemoOverlay.Show(Localizer.Value("menu.demo.SharkSuccess"), false, () => {
                    GameManager.instance.uiManager.storeDemoOverlay.Show(Localizer.Value("menu.demo.GetScore"), false, ShowStep);
                });
            }
        };
        // Success needs both creatures; with only the warthog the failure goes straight to the
        // step, and with neither or only the shark a prompt to add the warthog follows.
        pieceList[PieceManager.Piece.Cross] = () => {
            if (placedWarthog && placedShark) {
                GameManager.instance.uiManager.storeDemoOverlay.Show(Localizer.Value("menu.demo.HybridMade"), false, () => {
                    GameManager.instance.uiManager.storeDemoOverlay.Show(Localizer.Value("menu.demo.Discover"), false, ShowStep);
                });
            } else if (placedWarthog) {
                GameManager.instance.uiManager.storeDemoOverlay.Show(Localizer.Value("menu.demo.CrossFailed"), false, ShowStep);
            } else {
                GameManager.instance.uiManager.storeDemoOverlay.Show(Localizer.Value("menu.demo.CrossFailed"), false, () => {
                    GameManager.instance.uiManager.storeDemoOverlay.Show(Localizer.Value("menu.demo.WarthogAdd"), false, ShowStep);
                });
            }
        };
        // Either creature on the board is enough for the boosted message.
        pieceList[PieceManager.Piece.ElementLandSea] = () => {
            if (placedWarthog || placedShark) {
                GameManager.instance.uiManager.storeDemoOverlay.Show(Localizer.Value("menu.demo.BoostedAny"), false, ShowStep);
            } else {
                GameManager.instance.uiManager.storeDemoOverlay.Show(Localizer.Value("menu.demo.ElementFailed"), false, () => {
                    GameManager.instance.uiManager.storeDemoOverlay.Show(Localizer.Value("menu.demo.WarthogAdd"), false, ShowStep);
                });
            }
        };
        // Checks the scanned target beast in order: one with fromCross1 set, then the warthog,
        // then the shark; if none matches, no message or step is shown.
        pieceList[PieceManager.Piece.ElementFireFire] = () => {
            if (!placedWarthog && !placedShark) {
                GameManager.instance.uiManager.storeDemoOverlay.Show(Localizer.Value("menu.demo.ElementFailed"), false, () => {
                    GameManager.instance.uiManager.storeDemoOverlay.Show(Localizer.Value("menu.demo.WarthogAdd"), false, ShowStep);
                });
                return;
            } else {
                if (beastSelection.targetBeast.fromCross1 != null) {
                    GameManager.instance.uiManager.storeDemoOverlay.Show(Localizer.Value("menu.demo.Wow"), false, ShowStep);
                } else if (beastSelection.targetBeast.definition.piece == PieceManager.Piece.CreatureLand1) {
                    GameManager.instance.uiManager.storeDemoOverlay.Show(Localizer.Value("menu.demo.WarthogBoosted"), false, ShowStep);
                } else if (beastSelection.targetBeast.definition.piece == PieceManager.Piece.CreatureSea2) {
                    GameManager.instance.uiManager.storeDemoOverlay.Show(Localizer.Value("menu.demo.SharkBoosted"), false, ShowStep);
                }
            }
        };
    }
    
    /// <summary>
    /// Mirrored in OnDisable, so toggling enabled attaches the demo to the game and detaches it.
    /// </summary>
    public void OnEnable() {
        GameManager.instance.onSetState += OnSetState;
        GameManager.instance.collapseManager.cooperativeCollapseManager.onStartCollapseTimer += OnStartCollapseTimer;
        GameManager.instance.collapseManager.cooperativeCollapseManager.onCancelCollapseTimer += OnCancelCollapseTimer;
        GameManager.instance.onGameEnd += OnGameOver;
    }

    public void OnDisable() {
        GameManager.instance.onSetState -= OnSetState;
        GameManager.instance.collapseManager.cooperativeCollapseManager.onStartCollapseTimer -= OnStartCollapseTimer;
        GameManager.instance.collapseManager.cooperativeCollapseManager.onCancelCollapseTimer -= OnCancelCollapseTimer;
        GameManager.instance.onGameEnd -= OnGameOver;
    }

    /// <summary>
    /// States without an entry in actionList are ignored.
    /// </summary>
    private void OnSetState(GameManager.State state) {
        if (actionList.ContainsKey(state)) actionList[state]();
    }

    /// <summary>
    /// The restart button is hidden in both modes while the collapse timer runs; only the guided
    /// demo also hides its overlay.
    /// </summary>
    private void OnStartCollapseTimer(WeightManager.CollapseType type) {
        GameManager.instance.uiManager.storeDemoOverlay.TogglePersistentRestartButton(false);
        if (isFreePlay) {
            return;
        }
        GameManager.instance.uiManager.storeDemoOverlay.Hide();
    }
    
    /// <summary>
    /// A cancelled collapse with every step done ends the demo with the short trailer; otherwise
    /// the overlay closes and, if the game waits for a piece, the current step is shown again.
    /// </summary>
    private void OnCancelCollapseTimer() {
        GameManager.instance.uiManager.storeDemoOverlay.TogglePersistentRestartButton(true);
        if (isFreePlay) {
            return;
        }
        if (scanState >= demoList.Count) {
            GameManager.instance.SetState(GameManager.State.StoreDemoEnd);
            GameManager.instance.uiManager.storeDemoOverlay.PlayAppleVideoShort();
        } else {
            GameManager.instance.uiManager.storeDemoOverlay.Hide();
            if (scanState < demoList.Count && GameManager.instance.state == GameManager.State.GameBeforePiece) {
                ShowStep();
            }
        } 
    }
    
    /// <summary>
    /// Waits delayUntilGameOver seconds through DelayGameOverScreen before showing the short
    /// trailer.
    /// </summary>
    private void OnGameOver() {
        StopCoroutine(DelayGameOverScreen());
        StartCoroutine(DelayGameOverScreen());
    }

    private IEnumerator DelayGameOverScreen() {
        // gameOverDelay is created once in AwakeSetup, so changing delayUntilGameOver after that
        // has no effect.
        yield return gameOverDelay;
        GameManager.instance.uiManager.storeDemoOverlay.PlayAppleVideoShort();
    }

    /// <summary>
    /// Records what was scanned and which beast the scan sprite points at; the reaction itself
    /// waits for OnGameWaitingForPiece.
    /// </summary>
    private void OnPieceScanned() {
        if (isFreePlay) {
            return;
        }
        GameManager.instance.uiManager.storeDemoOverlay.Hide();
        lastScanned = GameManager.instance.stackManager.AttemptGetTopStackEntry().pieceStackEntry.pieceToResolve;
        beastSelection = new BeastSelection(GameManager.instance.uiManager.uiWorld.scanSelectSprite.beast);
        
        // First step only: scanning the warthog on an empty board plays the placement video, and
        // any other first scan switches step 0 to the clip for playing the warthog after the
        // shark.
        if (scanState == 0) {
            if (GameManager.instance.pieceManager._piecesPlaced.Count == 0 && lastScanned == PieceManager.Piece.CreatureLand1) {
                GameManager.instance.uiManager.storeDemoOverlay.Show(StoreDemoVideoContainer.VideoList.PlaceWarthog);
            } else {
                var item = demoList[0];
                item.clip = StoreDemoVideoContainer.VideoList.PlayWarthogAfterShark;
                demoList[0] = item;
            }
        }
    }

    private void OnPiecePlaced() {
        if (isFreePlay) {
            return;
        }
        GameManager.instance.uiManager.storeDemoOverlay.Hide();
    }

    /// <summary>
    /// While the placement timer runs the turn is not settled, so nothing is shown.
    /// </summary>
    private void OnGameWaitingForPiece() {
        if (isFreePlay) {
            return;
        }
        if (GameManager.instance.piecePlacementManager.placementTimerRunning) {
            return;
        }
        // Progress is recomputed from the board before choosing what to show.
        ValidateDemoState();

        if (scanState < demoList.Count) {
            // A scanned piece with a reaction gets that reaction; other pieces, or no scan yet,
            // show the current step directly.
            if (pieceList.ContainsKey(lastScanned)) {
                pieceList[lastScanned]();
            } else {
                ShowStep();
            }
        } else {
            // All steps done: a closing message, then the collapse video.
            GameManager.instance.uiManager.storeDemoOverlay.Show(Localizer.Value("menu.demo.AwesomeWorld"), false, () => {
                GameManager.instance.uiManager.storeDemoOverlay.Show(StoreDemoVideoContainer.VideoList.CollapseTower);
            });
        }
    }

    /// <summary>
    /// Shows the current step's clip unless a one-time warthog population message comes first;
    /// those messages call ShowStep again when they hide, and their flags let that second call
    /// reach the clip.
    /// </summary>
    private void ShowStep() {
        bool fullscreen = true;
        var item = demoList[scanState];
        
        // Step 4 uses the small panel with the magnifying glass and, with exactly three beasts,
        // adds a permanent message keyed by the newest beast's uid, as in "menu.demo." plus the
        // third beast's uid.
        if (scanState == 4) {
            fullscreen = false;
            GameManager.instance.uiManager.storeDemoOverlay.ToggleMagnifyingGlass(true);
            var beasts = GameManager.instance.beastModel.beasts;
            if (beasts.Count == 3) {
                string key = "menu.demo." + beasts[beasts.Count -1].definition.uid;
                GameManager.instance.uiManager.storeDemoOverlay.Show(Localizer.Value(key), true);
            }
        }

        if (warthogBeast != null) {
            // Extinction is checked before the warning. Example: pop 1 shows OhNo, its hide calls
            // ShowStep, extinctWarning is now true, so the clip is shown.
            if (!extinctHappened && warthogBeast.extinct) {
                extinctHappened = true;
                GameManager.instance.uiManager.storeDemoOverlay.Show(Localizer.Value("menu.demo.WarthogExtinct"), false, ShowStep);
                return;
            } else if (!extinctWarning && warthogBeast.pop == 1) {
                extinctWarning = true;
                GameManager.instance.uiManager.storeDemoOverlay.Show(Localizer.Value("menu.demo.OhNo"), false, ShowStep);
                return;
            }
        }

        GameManager.instance.uiManager.storeDemoOverlay.Show(item.clip, fullscreen);
    }

    /// <summary>
    /// Brings the placed flags and scanState in line with the pieces on the board; the flags are
    /// only ever set here, never cleared.
    /// </summary>
    private void ValidateDemoState() {
        // Update pieces progress
        var piecesPlaced = GameManager.instance.pieceManager._piecesPlaced;
        int len = piecesPlaced.Count;
        for (int j = 0; j < len; j++) {
            var piece = piecesPlaced[j].type;
            if (piece == PieceManager.Piece.CreatureLand1) {
                placedWarthog = true;
            } else if (piece == PieceManager.Piece.CreatureSea2) {
                placedShark = true;
            }
        }

        // At least as many placed pieces as demo steps counts as finished, whichever pieces they are.
        // Example: 6 placed with 6 steps sets scanState to 6.
        if (len >= demoList.Count) {
            scanState = demoList.Count;
            return;
        }

        // Update the state to the missing step in the demo
        for (int i = scanState; i < demoList.Count; i++) {
            bool found = false;
            var lookAhead = demoList[i].piece;
            for (int j = 0; j < len; j++) {
                if (lookAhead == piecesPlaced[j].type) {
                    found = true;
                    break;
                }
            }
            if (!found) {
                scanState = i;
                break;
            }
        }
    }

    #region Animations
    /// <summary>
    /// Clones the highlight prefab behind every beast score and the global score, scaled four times
    /// there, destroying them after 4 and 5 seconds.
    /// </summary>
    private void HighlightScores() {
        var beasts = GameManager.instance.uiManager.uiWorld.beasts;
        for (int i = 0; i < beasts.Count; i++) {
            var beast = beasts[i];
            var anchor = beast.scoreGO.transform;

            var scoreHighlight = Instantiate(scoreHighligherPrefab, anchor.position, Quaternion.identity);
            scoreHighlight.transform.SetParent(anchor);
            // First sibling, so the highlight draws beneath the score it marks.
            scoreHighlight.transform.SetAsFirstSibling();
            Destroy(scoreHighlight, 4.0f);
        }

        var globalAnchor = GameManager.instance.uiManager.uiWorld.scoreDisplay.transform;
        var globalScoreHighlight = Instantiate(scoreHighligherPrefab, globalAnchor.position, Quaternion.identity);
        globalScoreHighlight.transform.SetParent(globalAnchor);
        globalScoreHighlight.transform.localScale = Vector3.one * 4.0f;
        globalScoreHighlight.transform.SetAsFirstSibling();
        Destroy(globalScoreHighlight, 5.0f);
    }
    #endregion

    /// <summary>
    /// One demo step: the clip shown for it and the piece whose placement completes it.
    /// </summary>
    [System.Serializable]
    public struct DemoPiece {
        [SerializeField] public StoreDemoVideoContainer.VideoList clip;
        [SerializeField] public PieceManager.Piece piece;
    }
}
