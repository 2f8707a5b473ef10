/*
 * Drives turn and sequence flow by reacting to events from GameManager's sub-managers and calling
 * back into them. On enable it hooks the piece-presenting block query and the reset event; each
 * reset then subscribes the UI-sequence-finished, competitive-collapse-cancel and new-turn-step
 * handlers. A finished UI sequence in competitive play runs EvaluateEndOfSequence, which picks
 * among a legendary minigame, a collapse intro, draw-up prompts, stacked cards, piece presentation
 * or placement, turn-end checks and victory. Outside competitive play it either ends a won game or
 * starts a new placement cycle.
 */
using UnityEngine;

public class GameFlowManager : MonoBehaviour
{
    /// <summary>
    /// Selects the next player first, then restarts the placement cycle and turn steps, and starts
    /// the start-of-turn UI sequence last.
    /// </summary>
    public void CompetitiveTurnEnded()
    {
        GameManager.instance.playerManager.IncrementPlayer();
        GameManager.instance.StartNewPlacementCycle();
        GameManager.instance.turnStepManager.StartNewTurn();
        GameManager.instance.uiManager.StartStartOfTurnSequence();
    }

    /// <summary>
    /// Placement is marked done here because OnUISequenceFinished skips that step while a legendary
    /// minigame is pending.
    /// </summary>
    public void MinigameEnded()
    {
        GameManager.instance.uiManager.uiWorld.scanSelectSprite.hidden = false;

        GameManager.instance.SetState(GameManager.State.GamePiecePlayed);

        GameManager.instance.uiManager.StartPostCollapseSequence();

        GameManager.instance.turnStepManager.SetPiecePlacementDone();
    }

    void OnEnable()
    {
        // These two handlers live for the whole enabled period; the sequence, collapse-cancel and
        // turn-step handlers are attached only once a reset event fires.
        GameManager.instance.piecePresentingManager.onIsPiecePresentingBlocked += OnIsPiecePresentingBlocked;
        GameManager.instance.onResetGame += OnResetGame;
    }

    void OnDisable()
    {
        GameManager.instance.piecePresentingManager.onIsPiecePresentingBlocked -= OnIsPiecePresentingBlocked;
        GameManager.instance.onResetGame -= OnResetGame;

        // Also drops the handlers that OnResetGame added, which OnEnable never adds itself.
        ClearEventHandlers();
    }

    void OnUISequenceFinished(UIManager.SequenceType sequenceType)
    {
        if (GameManager.instance.competitive)
        {
            if (sequenceType == UIManager.SequenceType.PiecePlaced)
            {
                // With a legendary minigame pending, placement stays open until MinigameEnded
                // closes it.
                if (!GameManager.instance.legendaryMinigameToPlay)
                {
                    GameManager.instance.turnStepManager.SetPiecePlacementDone();
                }
            }
            else if (sequenceType == UIManager.SequenceType.ChallengePiecePlaced)
            {
                // A challenge piece starts a new placement cycle only while the turn's action is
                // not yet done.
                if (GameManager.instance.turnStepManager.turnStep != TurnStepManager.TurnStep.ActionDone)
                {
                    GameManager.instance.StartNewPlacementCycle();
                }
            }
            else if (sequenceType == UIManager.SequenceType.PostCollapse)
            {
                GameManager.instance.guardianDrawUpPromptManager.ResumeFollowingCollapse();
            }

            // Every competitive sequence type, including ones not matched above, ends in this
            // shared evaluation.
            EvaluateEndOfSequence();
        }
        else
        {
            // Outside competitive play a victory ends the game as soon as any sequence finishes;
            // otherwise only PiecePlaced restarts the cycle, and a cached piece may then play.
            if (GameManager.instance.victory)
			{
                GameManager.instance.ProcessEndGame();
            }
            else
            {
                if (sequenceType == UIManager.SequenceType.PiecePlaced)
                {
                    GameManager.instance.StartNewPlacementCycle();
                }

                GameManager.instance.piecePresentingManager.MaybePlayCachedPiece();
            }
        }
    }

