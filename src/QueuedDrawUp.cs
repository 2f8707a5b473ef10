/*
 * Wraps a single competitive player as one queued entry and holds no other data.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Serialization;
using Image = UnityEngine.UI.Image;
using Random = UnityEngine.Random;

[System.Serializable]
public class QueuedDrawUp
{
    public CompetitivePlayer player;
    public QueuedDrawUp(CompetitivePlayer competitivePlayer)
    {
        this.player = competitivePlayer;
    }
}
