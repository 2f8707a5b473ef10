using UnityEngine;

/// <summary>
/// The service behind the DIY mode, in which the base writes tags for the player's own pieces.
/// </summary>
public class DIYModeService : MonoBehaviour
{
    /// <summary>
    /// Has the base write the artefact's tag, with what lies on the base now as its weight, onto the next tag it reads.
    /// </summary>
    public void WriteTag(PieceManager.Piece piece)
    {
        var weightManager = GameManager.instance.weightManager;
        float weight = (weightManager.settledReading ?? weightManager.liveReading) - (weightManager.zeroWeight ?? 0f);
        GameManager.instance.bluetooth.WriteDIYTag(piece, Mathf.Max(0f, weight));
        GameManager.instance.bluetooth.TagWriteControl(BluetoothInterface.TagWriteControlState.WriteNext);
    }
}