    /// <summary>
    /// Also run when a competitive collapse is cancelled. A pending legendary minigame takes
    /// precedence over everything else, then a collapse, then stack and turn handling.
    /// </summary>
    void EvaluateEndOfSequence()
    {
        GameManager.instance.piecePresentingManager.MaybePlayCachedPiece();

        if (GameManager.instance.legendaryMinigameToPlay)
        {
            // fancyPranceManager's minigame is checked before mobyBrickManager's, so at most one
            // starts per evaluation; with neither unplayed, nothing else happens.
            if (GameManager.instance.fancyPranceManager.HasUnplayedMinigame())
            {
                GameManager.instance.fancyPranceManager.FancyPranceMinigame.StartMinigame();
            }
            else if (GameManager.instance.mobyBrickManager.HasUnplayedMinigame())
            {
                GameManager.instance.mobyBrickManager.MobyBrickMinigame.StartMinigame();
            }
        }
        else
        {
            if (GameManager.instance.collapseManager.collapsed)
            {
                GameManager.instance.collapseManager.competitiveCollapseManager.StartCollapseIntro();
            }
            else
            {
                // An ad hoc draw-up entry on top of the stack is prompted instead of playing
                // stacked cards.
                if (GameManager.instance.stackManager.TopIsAdHocDrawUpStackEntry())
                {
                    AdHocDrawUpStackEntry adHocDrawUpStackEntry = GameManager.instance.stackManager.AttemptGetTopStackEntry().adHocDrawUpStackEntry;
                    GameManager.instance.guardianDrawUpPromptManager.PromptAdHocDrawUp(adHocDrawUpStackEntry);
                }
                else
                {
                    GameManager.instance.cardManager.MaybePlayStackedCards();
                }

                // An entry to place wins over one to present; with neither, a queued placed piece
                // may play.
                if (GameManager.instance.cardManager.IsReadyToEndTurn() && GameManager.instance.stackManager.TopIsPieceStackEntry())
                {
                    StackEntry pieceStackEntryToPresent = GameManager.instance.stackManager.AttemptGetPieceStackEntryToPresent();
                    StackEntry pieceStackEntryToPlace = GameManager.instance.stackManager.AttemptGetPieceStackEntryToPlace();
                    if (pieceStackEntryToPlace != null)
                    {
                        GameManager.instance.EnterPlacementCycleAtGamePiecePresented();
                        GameManager.instance.uiManager.ShowPiecePresentation(pieceStackEntryToPlace.pieceStackEntry);
                        GameManager.instance.uiManager.uiWorld.competitive.uiCompetitiveSelmevoPrompt.ShowPlacePromptIfNecessary(pieceStackEntryToPlace);
                    }
                    else if (pieceStackEntryToPresent != null)
                    {
                        GameManager.instance.StartNewPlacementCycle();
                        GameManager.instance.uiManager.uiWorld.competitive.uiCompetitiveSelmevoPrompt.ShowPresentPromptIfNecessary(pieceStackEntryToPresent);
                    }
                    else
                    {
                        GameManager.instance.piecePlacementManager.MaybePlayQueuedPlacedPiece();
                    }
                }

                // End-of-turn and victory checks run only when no UI sequence is active after the
                // steps above.
                if (GameManager.instance.uiManager.InUISequence() == false)
                {
                    if (GameManager.instance.pieceManager.HasPiecesLeftToPlace())
                    {
                        GameManager.instance.turnStepManager.EvaluateForEndOfTurn();
                    }
                    else
                    {
                        // With no pieces left, victory needs cards ready and an empty stack;
                        // otherwise nothing happens until a later evaluation.
                        if (GameManager.instance.cardManager.IsReadyToEndTurn() && GameManager.instance.stackManager.IsStackEmpty())
						{
                            GameManager.instance.Victory();
                            GameManager.instance.ProcessEndGame();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Answers the piece-presenting manager through ref flags: when a piece entry tops the stack
    /// with nothing to place, presentation and caching are blocked for every piece except the one
    /// that entry is to present. In any other case the flags keep whatever values they arrived
    /// with.
    /// </summary>
    void OnIsPiecePresentingBlocked(PieceManager.Piece piece, ref bool beastPresentationBlocked, ref bool cachingBlocked)
    {
        if (GameManager.instance.stackManager.TopIsPieceStackEntry() && GameManager.instance.stackManager.AttemptGetPieceStackEntryToPlace() == null)
        {
            beastPresentationBlocked = true;
            cachingBlocked = true;

            StackEntry pieceStackEntryToPresent = GameManager.instance.stackManager.AttemptGetPieceStackEntryToPresent();
            if (pieceStackEntryToPresent != null && pieceStackEntryToPresent.pieceStackEntry.pieceToPresent == piece)
            {
                beastPresentationBlocked = false;
                cachingBlocked = false;
            }
        }
    }

    void OnCancelCollapseCompetitive()
    {
        EvaluateEndOfSequence();
    }

    void OnResetGame()
    {
        // Removing first means repeated resets leave a single subscription per event.
        ClearEventHandlers();

        GameManager.instance.uiManager.onUISequenceFinished += OnUISequenceFinished;
        GameManager.instance.collapseManager.competitiveCollapseManager.onCancelCompetitiveCollapse += OnCancelCollapseCompetitive;

        GameManager.instance.turnStepManager.onNewTurnStep += OnNewTurnStep;
    }

    void OnNewTurnStep(TurnStepManager.TurnStep turnStep)
    {
        // Turn-based counters advance only when the step changes to Action, not on other steps.
        if (turnStep == TurnStepManager.TurnStep.Action)
        {
            GameManager.instance.weatherManager.AdvanceTurn();
            GameManager.instance.hotbellyManager.AdvanceTurns();
            GameManager.instance.theHexManager.AdvanceTurns();
            GameManager.instance.baitAndSwitchManager.AdvanceTurns();
            GameManager.instance.immuneCocoonManager.AdvanceTurns();
            GameManager.instance.persistentCardEffectManager.AdvanceTurns();
            GameManager.instance.resurrectionManager.AdvanceTurns();
        }
    }

    void ClearEventHandlers()
    {
        // Removing a handler that was never added does nothing, so this can run before any reset
        // has subscribed.
        GameManager.instance.uiManager.onUISequenceFinished -= OnUISequenceFinished;
        GameManager.instance.collapseManager.competitiveCollapseManager.onCancelCompetitiveCollapse -= OnCancelCollapseCompetitive;

        GameManager.instance.turnStepManager.onNewTurnStep -= OnNewTurnStep;
    }
}
