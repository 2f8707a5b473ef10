/*
 * Holds one competitive player's state: the region that identifies them, their hand of cards and a
 * flag. Score and beasts are read live from the shared beast model by region, so nothing here has
 * to be updated when populations change.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

[Serializable]
public class CompetitivePlayer
{
    public List<Card> cardsInHand = new List<Card>();

    public bool metMobyBrickRequirement = false;

    // Our region for asset lookup
    public BeastModel.Element _region;

    public CompetitivePlayer(BeastModel.Element region)
    {
        _region = region;

        metMobyBrickRequirement = false;
    }

    public BeastModel.Element region
    {
        get
        {
            return _region;
        }
    }

    public string localisedName
    {
        get
        {
            return region.GetName();
        }
    }

    /// <summary>
    /// Only Air, Land and Sea have colors; any other region logs an error and falls back to white.
    /// </summary>
    public Color color
    {
        get
        {
            switch (region)
            {
                case BeastModel.Element.Air:
                    return GameManager.instance.uiManager.airColor;
                case BeastModel.Element.Land:
                    return GameManager.instance.uiManager.landColor;
                case BeastModel.Element.Sea:
                    return GameManager.instance.uiManager.seaColor;
            }

            Logging.LogError("can't get color, region invalid");
            return Color.white;
        }
    }

    public int cardCount
    {
        get
        {
            return cardsInHand.Count();
        }
    }

    /// <summary>
    /// Also true whenever cards are turned off for the game.
    /// </summary>
    public bool HasFullHand()
    {
        return cardsInHand.Count >= GameManager.instance.cardManager.maxHandSize || !GameManager.instance.withCards;
    }

    public void DrawCard(ulong uid, CardDefinition cardDefintion)
    {
        cardsInHand.Add(new Card(uid, cardDefintion));

        GameManager.instance.playerManager.FireCardDrawnEvent();
    }

    /// <summary>
    /// Removes only the first card matching both uid and definition; First throws if none matches.
    /// </summary>
    public void DiscardCard(ulong uid, CardDefinition cardDefinition)
    {
        Card card = cardsInHand.First(c => c.uid == uid && c.cardDefinition == cardDefinition);
        cardsInHand.Remove(card);
    }

    public int GetScore()
    {
        return GetBeasts().Sum(b => b.pop);
    }

    /// <summary>
    /// The filter is lazy, so each enumeration sees the beast model's current beasts and
    /// populations.
    /// </summary>
    public IEnumerable<Beast> GetBeasts()
    {
        return GameManager.instance.beastModel.beasts.Where(b => b.element == region);
    }
}
