/*
 * Turns a presented piece into a placed one: a timer started by StartPlacedTimer must run past
 * placementDuration while the game stays in the presented state, then Update calls
 * PlacedPieceSuccessfully. That marks the stack entry placed and, if no subscriber blocks it and
 * no UI sequence runs, applies it at once when it tops the stack, or defers it until
 * MaybePlayQueuedPlacedPiece finds it on top. Applying dispatches on the piece type to the beast
 * and miracle managers, removes the stack entry, and then either ends a cooperative game in
 * victory or runs cascades, turns, score and miracle dealing.
 */
using System;
using System.Linq;
using UnityEngine;

public class PiecePlacementManager : MonoBehaviour
{

    public event OnStartPlacedTimer onStartPlacedTimer;
    public delegate void OnStartPlacedTimer();
    
    public event OnCancelPlacedTimer onCancelPlacedTimer;
    public delegate void OnCancelPlacedTimer();
    
    public event OnPlaced onPlaced;
    public delegate void OnPlaced();
    
    public event OnIsPiecePlacementBlocked onIsPiecePlacementBlocked;
    /// <summary>
    /// Handlers share one ref flag; any handler can set it to true, and it stays true unless a
    /// later handler sets it back.
    /// </summary>
    public delegate void OnIsPiecePlacementBlocked(PieceManager.Piece piece, ref bool beastPlacementBlocked);
    
    public bool placementTimerRunning => _placementTimerRunning;
    public bool _placementTimerRunning;
    public float placedStartTime;
    public float placementDuration = 1.5f;
    /// <summary>
    /// Counts timer starts since the last applied piece; it is sent with the analytics and reset to
    /// zero afterwards.
    /// </summary>
    public int placementAttempts;
    //current state wants a piecef to resolve, but one hasn't been placed yet
    public bool currentPiecePlacementQueued;

    //if placementTimerRunning then 0-1, otherwise null
    public float? placeLatchPosition
    {
        get
        {
            // Example: 0.75 s into a 1.5 s timer gives 0.5, clamped at 1 once time passes; null
            // when no stack entry awaits placement or the timer is off.
            bool currentPieceExists = GameManager.instance.stackManager.AttemptGetPieceStackEntryToPlace() != null;
            return currentPieceExists && _placementTimerRunning
                ? Mathf.Min(1f, (Time.time - placedStartTime) / placementDuration)
                : (float?)null;
        }
    }

    public void StartPlacedTimer()
    {
        _placementTimerRunning = true;
        placedStartTime = Time.time;
        // Every start counts as an attempt, including restarts after a cancel.
        placementAttempts++;
        Logging.LogInfo("StartPlacedTimer");
        if (onStartPlacedTimer != null)
        {
            onStartPlacedTimer();
        }
        GameManager.instance.sfxManager.PlayDefinitionWithName("PlacementCountdown");
    }

    public void CancelPlacedTimer()
    {
        _placementTimerRunning = false;
        Logging.LogInfo("CancelPlacedTimer");
        if (onCancelPlacedTimer != null)
        {
	        onCancelPlacedTimer();
        }
        // Plays the cancel sound, then stops the countdown sound begun by StartPlacedTimer.
        GameManager.instance.sfxManager.PlayDefinitionWithName("PlacementCountdownCanceled");
        GameManager.instance.sfxManager.StopSoundEffect("PlacementCountdown");
    }
    
    void Update()
    {
        // These early returns do not stop the timer, so once they clear, an already elapsed timer
        // completes on the next frame.
        if (GameManager.instance.platformDisconnected)
            return;
        
        if (GameManager.instance.collapseManager.collapsed) 
            return;
        
        if (GameManager.instance.state != GameManager.State.GamePiecePresented)
            return;

        // Strict greater-than: with the default 1.5 s the piece counts as placed on the first
        // frame after 1.5 s have passed.
        if (placementTimerRunning && Time.time - placedStartTime > placementDuration)
        {
	        PlacedPieceSuccessfully();
        }
    }

