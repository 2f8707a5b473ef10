/// <summary>
/// Serializable wrapper holding a single piece value set by its constructor.
/// </summary>
[System.Serializable]
public class PlayedPiece
{
    #region public properties

    public PieceManager.Piece piece;

    #endregion

    #region constructors

    public PlayedPiece(PieceManager.Piece piece)
    {
        this.piece = piece;
    }

    #endregion
}
