/*
 * Tracks the step of the current turn and decides when a competitive turn ends. StartNewTurn and
 * SetPiecePlacementDone move the step. Once the step is ActionDone and the card and stack managers
 * are settled, EvaluateForEndOfTurn either enters DrawUp and prompts the player or tells the game
 * flow manager the turn is over. Cards drawn during DrawUp are counted to cap draw-ups per turn,
 * and the count resets when a new Action step begins.
 */
using UnityEngine;

public class TurnStepManager : MonoBehaviour
{   
    public delegate void OnNewTurnStep (TurnStep turnStep);
    public event OnNewTurnStep onNewTurnStep;

    public enum TurnStep { Action, ActionDone, DrawUp }
    public TurnStep              _turnStep;
    /// <summary>
    /// Counts only cards drawn while the step is DrawUp, and it is compared against the card
    /// manager's per-turn draw-up limit.
    /// </summary>
    public int                  _cardsDrawnThisTurn; 

    public TurnStep turnStep { get { return _turnStep;} }

    public void StartNewTurn()
    {
        SetTurnStep(TurnStep.Action);
    }

    public void SetPiecePlacementDone()
    {
        SetTurnStep(TurnStep.ActionDone);
    }

    public void EvaluateForEndOfTurn()
    {
        // Outside competitive mode this does nothing.
        if (GameManager.instance.competitive && IsReadyToEndTurn())
        {
            CompetitivePlayer player = GameManager.instance.playerManager.currentPlayer;
            // Draw-up is offered only when both limits allow it. For example, with
            // maxDrawUpPerTurn 2 and two cards already drawn, the turn ends even if the hand is
            // below maxHandSize.
            if (CanDrawUpMoreThisTurn() && player.cardCount < GameManager.instance.cardManager.maxHandSize)
            {
                SetTurnStep(TurnStep.DrawUp);
                GameManager.instance.guardianDrawUpPromptManager.PromptDrawUpAtEndOfTurn(player);
            }
            else
            {
                GameManager.instance.gameFlowManager.CompetitiveTurnEnded();
            }
        }
    }

    public bool CanDrawUpMoreThisTurn()
    {
        return _cardsDrawnThisTurn < GameManager.instance.cardManager.maxDrawUpPerTurn && GameManager.instance.withCards;
    }

    private bool IsReadyToEndTurn()
    {
        // All three must hold: the piece is placed, the card manager agrees, and the stack is
        // empty.
        if (_turnStep == TurnStep.ActionDone && GameManager.instance.cardManager.IsReadyToEndTurn() && GameManager.instance.stackManager.IsStackEmpty())
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    private void SetTurnStep(TurnStep turnStep)
    {
        Logging.LogInfo("SetTurnStep was:" + _turnStep + " now:" + turnStep);
        _turnStep = turnStep;
        // Listeners are notified before the counter is reset, so on a new Action step they still
        // see the previous turn's draw count.
        if (onNewTurnStep != null)
        {
            onNewTurnStep(_turnStep);
        }
        if (_turnStep == TurnStep.Action)
        {
            _cardsDrawnThisTurn = 0;
        }
    }

    private void OnEnable()
    {
        // This needs GameManager.instance and its player manager to exist when the object is
        // enabled.
        GameManager.instance.playerManager.onCardDrawn += OnCardDrawn;
    }

    private void OnDisable()
    {
        GameManager.instance.playerManager.onCardDrawn -= OnCardDrawn;
    }

    private void OnCardDrawn()
    {
        // Draws during the Action or ActionDone steps are not counted toward the draw-up limit.
        if (GameManager.instance.turnStepManager.turnStep == TurnStep.DrawUp)
        {
            _cardsDrawnThisTurn++;
        }
    }

}