    public void PlacedPieceSuccessfully()
    {
	    bool beastPlacementBlocked = false;
	    PieceStackEntry stackEntry = GameManager.instance.stackManager.AttemptGetPieceStackEntryToPlace().pieceStackEntry;
	    // The entry is marked placed and the weight steadied before the blocked check, so a
	    // blocked placement keeps the Placed state for MaybePlayQueuedPlacedPiece to apply later.
	    stackEntry.SetPlaced();
	    GameManager.instance.weightManager.UpdateSteadyWeight(stackEntry.maybePieceData.weight);
	    _placementTimerRunning = false;
	    if (onIsPiecePlacementBlocked != null)
	    {
		    onIsPiecePlacementBlocked(stackEntry.pieceToPresent, ref beastPlacementBlocked);
	    }
	    // When blocked or a UI sequence runs, nothing more happens here; the placed entry waits on
	    // the stack.
	    if(!beastPlacementBlocked && !GameManager.instance.uiManager.InUISequence())
        {
		    // Compares the entry awaiting placement with the stack top by reference.
		    if (stackEntry == GameManager.instance.stackManager.AttemptGetTopPieceStackEntry().pieceStackEntry)
		    {
			    //this placed piece is on top of the stack
			    //and can be applied immediately
			    ApplySuccessfulPiecePlacement(stackEntry);
		    }
		    else
		    {
			    //this placed piece cannot be applied yet
			    //because another piece in the stack gets resolved first
			    //so a new game state is entered where we await that piece being played
			    GameManager.instance.SetState(GameManager.State.GamePiecePlayed);
			    var currentPiecePromise = new PiecePlacedToApplyLaterShowableEvent();
			    GameManager.instance.uiManager.AddShowableEvent(currentPiecePromise);
			    GameManager.instance.uiManager.StartPlacedPieceSequence(stackEntry.maybePieceData);
		    }
	    }
    }

    /// <summary>
    /// Acts only when a piece entry is on top and already Placed; any other top is left alone.
    /// </summary>
    public void MaybePlayQueuedPlacedPiece()
    {
	    if (GameManager.instance.stackManager.TopIsPieceStackEntry())
	    {
		    PieceStackEntry stackEntry = GameManager.instance.stackManager.AttemptGetTopStackEntry().pieceStackEntry;
		    if (stackEntry.state == PieceStackEntry.State.Placed)
		    {
			    // The state is reset to GamePiecePresented because ApplySuccessfulPiecePlacement
			    // returns early in any other state.
			    GameManager.instance.SetState(GameManager.State.GamePiecePresented);
			    
			    var currentPiecePromise = new ApplyingQueuedPiecePlamentShowableEvent(stackEntry.pieceToResolve);
			    GameManager.instance.uiManager.AddShowableEvent(currentPiecePromise);
			    
			    ApplySuccessfulPiecePlacement(GameManager.instance.stackManager.AttemptGetTopStackEntry().pieceStackEntry);
		    }
	    }
    }

