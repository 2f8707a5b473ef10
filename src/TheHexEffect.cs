/// <summary>
/// A countdown that passes turns to its base, tied to a player and a beast. The beast can be
/// reassigned, but the player cannot.
/// </summary>
[System.Serializable]
public class TheHexEffect : BaseCountdownEffect
{
    #region public properties

    public readonly CompetitivePlayer player;
    public Beast beast;

    #endregion

    #region constructors

    public TheHexEffect(CompetitivePlayer player, Beast beast, int turns) : base(turns)
    {
        this.player = player;
        this.beast = beast;
    }

    #endregion
}
