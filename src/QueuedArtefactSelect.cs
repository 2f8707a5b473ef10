/// <summary>
/// Serializable holder for one played card entry, stored as given by the constructor.
/// </summary>
[System.Serializable]
public class QueuedArtefactSelect
{
    #region public properties

    public CardStackEntry playedCard;

    #endregion
    #region constructors

    public QueuedArtefactSelect(CardStackEntry playedCard)
    {
        this.playedCard = playedCard;
    }

    #endregion
}