    /// <summary>
    /// The whole body is guarded: any exception, including the unknown-type throw below, is logged
    /// and the remaining steps are skipped, so the stack entry is not removed.
    /// </summary>
    private void ApplySuccessfulPiecePlacement(PieceStackEntry pieceStackEntry)
    {
	    try
	    {
	        _placementTimerRunning = false;
	        // Returns before any event, UI sequence or recording takes place.
	        if (pieceStackEntry.maybePieceData == null)
	        {
	        	Logging.LogError("Placed piece successfully, but current piece is null");
	        	return;
	        }
	        Logging.LogInfo("Placed successfully");
	        
	        if (onPlaced != null)
	        {
		        onPlaced();
	        }
	        if (pieceStackEntry.challenge)
	        {
		        GameManager.instance.uiManager.StartPlacedChallengePieceSequence(pieceStackEntry.maybePieceData);
	        }
	        else
	        {
		        GameManager.instance.uiManager.StartPlacedPieceSequence(pieceStackEntry.maybePieceData);
	        }
	        
	        // Recorded before the state check, so a piece rejected below still counts toward
	        // piecesPlayed and the victory limit.
	        GameManager.instance.pieceManager.PiecePlaced(pieceStackEntry.maybePieceData);

	        if (GameManager.instance.state != GameManager.State.GamePiecePresented)
	        {
		        //If we've expended our turn or something then we shouldn't let you place the piece
		        return;
	        }
	        // From here on, cooperative presents are cached or dropped by the presenting manager
	        // instead of starting new entries.
	        GameManager.instance.SetState(GameManager.State.GamePiecePlayed);

	        PieceManager.Piece pieceType = pieceStackEntry.pieceToResolve;
	        
	        CompetitivePlayer competitivePlayerToBenefit = pieceStackEntry.maybeCompetitivePlayerToBenefit;

	        BeastSelection beastSelection = pieceStackEntry.maybeBeastSelection;
	        // The target is null when there is no selection, the selection is broken, or the beast
	        // model says the beast cannot be selected.
	        Beast selectedBeast = 
		        beastSelection == null ||
		        beastSelection.broken ||
		        !GameManager.instance.beastModel.IsBeastSelectable(beastSelection.targetBeast) 
			        ? null 
			        : beastSelection.targetBeast;
	        
            BeastModel bm = GameManager.instance.beastModel;
            MiracleManager mm = GameManager.instance.miracleManager;
            // Dispatch uses the entry's pieceToResolve, while the analytics below report the
            // scanned piece's type.
            switch (pieceType)
            {
                case PieceManager.Piece.CreatureLand1:
                case PieceManager.Piece.CreatureLand2:
                case PieceManager.Piece.CreatureSea1:
                case PieceManager.Piece.CreatureSea2:
                case PieceManager.Piece.CreatureAir1:
                case PieceManager.Piece.CreatureAir2:
                case PieceManager.Piece.YogsLand:
                case PieceManager.Piece.GhostCrab:
                case PieceManager.Piece.Hotbelly:
                case PieceManager.Piece.AnglerFish:
                case PieceManager.Piece.Chameleon:
                case PieceManager.Piece.Flamingo:
                case PieceManager.Piece.FancyPrance:
                case PieceManager.Piece.MobyBrick:
                    bm.AddBeastFromPiece(pieceType, competitivePlayerToBenefit);
                    break;
                case PieceManager.Piece.Omnibeast:
                    bm.Omnibeast(competitivePlayerToBenefit);
                    break;
                case PieceManager.Piece.Migrate:
                    bm.Migrate(competitivePlayerToBenefit, selectedBeast);
                    break;
                case PieceManager.Piece.Cross:
                    bm.Cross(competitivePlayerToBenefit, selectedBeast);
                    break;
                case PieceManager.Piece.CursedCross:
                    bm.CursedCross(competitivePlayerToBenefit, selectedBeast);
                    break;
                case PieceManager.Piece.MiracleDistraction:
                    // In competitive play this piece resurrects instead of adding a miracle;
                    // MiracleTiming below likewise redistributes.
                    if (GameManager.instance.competitive)
                    {
                        bm.MiracleResurrection();
                    }
                    else
                    {
                        mm.AddMiracle(MiracleManager.MiracleCategory.Distraction, competitivePlayerToBenefit);
                    }
                    break;
                case PieceManager.Piece.MiracleTiming:
                    if (GameManager.instance.competitive)
                    {
                        bm.MiracleRedistribution();
                    }
                    else
                    {
                        mm.AddMiracle(MiracleManager.MiracleCategory.Haste, competitivePlayerToBenefit);
                    }
                    break;
                case PieceManager.Piece.MiracleWeight:
                    mm.AddMiracle(MiracleManager.MiracleCategory.Weight, competitivePlayerToBenefit);
                    break;
                // Only the four Fire pairs pass the selected beast; every other element pair
                // passes null.
                case PieceManager.Piece.ElementFireFire:
                    bm.ApplyElementEffectPair(BeastModel.ElementEffect.Fire, BeastModel.ElementEffect.Fire, competitivePlayerToBenefit, selectedBeast);
                    break;
                case PieceManager.Piece.ElementFireAir:
                    bm.ApplyElementEffectPair(BeastModel.ElementEffect.Fire, BeastModel.ElementEffect.Air, competitivePlayerToBenefit, selectedBeast);
                    break;
                case PieceManager.Piece.ElementFireLand:
                    bm.ApplyElementEffectPair(BeastModel.ElementEffect.Fire, BeastModel.ElementEffect.Land, competitivePlayerToBenefit, selectedBeast);
                    break;
                case PieceManager.Piece.ElementFireSea:
                    bm.ApplyElementEffectPair(BeastModel.ElementEffect.Fire, BeastModel.ElementEffect.Sea, competitivePlayerToBenefit, selectedBeast);
                    break;
                case PieceManager.Piece.ElementAirAir:
                    bm.ApplyElementEffectPair(BeastModel.ElementEffect.Air, BeastModel.ElementEffect.Air, competitivePlayerToBenefit, null);
                    break;
                case PieceManager.Piece.ElementAirLand:
                    bm.ApplyElementEffectPair(BeastModel.ElementEffect.Air, BeastModel.ElementEffect.Land, competitivePlayerToBenefit, null);
                    break;
                case PieceManager.Piece.ElementAirSea:
                    bm.ApplyElementEffectPair(BeastModel.ElementEffect.Air, BeastModel.ElementEffect.Sea, competitivePlayerToBenefit, null);
                    break;
                case PieceManager.Piece.ElementLandLand:
                    bm.ApplyElementEffectPair(BeastModel.ElementEffect.Land, BeastModel.ElementEffect.Land, competitivePlayerToBenefit, null);
                    break;
                case PieceManager.Piece.ElementLandSea:
                    bm.ApplyElementEffectPair(BeastModel.ElementEffect.Land, BeastModel.ElementEffect.Sea, competitivePlayerToBenefit, null);
                    break;
                case PieceManager.Piece.ElementSeaSea:
                    bm.ApplyElementEffectPair(BeastModel.ElementEffect.Sea, BeastModel.ElementEffect.Sea, competitivePlayerToBenefit, null);
                    break;
                default:
                    // Every declared Piece value has a case, so this is reached only for a value
                    // outside the enum; the catch below logs it.
                    throw new ArgumentOutOfRangeException();
            }
            
            GameManager.instance.SendPiecePlayedAnalytics(pieceStackEntry.maybePieceData.type, placementAttempts);
            // Reset after the report so the next piece counts its own attempts.
            placementAttempts = 0;
            
            // Removing the top lets the next entry, possibly a deferred Placed piece, reach the
            // top.
            GameManager.instance.stackManager.RemoveTopStackEntry();

            // Example: base 24, no add-ons seen, and this is the 24th recorded piece: 24 < 24
            // fails, so the cooperative game ends in victory and skips the steps below.
            // Competitive games never take this branch.
            if (!GameManager.instance.competitive && !GameManager.instance.pieceManager.HasPiecesLeftToPlace())
            {
	            GameManager.instance.scoreManager.UpdateScore();
                GameManager.instance.Victory();
            }
            else
            {
	            //failed miracles get cleared before other stuff happens
	            mm.ClearFailedMiracles();

	            // Cascades run after failed miracles are cleared and before the score update, so
	            // the score reflects them.
	            bm.ApplyCascades();

	            if (!GameManager.instance.competitive)
	            {
		            GameManager.instance.resurrectionManager.AdvanceTurns();
	            }

	            if (GameManager.instance.competitive)
	            {
		            // The player who benefited from this piece becomes the tie-break player.
		            GameManager.instance.playerManager.SetTieBreakPlayer(competitivePlayerToBenefit);
	            }
	            
	            GameManager.instance.scoreManager.UpdateScore();
	            mm.DealNewMiracles();
            }
        }
        catch (Exception e)
        {
	        Logging.LogException(e);
        }
    }
}
