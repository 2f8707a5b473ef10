/// <summary>
/// Records one card action that lasts across turns: the beast or piece it targets, the player it is
/// tied to, and the counters the manager updates. elapsedTurns starts at zero and grows until it
/// reaches lifespanTurns.
/// </summary>
[System.Serializable]
public class PersistentCardEffect
{
    #region public properties

    public CardDefinition.CardAction cardAction;
    /// <summary>
    /// -1 means the effect never expires by turn count.
    /// </summary>
    public int lifespanTurns;
    public int elapsedTurns;
    public Beast maybeAffectedBeast;
    public PieceManager.Piece? maybeAffectedPiece;
    public CompetitivePlayer player;
    public float cardActionDuration;

    #endregion

    #region constructors

    public PersistentCardEffect(CardDefinition.CardAction cardAction, int lifespanTurns, Beast maybeAffectedBeast, PieceManager.Piece? maybeAffectedPiece, CompetitivePlayer player = null, float cardActionDuration = float.NaN)
    {
        this.cardAction = cardAction;
        this.lifespanTurns = lifespanTurns;
        this.maybeAffectedBeast = maybeAffectedBeast;
        this.maybeAffectedPiece = maybeAffectedPiece;
        this.player = player;
        this.cardActionDuration = cardActionDuration;

        elapsedTurns = 0;
    }

    #endregion
}
