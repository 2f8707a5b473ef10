/*
 * A serializable record of one legacy showable event: a Type tag plus a set of optional fields.
 * Other code reads it through ShowableEvent.maybeLegacyShowableEvent. For example, the
 * redistribution miracle matches SeenNewBeast entries by uiBeast and reads beast.
 */
using System;
using UnityEngine;
using static BeastModel;

[System.Serializable]
public class LegacyShowableEvent
{
    public enum Type
    {
        SuccessElement,
        ResurrectBeast,
        BeastExtinct,
        CantUseBlock,
		MiracleAdded,
        MiracleFailed,
        Victory,
        SuccessMigrate,
        MiracleReroll,
        SeenNewBeast,
        ApplyPlaceholderCard,
        WeatherUpdate,
        FailedSelection,
        CardResultGuardianCutinCustomText
    }

    public Type type;
    public UIBeast uiBeast;
    public Beast beast;
    public BeastModel.ElementEffect element;
    public int elementGrouping;
    public int uncappedChangeDueToElement;
    public int cappedChangeDueToElement;
    public int pointsIncrease;
    public int newPoints;
    public string text;
    public Miracle miracle;
    public PieceManager.Piece piece;
    public CardStackEntry playedCard;
    public UIBeast resurrectionFromUIBeast;
    public BeastModel.Element playerAffected;
    public UIBeast sourceUIBeast1;
    public Beast sourceBeast1;

    public override string ToString()
    {
        // Reports only the type, for example "[LegacyShowableEvent Victory]".
        return String.Format("[LegacyShowableEvent {0}]", type);
    }
}
