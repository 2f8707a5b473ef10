/*
 * Holds one play of a card: its definition, the player who played it, its progress state, and the
 * guardian or beasts chosen for it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Serialization;
using Image = UnityEngine.UI.Image;
using Random = UnityEngine.Random;

[System.Serializable]
public class PlayedCard
{
    public CardDefintion card;
    public CompetitivePlayer player;
    public CardManager.State actionState;
    public BeastModel.Element selectedPlayer;
    public List<Beast> selectedBeasts;
    public PlayedCard(CardDefintion card, CompetitivePlayer player)
    {
        this.card = card;
        this.player = player;
        this.selectedBeasts = new List<Beast>();
    }
    /// <summary>
    /// Yields the card's action only once the play is Confirmed, and null before then.
    /// </summary>
    public CardDefintion.CardAction? Action
    {
        get
        {
            if (this.actionState == CardManager.State.Confirmed)
                return new CardDefintion.CardAction?(this.card.action);
            return null;
        }
    }
}
