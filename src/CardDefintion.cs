/*
 * Defines card assets as ScriptableObjects plus static rules keyed by card action. The rules cover
 * how many beasts each action needs picked, the prompt for each pick, a short description, which
 * beasts may be picked, and which player holds a given card instance. The card panel UI calls
 * these rules while a played card waits for its selections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RestSharp;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

[CreateAssetMenu(fileName = "NewCard", menuName = "Create Card")]
public class CardDefintion : ScriptableObject
{
    public enum CardAction
    {
        None,
        ImmuneCocoon,
        FightFightFight,
        LeechLife,
        Nope,
        BrinkOfGreatness,
        FromAshes,
        Smite,
    }

    public int cardID;

    /// <summary>
    /// CardUI shows this value directly as the card's title and banner text.
    /// </summary>
    public string localizationID;

    public CardAction action;


    /// <summary>
    /// Single-target actions need one beast and FightFightFight and LeechLife need two. Every other
    /// action, including None and Nope, needs none, and CardUI skips beast selection when this
    /// returns 0.
    /// </summary>
    public static int GetRequiredSelectedBeastsCount(CardDefintion.CardAction cardAction)
    {
        if (cardAction == CardDefintion.CardAction.ImmuneCocoon || cardAction == CardDefintion.CardAction.BrinkOfGreatness || cardAction == CardDefintion.CardAction.FromAshes || cardAction == CardDefintion.CardAction.Smite)
        {
            return 1;
        }
        if (cardAction == CardDefintion.CardAction.FightFightFight || cardAction == CardDefintion.CardAction.LeechLife)
        {
            return 2;
        }
        return 0;
    }

    /// <summary>
    /// Returns false whatever action is passed.
    /// </summary>
    public static bool RequiresPlayerSelection(CardDefintion.CardAction cardAction)
    {
        return false;
    }

    /// <summary>
    /// index is the number of beasts already picked, so two-beast actions show a different prompt
    /// for the first and second pick. An index past the last pick, or an action with no beast
    /// selection, throws ArgumentException.
    /// </summary>
    public static string GetBeastSelectionMessage(CardDefintion.CardAction cardAction, int index)
    {
        switch (cardAction)
        {
            case CardDefintion.CardAction.ImmuneCocoon:
                return "TAP A BEAST TO PROTECT";
            case CardDefintion.CardAction.FightFightFight:
                if (index == 0)
                {
                    return "TAP YOUR FIRST CONTESTANT";
                }
                if (index == 1)
                {
                    return "TAP YOUR SECOND CONTESTANT";
                }
                throw new ArgumentException();
            case CardDefintion.CardAction.LeechLife:
                if (index == 0)
                {
                    return "TAP A BEAST TO LEECH";
                }
                if (index == 1)
                {
                    return "TAP A BEAST TO GAIN";
                }
                throw new ArgumentException();
            case CardDefintion.CardAction.BrinkOfGreatness:
                return "TAP A BEAST TO ???";
            case CardDefintion.CardAction.FromAshes:
                return "TAP A BEAST TO RESURECT";
            case CardDefintion.CardAction.Smite:
                return "TAP ON A BEAST TO SMITE IT";
        }
        throw new ArgumentException();
    }

    /// <summary>
    /// Actions without their own text get an empty string.
    /// </summary>
    public static string GetDescription(CardDefintion.CardAction cardAction)
    {
        switch (cardAction)
        {
            case CardDefintion.CardAction.ImmuneCocoon:
                return "Choose a beast to protect";
            case CardDefintion.CardAction.BrinkOfGreatness:
                return "Choose a beast";
            case CardDefintion.CardAction.Smite:
                return "Show your enemies the force of your wrath!\nChoose a beast to explode";
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// FromAshes offers only extinct beasts that have no immune cocoon; every other action uses the
    /// model's own selectable list.
    /// </summary>
    public static List<Beast> FilterBeastsForSelection(CardDefintion.CardAction cardAction)
    {
        BeastModel beastModel = GameManager.instance.beastModel;
        if (cardAction == CardDefintion.CardAction.FromAshes)
        {
            List<Beast> beasts = beastModel.beasts;
            List<Beast> list = (from b in beasts
                                where b.extinct && !GameManager.instance.immuneCocoonManager.DoesBeastHaveImmuneCocoon(b)
                                select b).ToList<Beast>();
            return list;
        }
        List<Beast> selectableBeasts = beastModel.GetSelectableBeasts();
        return selectableBeasts;
    }

    public static string GetPlayerSelectionMessage(CardDefintion.CardAction cardAction)
    {
        throw new ArgumentException();
    }

    /// <summary>
    /// Returns the player whose hand holds a card with this uid that refers to this definition, or
    /// null if no player does.
    /// </summary>
    public CompetitivePlayer GetPlayer(ulong uid)
    {
        return (from p in GameManager.instance.playerManager.players
                where (from c in p.cardsInHand
                       where c.uid == uid && c.cardDefinition == this
                       select c).Any<Card>()
                select p).FirstOrDefault<CompetitivePlayer>();
    }
}
