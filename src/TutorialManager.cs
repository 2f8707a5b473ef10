/*
 * Runs the game's tutorial by watching GameManager events, piece counts and beast populations, and
 * by showing localized overlay pages when the right conditions hold. Each message records a
 * TutorialState in tutorialSectionsSeen, and that list is what stops the message from showing
 * again; VolcanoRestack entries are also counted there. Before showing a message the code calls
 * ClearEventListeners, and afterwards it subscribes a dismiss handler to
 * GameManager.instance.onSetState, so the overlay closes on the next piece presented, the next
 * piece played or a click. The public methods that return WaitForContinue are called from the game
 * flow; when they show a message they set pausing and hand back a predicate that reads that field,
 * and a dismiss handler or MaybeHideOnPresented later clears it. Collapse-timer events turn a
 * WeightManager.CollapseType into a volcano message on a separate overlay, and the last such
 * message picks the text shown when a game ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Every collaborator is reached through GameManager.instance, so that singleton must exist before
/// OnEnable runs and must stay alive until OnDisable.
/// </summary>
public class TutorialManager : MonoBehaviour
{
    // Whether we are performing the very first initial tutorial; set at the beginning of game start and persists between games
    public bool firstRunTutorial;
    
    // Whether we are in a tutorial or not right now. This doesn't necessarily correspond to firstRunTutorial because players can choose to do the tutorial after playing for a while, for instance.
    public bool inTutorial;
    
    // Our current state. Set after certain events to trigger specific tutorial messages in specific circumstances.
    public TutorialState state;
    
    // A list of all the tutorial states we've seen this run
    public List<TutorialState> tutorialSectionsSeen;
    
    /// <summary>
    /// Each value is also an entry in tutorialSectionsSeen, and OnEnd compares that list against
    /// every value through allTutorialSections, so adding a value here adds to what must be seen
    /// before inTutorial is cleared.
    /// </summary>
    public enum TutorialState
    {
        /// <summary>
        /// Set by StartFireflyIntro; while the state stays here, the firefly feedback methods and
        /// EndOfElementBoost can show their result messages.
        /// </summary>
        FireflyIntro,
        FireflyFeedback,
        DoneIntroLoop,
        
        // States that are normally placeholders that get changed to something important on transition
        ExtinctionPlaceholderToMakeItHappenNextTurn,
        
        // These sections have shown the message detailing what happened when you don't deal with a low beast. If you save the low beast and then go extinct a second time, you'll get the same messages again.
        ExtinctionRecovered,
        ExtinctionDead,
        
        // These section handle our first extinction warning loop (in which we introduce the element betas)
        ExtinctionYouCanSaveThem,
        /// <summary>
        /// Set by MaybeStartExtinction the first time any beast's pop reaches 1, and it also sets
        /// beastForExtinctionWarning.
        /// </summary>
        Extinction,
        
        // End of loop
        NotInTutorial,
        FirstBeast,
        FirstBeastPlace,
        SecondBeast,
        SecondBeastAfter,
        Jealousy,
        JealousyFixedWithElements,
        JealousyFixedWithElementsAfterEffect,
        ExplainMiracles,
        HintMigrate,
        HintCross,
        HintMiracle,
        /// <summary>
        /// Added once for each REBUILD volcano message, so the number of these entries acts as a
        /// counter that rotates the message text and hides it after 9.
        /// </summary>
        VolcanoRestack,
        CrossDone,
        /// <summary>
        /// Recorded by OnEnd before the text for a lost game is shown.
        /// </summary>
        TryAgain,
    };
    
    // Whether we are explicitly pausing our processes right now, to be resumed after some user interaction
    public bool pausing;

    // Whatever beast we last set the tutorial to watch
    public Beast beastForExtinctionWarning;

    /// <summary>
    /// Enum.GetValues returns an array of every TutorialState; the cast lets OnEnd apply Except to
    /// it directly.
    /// </summary>
    public IEnumerable<TutorialState> allTutorialSections
    {
        get { return (TutorialState[]) Enum.GetValues(typeof(TutorialState));  }
    }
    
    // If the player has seen all the fundamental explanations. If so, we won't repeat them.
    public bool DoneIntroLoop
    {
        // Becomes true only after OnSetState adds DoneIntroLoop, which happens once
        // JealousyFixedWithElements has been recorded.
        get { return tutorialSectionsSeen.Contains(TutorialState.DoneIntroLoop); }
    }
    
    // Starts a first-time tutorial
    public void StartTutorial(bool firstRunTutorial)
    {
        // Clearing tutorialSectionsSeen makes every message eligible again, even for a player who
        // has finished the tutorial before; a first run hides the quit button, and a chosen replay
        // shows it.
        this.firstRunTutorial = firstRunTutorial;
		inTutorial = true;
        tutorialSectionsSeen.Clear();
        if (firstRunTutorial)
        {
            GameManager.instance.uiManager.tutorialIntro.HideQuitButton();
        }
        else
        {
            GameManager.instance.uiManager.tutorialIntro.ShowQuitButton();
        }
    }

    // Called at the end of a game to see if we need to keep going on the tutorial or not
    public void MaybeReset()
    {
        // A first-run tutorial keeps inTutorial true from one game to the next; in that case OnEnd
        // clears it only after every section has been seen.
        if (!firstRunTutorial)
        inTutorial = false;
    }

    // Set up game state transition events to allow us to trigger tutorial messages at certain points
    public void OnEnable()
    {
        // Each subscription here has a matching removal in OnDisable, so a disabled manager gets
        // no game events and repeated enables do not stack handlers.
        GameManager.instance.onSetState += OnSetState;
        GameManager.instance.onStartCollapseTimer += OnStartCollapseTimer;
        GameManager.instance.onCancelCollapseTimer += OnCancelCollapseTimer;
        GameManager.instance.onUpdateCollapseType += OnUpdateCollapseType;
    }

    public void OnDisable()
    {
        GameManager.instance.onSetState -= OnSetState;
        GameManager.instance.onStartCollapseTimer -= OnStartCollapseTimer;
        GameManager.instance.onCancelCollapseTimer -= OnCancelCollapseTimer;
        GameManager.instance.onUpdateCollapseType -= OnUpdateCollapseType;
    }

    // Handle state transitions we're watching for to create tutorial messages
    void OnSetState(GameManager.State state)
    {
        // This check sits above the inTutorial return, so it runs in every game. For example, a
        // game that ends before DoneIntroLoop leaves the list holding only FirstBeast; on turn 0
        // of the next game the first-beast intro is skipped, and OnEnd, called below, always finds
        // TryAgain missing.
        if (state == GameManager.State.End && !DoneIntroLoop) 
        {
            // Reset the tutorial log if we end a game before DoneIntroLoop
            tutorialSectionsSeen.Clear();
            tutorialSectionsSeen.Add(TutorialState.FirstBeast);
        }
        
        // Nothing below runs outside the tutorial, and that includes the onSetGameStateAutoClear
        // call at the end.
        if (!inTutorial) return;
        
        // When a piece of a kind is already on offer, its hint is marked seen without being shown,
        // so the GameBeforePiece checks never suggest a piece the player already has.
        if (state == GameManager.State.GamePiecePresented)
        {
            if (GameManager.instance.pieceManager.GetPieceCount(PieceManager.Piece.Migrate) > 0)
            if (!tutorialSectionsSeen.Contains(TutorialState.HintMigrate))
              tutorialSectionsSeen.Add(TutorialState.HintMigrate);
            
            if (GameManager.instance.pieceManager.GetPieceCount(PieceManager.Piece.Cross) > 0)
            if (!tutorialSectionsSeen.Contains(TutorialState.HintCross))
              tutorialSectionsSeen.Add(TutorialState.HintCross);
            
            if (GameManager.instance.pieceManager.GetPieceCount(PieceManager.Piece.MiracleDistraction) > 0
                || GameManager.instance.pieceManager.GetPieceCount(PieceManager.Piece.MiracleTiming) > 0
                || GameManager.instance.pieceManager.GetPieceCount(PieceManager.Piece.MiracleWeight) > 0)
                if (!tutorialSectionsSeen.Contains(TutorialState.HintMiracle))
                  tutorialSectionsSeen.Add(TutorialState.HintMiracle);
        }

        // The intro loop is checked in a fixed order, from the first beast to the second beast and
        // on to the equal-pop prompts; every check is a separate if, so one call can run more than
        // one message setup.
        if (state == GameManager.State.GameBeforePiece)
        {
            // Do initials
            if (!DoneIntroLoop)
            {
                // Only turn 0 with FirstBeast unrecorded starts the intro; the reset at game end
                // adds FirstBeast, which blocks this branch in later games.
                if (GameManager.instance.turn == 0 && !tutorialSectionsSeen.Contains(TutorialState.FirstBeast))
                {
                    this.StartFirstBeast();
                }

                // If every beast is gone after turn 0 and the second-beast step has not happened,
                // the first-beast intro starts again; FirstBeast is added a second time, and
                // Contains checks are not affected by the repeat.
                if (GameManager.instance.turn > 0 
                    && !GameManager.instance.beastModel.beasts.Any() 
                    && !tutorialSectionsSeen.Contains(TutorialState.SecondBeast))
                {
                    this.StartFirstBeast();
                }

                // Do first non-initial
                if (GameManager.instance.turn > 0 
                    && GameManager.instance.beastModel.beasts.Count() == 1 
                    && !tutorialSectionsSeen.Contains(TutorialState.SecondBeast))
                {
                    // A lone beast whose pop is exactly 6 gets the smaller-beast prompt instead,
                    // and because SecondBeast stays unrecorded, this check runs again on the next
                    // turn.
                    if (GameManager.instance.beastModel.beasts[0].pop != 6)
                    {
                        this.StartSecondBeast();
                    }
                    else
                    {
                        // PlaceASmallerBeast and PlaceABiggerBeast record no state, so they repeat
                        // on each GameBeforePiece for as long as their condition holds.
                        this.PlaceASmallerBeast();
                    }
                }

                // Do second non-initial
                if (GameManager.instance.turn > 0 
                    && GameManager.instance.beastModel.beasts.Count() > 1 
                    && !tutorialSectionsSeen.Contains(TutorialState.SecondBeastAfter))
                {
                    // beasts[0] is safe here because Count is greater than 1. For example, pops
                    // [3,3] ask for a bigger beast, [6,6] ask for a smaller one, and [3,6] fall
                    // through, since EndOfAddedBeast handles beasts with differing pops.
                    int popToCheck = GameManager.instance.beastModel.beasts[0].pop;
                    if (GameManager.instance.beastModel.beasts.All(b => b.pop == popToCheck))
                    {
                        if (popToCheck == 3)
                        {
                            this.PlaceABiggerBeast();
                        }
                        else
                        {
                            this.PlaceASmallerBeast();
                        }
                    }
                }

                // This runs inside the !DoneIntroLoop branch, so DoneIntroLoop is added exactly
                // once, and every later GameBeforePiece takes the branches below.
                if (tutorialSectionsSeen.Contains(TutorialState.JealousyFixedWithElements))
                {
                    tutorialSectionsSeen.Add(TutorialState.DoneIntroLoop);
                }
            }
            else if (GameManager.instance.beastModel.beasts.Any())
            {
                // This else-if chain runs at most one branch per turn, so a pending extinction
                // follow-up comes before any hint. ExtinctionYouCanSaveThem leads to the
                // placeholder on this turn and to the survived or dead message on the next.
                if (this.state == TutorialState.ExtinctionYouCanSaveThem && !tutorialSectionsSeen.Contains(TutorialState.ExtinctionPlaceholderToMakeItHappenNextTurn))
                {
                    tutorialSectionsSeen.Add(TutorialState.ExtinctionPlaceholderToMakeItHappenNextTurn);
                }
                else if (tutorialSectionsSeen.Contains(TutorialState.ExtinctionPlaceholderToMakeItHappenNextTurn) 
                         && !tutorialSectionsSeen.Contains(TutorialState.ExtinctionRecovered) 
                         && !tutorialSectionsSeen.Contains(TutorialState.ExtinctionDead))
                {
                    // beastForExtinctionWarning was set by MaybeStartExtinction; the branch reads
                    // whether that same beast has gone extinct since the warning.
                    if (beastForExtinctionWarning.extinct)
                    {
                        this.ExtinctionDead();
                    }
                    else
                    {
                        this.ExtinctionRecovered();
                    }
                }
                else if (GameManager.instance.beastModel.beasts.All(b => b.pop != 1))
                {
                    // The four hint checks below are independent, so a single turn can run several
                    // of them; each one calls ClearEventListeners and Setup again after the one
                    // before it.
                    if (GameManager.instance.turn > 0 && GameManager.instance.beastModel.beasts.Count() >= 2 && !tutorialSectionsSeen.Contains(TutorialState.HintCross))
                    {
                        this.StartHintCross();
                    }

                    if (GameManager.instance.turn >= 6 && GameManager.instance.beastModel.beasts.Any() && !tutorialSectionsSeen.Contains(TutorialState.FireflyIntro))
                    {
                        this.StartFireflyIntro();
                    }
                    
                    // The migrate hint is skipped while a Migrate piece is held, and the
                    // GamePiecePresented branch marks it seen as soon as one is offered.
                    if (GameManager.instance.turn >= 8 && GameManager.instance.beastModel.beasts.Any() && GameManager.instance.pieceManager.GetPieceCount(PieceManager.Piece.Migrate) == 0 && !tutorialSectionsSeen.Contains(TutorialState.HintMigrate))
                    {
                        this.StartHintMigrate();
                    }

                    if (GameManager.instance.turn >= 10 && GameManager.instance.beastModel.beasts.Count() >= 2)
                    {
                        // GroupBy on pop counts the distinct pop values. For example, pops [2,2]
                        // form one group and get no hint, while [2,4] form two groups and qualify
                        // if no miracle piece is held.
                        if (GameManager.instance.beastModel.beasts.GroupBy(b => b.pop).Count() > 1 
                            && GameManager.instance.pieceManager.GetPieceCount(PieceManager.Piece.MiracleDistraction) == 0
                            && GameManager.instance.pieceManager.GetPieceCount(PieceManager.Piece.MiracleTiming) == 0
                            && GameManager.instance.pieceManager.GetPieceCount(PieceManager.Piece.MiracleWeight) == 0
                            && !tutorialSectionsSeen.Contains(TutorialState.HintMiracle))
                        {
                            this.StartHintMiracle();
                        }
                    }
                }
            }
            else
            {
                // With the intro loop done and no beasts, this state shows nothing and only logs.
                GameManager.DebugLogError("No beasts!");
            }
        }
        else if (state == GameManager.State.End)
        {
            // OnEnd is reached only while inTutorial is true, and only after the reset above has
            // already run for the End state.
            OnEnd();
        }
        

        // This is raised after the tutorial's own handling, so a subscriber sees the state only
        // after any new message has been set up.
        if (onSetGameStateAutoClear != null)
        {
            onSetGameStateAutoClear(state);
        }
    }
    
    #region UI

    /// <summary>
    /// ClearEventListeners sets this to null, which drops every subscriber at once each time a new
    /// message starts.
    /// </summary>
    public event GameManager.OnSetState onSetGameStateAutoClear;
    
    /// <summary>
    /// Only this event and the overlay's listeners are cleared here; handlers added to
    /// GameManager.instance.onSetState are left alone, which is why DismissOverlayOnPresented and
    /// DismissOverlayOnClick remove themselves from it.
    /// </summary>
    public void ClearEventListeners()
    {
        onSetGameStateAutoClear = null;
        GameManager.instance.uiManager.tutorialOverlay.ClearListeners();
    }
    
    // This beast is a placeholder introductory visual and should probably be replaced by being temporarily added to the beast model instead
    public GameObject firstBeastAnimPrefab;
    public GameObject placeFirstBeastAnimPrefab;
    public GameObject secondBeastAnimPrefab;
    
    public GameObject hintMigratePrefab;
    public GameObject hintCrossPrefab;
    public GameObject hintMiraclePrefab;
    
    public GameObject jealousyPage1Prefab;
    public GameObject jealousyPage2Prefab;
    public GameObject jealousyPage3Prefab;

    /// <summary>
    /// Shared by the first boost explanation and the extinction2 reminder in StartYouCanBoostThem.
    /// </summary>
    public GameObject saveWithElementPrefab;
    /// <summary>
    /// YouCanBoostThemPage2 picks one of these three prefabs from the element of the beast with the
    /// lowest pop.
    /// </summary>
    public GameObject airElementsPrefab;
    public GameObject landElementsPrefab;
    public GameObject seaElementsPrefab;

    public GameObject miraclesPage1Prefab;
    public GameObject miraclesPage2Prefab;
    
    public GameObject endTryAgainPrefab;

    public GameObject fireflyPrefab;
    
    // Our last known readout of the current volcano state
    TutorialVolcanoMessage tutorialVolcanoMessage;
    /// <summary>
    /// NONE means no volcano text is up; OnUpdateCollapseType and OnCancelCollapseTimer act only
    /// when the value is not NONE, and OnEnd reads the value to choose the text for a lost game.
    /// </summary>
    private enum TutorialVolcanoMessage
    {
        NONE,
        WRONG_PIECE,
        NOT_SCANNED,
        REBUILD
    }
    
    /// <summary>
    /// The overlay stays up across the next GamePiecePresented, at which point
    /// ProgressToPlaceFirstBeast replaces it with the placing prompt.
    /// </summary>
    void StartFirstBeast()
    {
        ClearEventListeners();

        state = TutorialState.FirstBeast;
        tutorialSectionsSeen.Add(state);

        GameManager.instance.uiManager.tutorialOverlay.Setup(
            UITutorialOverlay.Layout.TextAndImage,
            Localizer.Value("menu.tutorial.firstBeast"),
            firstBeastAnimPrefab
        );

        GameManager.instance.onSetState += ProgressToPlaceFirstBeast;
        GameManager.DebugLog("TUT: let's scan first beast");
    }

    void ProgressToPlaceFirstBeast(GameManager.State gmState)
    {
        // Checking state as well as gmState stops this handler from replacing a message that a
        // different section has shown since.
        if (gmState == GameManager.State.GamePiecePresented && state == TutorialState.FirstBeast)
        {
            ClearEventListeners();
            state = TutorialState.FirstBeastPlace;
            tutorialSectionsSeen.Add(state);

            GameManager.instance.uiManager.tutorialOverlay.Setup(
                UITutorialOverlay.Layout.Bottom,
                Localizer.Value("menu.tutorial.placeFirstBeast"),
                placeFirstBeastAnimPrefab
            );

            // Unlike most pages, this one is dismissed only when a piece is played, so the prompt
            // stays up while the player places the piece.
            GameManager.instance.onSetState += DismissOverlayOnPlaced;
            GameManager.DebugLog("TUT: let's place first beast");
        }
    }

    /// <summary>
    /// The state is recorded here rather than in _StartSecondBeast, so going back from page 2 to
    /// page 1 does not add SecondBeast again.
    /// </summary>
    void StartSecondBeast()
    {
        state = TutorialState.SecondBeast;
        tutorialSectionsSeen.Add(state);
        _StartSecondBeast();
    }

    void _StartSecondBeast()
    {
        ClearEventListeners();

        // SecondBeastPage2 goes in the argument slot that other first pages use for the following
        // page; page 2 passes _StartSecondBeast back in the slot used to return, so the player can
        // move between the two pages.
        GameManager.instance.uiManager.tutorialOverlay.Setup(
            UITutorialOverlay.Layout.Bottom,
            Localizer.Value("menu.tutorial.placeFirstBeastAfter", 
                new Dictionary<string, string>
                {
                    { "warthog", GameManager.instance.beastModel.beasts.MinBy(b => b.pop).name }, 
                    { "x", GameManager.instance.scoreManager.score.ToString() }
                }),
                null,
                null,
                SecondBeastPage2
        );

        GameManager.instance.onSetState += DismissOverlayOnPresented;
        GameManager.DebugLog("TUT: let's place second beast");
    }
    
    void SecondBeastPage2()
    {
        ClearEventListeners();
        GameManager.instance.uiManager.tutorialOverlay.Setup(
            UITutorialOverlay.Layout.TextAndImage,
            Localizer.Value("menu.tutorial.secondBeast"),
            secondBeastAnimPrefab,
            DismissOverlayOnClick,
            null,
            _StartSecondBeast
        );

        GameManager.instance.onSetState += DismissOverlayOnPresented;
        GameManager.DebugLog("TUT: let's place second beast");
    }

    /// <summary>
    /// beasts[0] is read before the inTutorial test, so this needs at least one beast to exist. For
    /// example, pops [3,6] differ, which shows the second-beast-after message once and pauses.
    /// </summary>
    public WaitForContinue EndOfAddedBeast()
    {
        int pop = GameManager.instance.beastModel.beasts[0].pop;
        if (inTutorial && GameManager.instance.beastModel.beasts.Any(b => b.pop != pop) && !tutorialSectionsSeen.Contains(TutorialState.SecondBeastAfter))
        {
            state = TutorialState.SecondBeastAfter;
            tutorialSectionsSeen.Add(state);
            _StartSecondBeastAfter();
            pausing = true;
            // The lambda captures the field rather than its current value, so each call to it
            // returns whatever pausing holds at that moment.
            return new WaitForContinue(() => pausing);
        }

        return null;
    }
    /// <summary>
    /// The last beast in the list, together with its pop at the start of the move, fills the
    /// message.
    /// </summary>
    void _StartSecondBeastAfter()
    {
        ClearEventListeners();

        GameManager.instance.uiManager.tutorialOverlay.Setup(
            UITutorialOverlay.Layout.Bottom,
            Localizer.Value("menu.tutorial.secondBeastAfter",
                new Dictionary<string, string>
                {
                    { "shark", GameManager.instance.beastModel.beasts.Last().name },
                    { "x",  GameManager.instance.beastModel.beasts.Last().popAtStartOfMove.ToString() }
                }),
            null,
            DismissOverlayOnClick
        );

        GameManager.instance.onSetState += DismissOverlayOnPresented;
        GameManager.DebugLog("TUT: placed second beast");
    }

    /// <summary>
    /// Reuses secondBeastAnimPrefab, while PlaceASmallerBeast reuses firstBeastAnimPrefab.
    /// </summary>
    void PlaceABiggerBeast()
    {
        ClearEventListeners();

        GameManager.instance.uiManager.tutorialOverlay.Setup(
            UITutorialOverlay.Layout.TextAndImage,
            Localizer.Value("menu.tutorial.placeBiggerBeast"),
            secondBeastAnimPrefab,
            DismissOverlayOnClick
        );

        GameManager.instance.onSetState += DismissOverlayOnPresented;
        GameManager.DebugLog("TUT: let's place bigger beast");
    }

    void PlaceASmallerBeast()
    {
        ClearEventListeners();

        GameManager.instance.uiManager.tutorialOverlay.Setup(
            UITutorialOverlay.Layout.TextAndImage,
            Localizer.Value("menu.tutorial.placeSmallerBeast"),
            firstBeastAnimPrefab,
            DismissOverlayOnClick
        );

        GameManager.instance.onSetState += DismissOverlayOnPresented;
        GameManager.DebugLog("TUT: let's place smaller beast");
    }
    
    /// <summary>
    /// OnSetState calls this only from turn 8 onward, when no Migrate piece is held and HintMigrate
    /// has not been seen.
    /// </summary>
    void StartHintMigrate()
    {
        ClearEventListeners();

        state = TutorialState.HintMigrate;
        tutorialSectionsSeen.Add(state);

        GameManager.instance.uiManager.tutorialOverlay.Setup(
            UITutorialOverlay.Layout.TextAndImage,
            Localizer.Value("menu.tutorial.hintMigrate"),
            hintMigratePrefab,
            DismissOverlayOnClick
        );

        GameManager.instance.onSetState += DismissOverlayOnPresented;
        GameManager.DebugLog("TUT: try migrate?");
    }
    
    void StartHintCross()
    {
        ClearEventListeners();

        state = TutorialState.HintCross;
        // The guard keeps HintCross to a single entry in the list, even though the
        // GamePiecePresented branch also adds it.
        if (!tutorialSectionsSeen.Contains(TutorialState.HintCross))
            tutorialSectionsSeen.Add(state);

        GameManager.instance.uiManager.tutorialOverlay.Setup(
            UITutorialOverlay.Layout.TextAndImage,
            Localizer.Value("menu.tutorial.hintCross"),
            hintCrossPrefab,
            DismissOverlayOnClick
        );

        GameManager.instance.onSetState += DismissOverlayOnPresented;
        GameManager.DebugLog("TUT: try cross?");
    }

    Beast doneCrossBeast;
    /// <summary>
    /// This returns null whether or not it shows the pages, so it never sets pausing; the pages
    /// close on a click or on the next piece presented.
    /// </summary>
    public WaitForContinue DoneCross(Beast beast)
    {
        if (inTutorial && tutorialSectionsSeen.Contains(TutorialState.HintCross) && !tutorialSectionsSeen.Contains(TutorialState.CrossDone))
        {
            // The beast is stored in a field so that both pages, which can be flipped back and
            // forth, name the same beast.
            doneCrossBeast = beast;
            DoneCrossPage1();
        }

        return null;
    }

    void DoneCrossPage1()
    {
        ClearEventListeners();

        state = TutorialState.CrossDone;
        tutorialSectionsSeen.Add(state);

        GameManager.instance.uiManager.tutorialOverlay.Setup(
            UITutorialOverlay.Layout.Bottom,
            Localizer.Value("menu.tutorial.crossDone.page1", new Dictionary<string, string> {{"beast", doneCrossBeast.name}}),
            null,
            null,
            DoneCrossPage2,
            null
        );
        
        GameManager.instance.onSetState += DismissOverlayOnPresented;
    }
    
    void DoneCrossPage2()
    {
        ClearEventListeners();

        // CrossDone is added each time this page is shown, so paging back and forth leaves
        // repeated entries; the Contains checks give the same result either way.
        state = TutorialState.CrossDone;
        tutorialSectionsSeen.Add(state);

        GameManager.instance.uiManager.tutorialOverlay.Setup(
            UITutorialOverlay.Layout.Bottom,
            Localizer.Value("menu.tutorial.crossDone.page2", new Dictionary<string, string> { { "beast", doneCrossBeast.name } }),
            null,
            null,
            DismissOverlayOnClick, 
            DoneCrossPage1
        );
        
        GameManager.instance.onSetState += DismissOverlayOnPresented;
    }

    void StartFireflyIntro()
    {
        state = TutorialState.FireflyIntro;
        tutorialSectionsSeen.Add(state);

        FireflyIntroPage1();
    }

    /// <summary>
    /// Page 1 hides the scan selection sprite and page 2 shows it again; DismissOverlayOnPresented
    /// also shows it while state is FireflyIntro, so closing the overlay from page 1 does not leave
    /// it hidden.
    /// </summary>
    void FireflyIntroPage1()
    {
        ClearEventListeners();

        GameManager.instance.uiManager.uiWorld.scanSelectSprite.hidden = true;
        GameManager.instance.uiManager.tutorialOverlay.Setup(
            UITutorialOverlay.Layout.TextAndImage,
            Localizer.Value("menu.tutorial.fireflyIntro.page1"),
            fireflyPrefab,
            null,
            FireflyIntroPage2
        );

        GameManager.instance.onSetState += DismissOverlayOnPresented;
    }

    void FireflyIntroPage2()
    {
        ClearEventListeners();

        GameManager.instance.uiManager.uiWorld.scanSelectSprite.hidden = false;
        GameManager.instance.uiManager.tutorialOverlay.Setup(
            UITutorialOverlay.Layout.Top,
            Localizer.Value("menu.tutorial.fireflyIntro.page2"),
            null,
            null,
            FireflyIntroPage3,
            FireflyIntroPage1
        );

        GameManager.instance.onSetState += DismissOverlayOnPresented;
    }

    void FireflyIntroPage3()
    {
        ClearEventListeners();

        GameManager.instance.uiManager.tutorialOverlay.Setup(
            UITutorialOverlay.Layout.Top,
            Localizer.Value("menu.tutorial.fireflyIntro.page3"),
            null,
            DismissOverlayOnClick,
            null,
            FireflyIntroPage2
        );

        GameManager.instance.onSetState += DismissOverlayOnPresented;
    }

    /// <summary>
    /// This fires only while state is still FireflyIntro and then moves state to FireflyFeedback,
    /// so the migrate and cross feedback methods between them show one message.
    /// </summary>
    public WaitForContinue MaybeShowFireflyFeedbackForMigrate(UIManager.ShowableEvent showableEvent)
    {
        if (inTutorial && state == TutorialState.FireflyIntro)
        {
            ClearEventListeners();

            state = TutorialState.FireflyFeedback;
            tutorialSectionsSeen.Add(state);
            GameManager.instance.uiManager.tutorialOverlay.Setup(
                UITutorialOverlay.Layout.Bottom,
                Localizer.Value("menu.tutorial.fireflyResult.migrate", new Dictionary<string, string>{{"beast", showableEvent.beast.fromMigrate.name}}),
                null,
                DismissOverlayOnClick
            );

            GameManager.instance.onSetState += DismissOverlayOnPresented;
            
            pausing = true;
            return new WaitForContinue(() => pausing);
        }

        return null;
    }
    
    public WaitForContinue MaybeShowFireflyFeedbackForCross(UIManager.ShowableEvent showableEvent)
    {
        if (inTutorial && state == TutorialState.FireflyIntro)
        {
            ClearEventListeners();

            state = TutorialState.FireflyFeedback;
            tutorialSectionsSeen.Add(state);
            
            GameManager.instance.uiManager.tutorialOverlay.Setup(
                UITutorialOverlay.Layout.Bottom,
                Localizer.Value("menu.tutorial.fireflyResult.cross", new Dictionary<string, string>{{"beast", showableEvent.beast.fromCross1.name}}),
                null,
                DismissOverlayOnClick
            );

            GameManager.instance.onSetState += DismissOverlayOnPresented;
            
            pausing = true;
            return new WaitForContinue(() => pausing);
        }

        return null;
    }
    
    void StartHintMiracle()
    {
        ClearEventListeners();

        state = TutorialState.HintMiracle;
        tutorialSectionsSeen.Add(state);

        GameManager.instance.uiManager.tutorialOverlay.Setup(
            UITutorialOverlay.Layout.TextAndImage,
            Localizer.Value("menu.tutorial.hintMiracle"),
            hintMiraclePrefab,
            DismissOverlayOnClick
        );

        GameManager.instance.onSetState += DismissOverlayOnPresented;
        GameManager.DebugLog("TUT: try a miracle?");
    }
    
    /// <summary>
    /// The jealousy explanation comes first; after it has been seen, this call explains miracles
    /// instead, but only while a miracle is active and only once.
    /// </summary>
    public WaitForContinue ShowDecrements()
    {
        if (inTutorial && !tutorialSectionsSeen.Contains(TutorialState.Jealousy))
        {
            return StartJealousy();
        }
        else if (inTutorial && GameManager.instance.miracleManager.currentMiracles.Any() && !tutorialSectionsSeen.Contains(TutorialState.ExplainMiracles))
        {
            return StartExplainMiracles();
        }

        return null;
    }

    /// <summary>
    /// Page 2 shows only while state is still Jealousy, which page 1 set; JealousyPage2 does not
    /// change state.
    /// </summary>
    public WaitForContinue ShowDecrementsBeforeShockwave()
    {
        if (inTutorial && state == TutorialState.Jealousy)
        {
            return StartJealousyPage2();
        }

        return null;
    }

    WaitForContinue StartJealousy()
    {
        _StartJealousy();
        pausing = true;
        return new WaitForContinue(() => pausing);
    }

    void _StartJealousy()
    {
        ClearEventListeners();

        state = TutorialState.Jealousy;
        tutorialSectionsSeen.Add(state);

        GameManager.instance.uiManager.tutorialOverlay.Setup(
            UITutorialOverlay.Layout.Bottom,
            Localizer.Value("menu.tutorial.jealousy.page1", 
                new Dictionary<string, string>
                {
                    { "shark", GameManager.instance.beastModel.beasts.MaxBy(b => b.pop).name },
                }),
            null,
            DismissOverlayOnClick
        );

        GameManager.instance.onSetState += DismissOverlayOnPresented;
        GameManager.DebugLog("TUT: here's what's up with jealousy");
    }
    
    WaitForContinue StartJealousyPage2()
    {
        JealousyPage2();
        pausing = true;
        return new WaitForContinue(() => pausing);
    }
    
    void JealousyPage2()
    {
        ClearEventListeners();

        
        GameManager.instance.uiManager.tutorialOverlay.Setup(
            UITutorialOverlay.Layout.Bottom,
            Localizer.Value("menu.tutorial.jealousy.page2", 
                new Dictionary<string, string>
                {
                    { "shark", GameManager.instance.beastModel.beasts.MaxBy(b => b.pop).name },
                    { "warthog", GameManager.instance.beastModel.beasts.MinBy(b => b.pop).name },
                }),
            null,
            DismissOverlayOnClick
        );

        GameManager.instance.onSetState += DismissOverlayOnPresented;
    }

    /// <summary>
    /// The first call explains boosting with elements. After that, the only case that shows
    /// anything is state Extinction, which gives the save-them reminder and moves to
    /// ExtinctionYouCanSaveThem for the two-turn follow-up in OnSetState.
    /// </summary>
    public WaitForContinue StartYouCanBoostThem()
    {
        if (inTutorial)
        {
            if (!tutorialSectionsSeen.Contains(TutorialState.JealousyFixedWithElements))
            {
                state = TutorialState.JealousyFixedWithElements;
                tutorialSectionsSeen.Add(state);
                _StartYouCanBoostThem();
                pausing = true;
                return new WaitForContinue(() => pausing);
            }
            else if (state == TutorialState.Extinction)
            {
                Debug.Log("added don't forget overlay");
                state = TutorialState.ExtinctionYouCanSaveThem;
                tutorialSectionsSeen.Add(state);
                
                GameManager.instance.uiManager.tutorialOverlay.Setup(
                    UITutorialOverlay.Layout.TextAndImage,
                    Localizer.Value("menu.tutorial.extinction2"),
                    saveWithElementPrefab,
                    DismissOverlayOnClick
                );

                GameManager.instance.onSetState += DismissOverlayOnPresented;
                pausing = true;
                return new WaitForContinue(() => pausing);
            }
        }

        return null;
    }
    
    void _StartYouCanBoostThem()
    {
        ClearEventListeners();
        
        GameManager.instance.uiManager.tutorialOverlay.Setup(
            UITutorialOverlay.Layout.Text,
            Localizer.Value("menu.tutorial.jealousy.boost", new Dictionary<string, string>
            {
                { "warthog", GameManager.instance.beastModel.beasts.MinBy(b => b.pop).name }
            }),
            saveWithElementPrefab,
            null,
            YouCanBoostThemPage2
        );

        GameManager.instance.onSetState += DismissOverlayOnPresented;
        GameManager.DebugLog("TUT: fix jealousy with elements");
    }

    /// <summary>
    /// The switch handles Air, Land and Sea only; any other element on the lowest-pop beast throws
    /// ArgumentOutOfRangeException before the page is set up.
    /// </summary>
    void YouCanBoostThemPage2()
    {
        ClearEventListeners();

        GameObject animPrefab;
        switch (GameManager.instance.beastModel.beasts.MinBy(b => b.pop).element)
        {
            case BeastModel.Element.Air:
                animPrefab = airElementsPrefab;
                break;
            case BeastModel.Element.Land:
                animPrefab = landElementsPrefab;
                break;
            case BeastModel.Element.Sea:
                animPrefab = seaElementsPrefab;
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
        
        GameManager.instance.uiManager.tutorialOverlay.Setup(
            UITutorialOverlay.Layout.TextAndImage,
            Localizer.Value("menu.tutorial.jealousy.boost2"),
            animPrefab,
            DismissOverlayOnClick,
            null,
            _StartYouCanBoostThem
        );

        GameManager.instance.onSetState += DismissOverlayOnPresented;
    }

    /// <summary>
    /// The warning shows once per cleared list, at the first call where some beast has pop 1. For
    /// example, pops [1,4] make the pop-1 beast the watched beastForExtinctionWarning.
    /// </summary>
    public WaitForContinue MaybeStartExtinction()
    {
        if (inTutorial && !tutorialSectionsSeen.Contains(TutorialState.Extinction))
        {
            if (GameManager.instance.beastModel.beasts.Any(b => b.pop == 1))
            {
                ClearEventListeners();

                state = TutorialState.Extinction;
                tutorialSectionsSeen.Add(state);
            									       	
				beastForExtinctionWarning = GameManager.instance.beastModel.beasts.MinBy(b => b.pop);
            	
                GameManager.instance.uiManager.tutorialOverlay.Setup(
                    UITutorialOverlay.Layout.Top,
                    Localizer.Value("menu.tutorial.extinction1", new Dictionary<string, string>{{"warthog", this.beastForExtinctionWarning.name}}),
                    null,
                    DismissOverlayOnClick
                );
            
                GameManager.instance.onSetState += DismissOverlayOnPresented;
                GameManager.DebugLog("TUT: extinction 1");
            	pausing = true;
            	return new WaitForContinue(() => pausing);
            }
        }

        return null;
    }

    /// <summary>
    /// Chosen by OnSetState when the watched beast is extinct two GameBeforePiece calls after the
    /// reminder; ExtinctionRecovered covers the case where it survived.
    /// </summary>
    void ExtinctionDead()
    {
        ClearEventListeners();

        state = TutorialState.ExtinctionDead;
        tutorialSectionsSeen.Add(state);

        GameManager.instance.uiManager.tutorialOverlay.Setup(
            UITutorialOverlay.Layout.Top,
            Localizer.Value("menu.tutorial.extinctionDead", new Dictionary<string, string>{{"warthog", this.beastForExtinctionWarning.name}}),
            null,
            DismissOverlayOnClick
        );
        
        GameManager.instance.onSetState += DismissOverlayOnPresented;
        GameManager.DebugLog("TUT: extinction dead");
    }
    
    void ExtinctionRecovered()
    {
        ClearEventListeners();

        state = TutorialState.ExtinctionRecovered;
        tutorialSectionsSeen.Add(state);

        GameManager.instance.uiManager.tutorialOverlay.Setup(
            UITutorialOverlay.Layout.Top,
            Localizer.Value("menu.tutorial.extinctionRecovered", new Dictionary<string, string>{{"warthog", this.beastForExtinctionWarning.name}}),
            null,
            DismissOverlayOnClick
        );
        
        GameManager.instance.onSetState += DismissOverlayOnPresented;
        GameManager.DebugLog("TUT: extinction dead");
    }

    /// <summary>
    /// pausing is always cleared; the overlay is also animated out and the listeners dropped, but
    /// only when state is JealousyFixedWithElements or CrossDone.
    /// </summary>
    public void MaybeHideOnPresented()
    {
        pausing = false;
    	if (state == TutorialState.JealousyFixedWithElements || state == TutorialState.CrossDone)
        {
            // Hack to fix a timing issue in the CrossDone case where state is changed due to this firing
            pausing = false;
            this.ClearEventListeners();
            GameManager.instance.uiManager.tutorialOverlay.AnimateOut();
        }
    }

    /// <summary>
    /// The first call in a tutorial explains how the boost turned out. After that, while state is
    /// FireflyIntro, a fire effect that lifts a beast to its maxFabulousness during this move gets
    /// the become-fabulous text, and any other fire effect gets the fire-element text; these two
    /// branches leave state unchanged.
    /// </summary>
    public WaitForContinue EndOfElementBoost(List<UIManager.ShowableEvent> elementIncreases)
    {
        if (inTutorial && !tutorialSectionsSeen.Contains(TutorialState.JealousyFixedWithElementsAfterEffect))
        {
            state = TutorialState.JealousyFixedWithElementsAfterEffect;
            tutorialSectionsSeen.Add(state);
            _StartEndOfElementBoost(elementIncreases);
            pausing = true;
            return new WaitForContinue(() => pausing);
        }

        if (inTutorial && state == TutorialState.FireflyIntro)
        {
            if (elementIncreases.Any(ei => ei.element == BeastModel.ElementEffect.Fire))
            {
                // A beast qualifies only if it crossed the threshold during this move. For
                // example, with maxFabulousness 5, popAtStartOfMove 4 and pop 5 it qualifies,
                // while popAtStartOfMove 5 does not.
                if (elementIncreases.Any(ei => ei.beast.pop >= ei.beast.definition.maxFabulousness && ei.beast.popAtStartOfMove < ei.beast.definition.maxFabulousness))
                {
                    ClearEventListeners();

                    Beast fabulousBeast = elementIncreases.First(ei =>
                        ei.beast.pop >= ei.beast.definition.maxFabulousness &&
                        ei.beast.popAtStartOfMove < ei.beast.definition.maxFabulousness).beast;
                    GameManager.instance.uiManager.tutorialOverlay.Setup(
                        UITutorialOverlay.Layout.Bottom,
                        Localizer.Value("menu.tutorial.fireflyResult.becomeFab",
                            new Dictionary<string, string> { { "beast", fabulousBeast.definition.baseName } }),
                        null,
                        DismissOverlayOnClick
                    );

                    GameManager.instance.onSetState += DismissOverlayOnPresented;

                    pausing = true;
                    return new WaitForContinue(() => pausing);
                }
            }
        }

        if (inTutorial && state == TutorialState.FireflyIntro)
        {
            if (elementIncreases.Any(ei => ei.element == BeastModel.ElementEffect.Fire))
            {
                ClearEventListeners();

                Beast fiered = elementIncreases.First(ei => ei.element == BeastModel.ElementEffect.Fire).beast;
                GameManager.instance.uiManager.tutorialOverlay.Setup(
                    UITutorialOverlay.Layout.Bottom,
                    Localizer.Value("menu.tutorial.fireflyResult.fireElement",
                        new Dictionary<string, string> { { "beast", fiered.definition.baseName } }),
                    null,
                    DismissOverlayOnClick
                );

                GameManager.instance.onSetState += DismissOverlayOnPresented;
                
                pausing = true;
                return new WaitForContinue(() => pausing);
            }
        }

        return null;
    }

    void _StartEndOfElementBoost(List<UIManager.ShowableEvent> elementIncreases)
    {
        ClearEventListeners();
        
        // Every pop is compared with the first beast's pop to decide whether the boost left all
        // beasts equal. For example, [4,4] gives the even text and [4,5] gives the noteven text; a
        // fire effect takes precedence over both.
        int initialPop = GameManager.instance.beastModel.beasts.First().pop;
        if (elementIncreases.Any(ei => ei.element == BeastModel.ElementEffect.Fire))
        {
            GameManager.instance.uiManager.tutorialOverlay.Setup(
                UITutorialOverlay.Layout.Bottom,
                Localizer.Value("menu.tutorial.jealousy.boostafter1.fire", 
                    new Dictionary<string, string>
                    {
                        { "warthog", elementIncreases.Select(ei => ei.beast).MinBy(b => b.startPop).name }
                    }),
                null,
                DismissOverlayOnClick
            );
        
        } 
        else if (GameManager.instance.beastModel.beasts.All(b => b.pop == initialPop))
        {
            GameManager.instance.uiManager.tutorialOverlay.Setup(
                UITutorialOverlay.Layout.Bottom,
                Localizer.Value("menu.tutorial.jealousy.boostafter1", 
                    new Dictionary<string, string>
                    {
                        { "warthog", elementIncreases.Select(ei => ei.beast).MinBy(b => b.startPop).name }
                    }),
                null,
                DismissOverlayOnClick
            );
        } 
        else
        {
            GameManager.instance.uiManager.tutorialOverlay.Setup(
                UITutorialOverlay.Layout.Bottom,
                Localizer.Value("menu.tutorial.jealousy.boostafter1.noteven", 
                    new Dictionary<string, string>
                    {
                        { "warthog", elementIncreases.Select(ei => ei.beast).MinBy(b => b.startPop).name }
                    }),
                null,
                DismissOverlayOnClick
            );
        }
        
        GameManager.instance.onSetState += DismissOverlayOnPresented;
    }

    /// <summary>
    /// pausing is set after _StartExplainMiracles returns, so it stays true even if that call
    /// catches an exception.
    /// </summary>
    WaitForContinue StartExplainMiracles()
    {
        _StartExplainMiracles();
        pausing = true;
        return new WaitForContinue(() => pausing);
    }

    void _StartExplainMiracles()
    {

        try
        {
            ClearEventListeners();

            state = TutorialState.ExplainMiracles;
            tutorialSectionsSeen.Add(state);

            // Only the first current miracle is inspected; Distraction gets its own page 1 text,
            // and every other category gets the haste text.
            if (GameManager.instance.miracleManager.currentMiracles[0].category == MiracleManager.MiracleCategory.Distraction)
            {
                GameManager.instance.uiManager.tutorialOverlay.Setup(
                    UITutorialOverlay.Layout.Text,
                    Localizer.Value("menu.tutorial.miracles.page1.distraction"),
                    miraclesPage1Prefab,
                    null,
                    ExplainMiraclesPage2
                );
            }
            else
            {
                GameManager.instance.uiManager.tutorialOverlay.Setup(
                UITutorialOverlay.Layout.Text,
                Localizer.Value("menu.tutorial.miracles.page1.haste"),
                miraclesPage1Prefab,
                null,
                ExplainMiraclesPage2
            );
            }

            GameManager.instance.onSetState += DismissOverlayOnPresented;
            GameManager.DebugLog("TUT: here's what's up with miracles");
        }
        catch (Exception e)
        {
            GameManager.DebugLogException(e);
        }
    }

    void ExplainMiraclesPage2()
    {
        ClearEventListeners();

        
        GameManager.instance.uiManager.tutorialOverlay.Setup(
            UITutorialOverlay.Layout.Text,
            Localizer.Value("menu.tutorial.miracles.page2"),
            miraclesPage2Prefab,
            DismissOverlayOnClick,
            null,
            _StartExplainMiracles
        );

        GameManager.instance.onSetState += DismissOverlayOnPresented;
    }

    /// <summary>
    /// This runs only on GamePiecePresented, removes itself from onSetState and clears pausing, so
    /// a page left open is closed when the next piece appears.
    /// </summary>
    void DismissOverlayOnPresented(GameManager.State gmState)
    {
        if (gmState == GameManager.State.GamePiecePresented)
        {
            ClearEventListeners();
            GameManager.instance.onSetState -= DismissOverlayOnPresented;
            pausing = false;
            if (state == TutorialState.FireflyIntro)
            {
                GameManager.instance.uiManager.uiWorld.scanSelectSprite.hidden = false;
            }
            GameManager.instance.uiManager.tutorialOverlay.AnimateOut();
        }
    }

    /// <summary>
    /// This reacts to GamePiecePlayed, the handler used by the first-beast placing prompt and by
    /// AddonFirstPlay.
    /// </summary>
    void DismissOverlayOnPlaced(GameManager.State gmState)
    {
        if (gmState == GameManager.State.GamePiecePlayed)
        {
            ClearEventListeners();
            pausing = false;
            GameManager.instance.uiManager.tutorialOverlay.AnimateOut();
        }
    }

    /// <summary>
    /// Passed to Setup as the click action; it also removes the presented handler, so a later
    /// GamePiecePresented does not animate out an overlay that is already closed.
    /// </summary>
    void DismissOverlayOnClick()
    {
        ClearEventListeners();
        GameManager.instance.onSetState -= DismissOverlayOnPresented;
        GameManager.instance.uiManager.tutorialOverlay.AnimateOut();
        pausing = false;
    }

    void OnEnd()
    {
        GameManager.DebugLog("TUT: on end");
        // Except yields every section not yet seen, so an empty result means each TutorialState
        // value has been recorded and the tutorial ends.
        if (!allTutorialSections.Except(tutorialSectionsSeen).Any())
        {
            inTutorial = false;
            GameManager.DebugLog("TUT: FIN");
        }
        else if (!tutorialSectionsSeen.Any(s => s == TutorialState.TryAgain) && !DoneIntroLoop)
        {
            ClearEventListeners();
            state = TutorialState.TryAgain;
            tutorialSectionsSeen.Add(state);

            string tutorialMessage;
            
            // A game ending while the last volcano readout was NOT_SCANNED or WRONG_PIECE gets the
            // not-scanned loss text; REBUILD or NONE gets the generic one.
            if (tutorialVolcanoMessage == TutorialVolcanoMessage.NOT_SCANNED || tutorialVolcanoMessage == TutorialVolcanoMessage.WRONG_PIECE)
            {
                tutorialMessage = Localizer.Value("menu.tutorial.loss.notscanned");
            }
            else
            {
                tutorialMessage = Localizer.Value("menu.tutorial.loss");
            }
            GameManager.instance.uiManager.tutorialOverlay.Setup(
                UITutorialOverlay.Layout.TextAndImage,
            tutorialMessage,
            endTryAgainPrefab,
            DismissOverlayOnClick
            );
        }

        // Resetting the volcano readout here makes the next game start with NONE.
        HideVolcanoText();
    }

    /// <summary>
    /// Only the start of a timer can bring up volcano text, and only during the tutorial; updates
    /// and cancels act only on text that is already showing.
    /// </summary>
    void OnStartCollapseTimer(WeightManager.CollapseType type)
    {
        if (inTutorial)
        {
            this.SetCollapseType(type);
        }
    }
    
    void OnUpdateCollapseType(WeightManager.CollapseType type)
    {
        if (tutorialVolcanoMessage != TutorialVolcanoMessage.NONE)
        {
            this.SetCollapseType(type);
        }
    }

    void OnCancelCollapseTimer()
    {
        if (tutorialVolcanoMessage != TutorialVolcanoMessage.NONE)
        {
            this.HideVolcanoText();
        }
    }

    void HideVolcanoText()
    {
        tutorialVolcanoMessage = TutorialVolcanoMessage.NONE;
        GameManager.instance.uiManager.tutorialVolcanoOverlay.Hide();
    }

    void SetCollapseType(WeightManager.CollapseType type)
    {
        // Steady placements between or over the target give WRONG_PIECE, StableOver and LiveOver
        // give NOT_SCANNED, and the under and unstable cases give REBUILD; Unknown gives
        // NOT_SCANNED before any piece is played and REBUILD after.
        TutorialVolcanoMessage msgType = TutorialVolcanoMessage.NONE;
        switch (type)
        {
            case WeightManager.CollapseType.PlacingSteadyUnder:
                msgType = TutorialVolcanoMessage.REBUILD;
                break;
            case WeightManager.CollapseType.PlacingSteadyBetween:
                msgType = TutorialVolcanoMessage.WRONG_PIECE;
                break;
            case WeightManager.CollapseType.PlacingSteadyOver:
                msgType = TutorialVolcanoMessage.WRONG_PIECE;
                break;
            case WeightManager.CollapseType.PlacingLiveUnder:
                msgType = TutorialVolcanoMessage.REBUILD;
                break;
            case WeightManager.CollapseType.Unstable:
                msgType = TutorialVolcanoMessage.REBUILD;
                break;
            case WeightManager.CollapseType.StableOver:
                msgType = TutorialVolcanoMessage.NOT_SCANNED;
                break;
            case WeightManager.CollapseType.StableUnder:
                msgType = TutorialVolcanoMessage.REBUILD;
                break;
            case WeightManager.CollapseType.LiveOver:
                msgType = TutorialVolcanoMessage.NOT_SCANNED;
                break;
            case WeightManager.CollapseType.LiveUnder:
                msgType = TutorialVolcanoMessage.REBUILD;
                break;
            case WeightManager.CollapseType.Unknown:
                if (GameManager.instance.pieceManager.piecesPlayed == 0)
                {
                    msgType = TutorialVolcanoMessage.NOT_SCANNED;
                }
                else
                {
                    msgType = TutorialVolcanoMessage.REBUILD;
                }
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        // A readout equal to the current one does nothing, so a REBUILD is counted once for each
        // change into it, not once for each update.
        if (msgType != tutorialVolcanoMessage)
        {
            tutorialVolcanoMessage = msgType;
            // The readout has already been set to REBUILD, so once 9 restack messages have been
            // shown, the text is hidden while updates and cancels still respond.
            if (tutorialVolcanoMessage == TutorialVolcanoMessage.REBUILD && tutorialSectionsSeen.Count(s => s == TutorialState.VolcanoRestack) >= 9)
            {
                GameManager.instance.uiManager.tutorialVolcanoOverlay.Hide();
                return;
            }

            string key = null;
            Dictionary<string, string> args = null;
            
            switch (tutorialVolcanoMessage)
            {
                case TutorialVolcanoMessage.REBUILD:
                    // The count is read before the Add, so the suffix cycles 0, 1, 2, 0 and so on;
                    // for example, the fourth REBUILD (count 3) uses suffix 0, and the ninth
                    // (count 8) uses suffix 2.
                    key = "menu.tutorial.volcano" + (tutorialSectionsSeen.Count(s => s == TutorialState.VolcanoRestack) % 3);
                    tutorialSectionsSeen.Add(TutorialState.VolcanoRestack);
                    break;
                case TutorialVolcanoMessage.NOT_SCANNED:
                    key = "menu.tutorial.volcano.notscanned";
                    break;
                case TutorialVolcanoMessage.WRONG_PIECE:
                    // For a core beast piece, the message names that beast's base name; every
                    // other piece gets the generic wrong-piece text.
                    PieceManager.Piece piece = GameManager.instance.currentPiece.type;
                    if (piece.IsCoreBeast())
                    {
                        key = "menu.tutorial.volcano.wrongpiecebeast";
                        args = new Dictionary<string, string>{{"beast", GameManager.instance.beastModel.GetBeastDefinitionFromPiece(piece).baseName}};
                    }
                    else
                    {
                        key = "menu.tutorial.volcano.wrongpiece";
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Only the beast case builds args, so the other keys use the overload without a
            // dictionary.
            string tutorialMessage = args != null ? Localizer.Value(key, args) : Localizer.Value(key);
            GameManager.instance.uiManager.tutorialVolcanoOverlay.Show(tutorialMessage);
        }
    }

    /// Specific message for the very first play of each piece that isn't covered by other means (electromagnetic surge is done in scanning queries tutorial)
    public void AddonFirstPlay(PieceManager.Piece piece)
    {
        GameManager.instance.uiManager.tutorialOverlay.Setup(
            UITutorialOverlay.Layout.Bottom,
            Localizer.Value("menu.tutorial.firstplay." + piece),
            null,
            DismissOverlayOnClick
        );
        GameManager.instance.onSetState += DismissOverlayOnPlaced;
				GameManager.instance.uiManager.uiWorld.constellation.onetimeHigh = true;
    }
    
    #endregion
}
