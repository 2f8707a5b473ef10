/*
 * Holds one card's action and icons as an editor-made asset, together with static rules keyed by
 * CardAction: how many beasts a card needs picked, whether it needs a piece picked, the prompt for
 * each pick, which beasts and pieces may be offered, and the localised line shown once the card
 * resolves. The selection and message helpers read live game state through GameManager.instance,
 * so they only work while a game is running. GetRequiredSelectedBeastsCount drives both the beast
 * prompts and the message branches. GetBeastSelectionMessage has prompts for exactly the actions
 * that count returns as non-zero.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using SVGImporter;

[CreateAssetMenu(fileName = "NewCard", menuName = "Create Card")]
public class CardDefinition : ScriptableObject
{
    /// <summary>
    /// Unity serialises and the inspector edits these public fields; the properties below expose
    /// the same values without setters.
    /// </summary>
    public int _cardID;
    public CardAction _action;
    public SVGAsset _buttonIcon;
    public SVGAsset _stackIcon;
    
    public int cardID => _cardID;
    public CardAction action => _action;
    public SVGAsset buttonIcon => _buttonIcon;
    public SVGAsset stackIcon => _stackIcon;

    /// <summary>
    /// This hides the inherited Object.name, so through a CardDefinition reference it gives the
    /// action's display name rather than the asset's name.
    /// </summary>
    public string name => Extensions.GetName(_action);
    public string upperName => Extensions.GetUpperName(_action);

    /// <summary>
    /// Zero covers None and every action not listed, including the piece-selecting actions, so
    /// those never enter a beast prompt.
    /// </summary>
    public static int GetRequiredSelectedBeastsCount(CardAction cardAction)
    {
        switch (cardAction)
        {
            case CardAction.BaitAndSwitch:
            case CardAction.FightFightFight:
            case CardAction.LeechLife:
                return 2;
            case CardAction.ImmuneCocoon:
            case CardAction.FromAshes:
            case CardAction.Smite:
            case CardAction.TheHex:
            case CardAction.AlbericksFury:
            case CardAction.BrinkOfGreatness:
                return 1;
            default:
                return 0;
        }
    }

    /// <summary>
    /// These two pick a piece instead of beasts; their beast count above is zero.
    /// </summary>
    public static bool RequiresPieceSelection(CardAction cardAction)
    {
        return cardAction == CardAction.CelestialChallenge || cardAction == CardAction.BoobyTrap;
    }

    /// <summary>
    /// The index is the position in the pick sequence, 0 for the first beast and 1 for the second.
    /// Two-beast actions throw for any other index, and one-beast actions ignore it.
    /// </summary>
    public static string GetBeastSelectionMessage(CardAction cardAction, int index)
    {
        switch (cardAction)
        {
            case CardAction.BaitAndSwitch:
                if (index == 0) return Localizer.Value("card.selection.BaitAndSwitch.first");
                if (index == 1) return Localizer.Value("card.selection.BaitAndSwitch.second");
                throw new ArgumentException();
            case CardAction.ImmuneCocoon:
                return Localizer.Value("card.selection.ImmuneCocoon");
            case CardAction.FightFightFight:
                if (index == 0) return Localizer.Value("card.selection.FightFightFight.first");
                if (index == 1) return Localizer.Value("card.selection.FightFightFight.second");
                throw new ArgumentException();
            case CardAction.LeechLife:
                if (index == 0) return Localizer.Value("card.selection.LeechLife.first");
                if (index == 1) return Localizer.Value("card.selection.LeechLife.second");
                throw new ArgumentException();
            case CardAction.BrinkOfGreatness:
                return Localizer.Value("card.selection.BrinkOfGreatness");
            case CardAction.FromAshes:
                return Localizer.Value("card.selection.FromAshes");
            case CardAction.Smite:
                return Localizer.Value("card.selection.Smite");
            case CardAction.TheHex:
                return Localizer.Value("card.selection.TheHex");
            case CardAction.AlbericksFury:
                return Localizer.Value("card.selection.AlbericksFury");
        }

        // Reached for any action without a beast prompt, such as Nope or None.
        throw new ArgumentException();
    }

    /// <summary>
    /// Builds an action-specific candidate list, then drops beasts already chosen for this card.
    /// For example, after beast A is taken as BaitAndSwitch's first pick, the second prompt no
    /// longer offers A.
    /// </summary>
    public static List<Beast> GetSelectableBeastsForCard(CardStackEntry cardStackEntry)
    {
        var action = cardStackEntry.card.action;
        var beastModel = GameManager.instance.beastModel;

        var selectableBeasts = new List<Beast>();
        switch (action)
        {
            case CardAction.ImmuneCocoon:
                selectableBeasts = beastModel.GetSelectableBeasts()
                    .Where(b => !GameManager.instance.immuneCocoonManager.DoesBeastHaveImmuneCocoon(b))
                    .ToList();
                break;
            case CardAction.TheHex:
                selectableBeasts = beastModel.GetSelectableBeasts()
                    .Where(b => !GameManager.instance.theHexManager.DoesBeastHaveTheHex(b))
                    .ToList();
                break;
            // Unlike the other cases, this starts from all beasts rather than GetSelectableBeasts,
            // keeping only extinct ones without an immune cocoon.
            case CardAction.FromAshes:
                selectableBeasts = beastModel.beasts
                    .Where(b => b.extinct && !GameManager.instance.immuneCocoonManager.DoesBeastHaveImmuneCocoon(b))
                    .ToList();
                break;
            default:
                selectableBeasts = beastModel.GetSelectableBeasts();
                break;
        }

        // Except also removes duplicates, so each beast appears at most once in the result.
        return selectableBeasts.Except(cardStackEntry.beastSelections.Select(bs => bs.targetBeast)).ToList();
    }

    /// <summary>
    /// Offers Action, Beast, Element and Miracle pieces, hiding unlockable pieces that have not
    /// been seen and all legendary pieces, sorted Beast, Element, Action, then Miracle, and finally
    /// drops types already used up.
    /// </summary>
    public static List<PieceManager.Piece> GetPiecesForSelection(CardStackEntry playedCard)
    {
        var pieceManager = GameManager.instance.pieceManager;
        var persistenceManager = GameManager.instance.persistenceManager;
        
        IEnumerable<PieceManager.Piece> pieces =  pieceManager.pieceAssetss
            .Where(pa => pa.category == PieceManager.Category.Action || pa.category == PieceManager.Category.Beast || pa.category == PieceManager.Category.Element || pa.category == PieceManager.Category.Miracle)
            .Where(pa => !pieceManager.unlockablePieces.Contains(pa.type) || persistenceManager.piecesSeen.Contains(pa.type)) 
            .Where(pa => !pieceManager.legendaryPieces.Contains(pa.type)) 
            .OrderBy(pa => pa.category == PieceManager.Category.Beast ? 1 : pa.category == PieceManager.Category.Element ? 2 : pa.category == PieceManager.Category.Action ? 3 : 4)
            .Select(pa => pa.type);
        // Usage counts placed pieces of the type plus stack entries presenting it in the Placed or
        // Presented state. For Celestial Challenge it also counts entries in the Challenged state.
        // ToDictionary needs each type to appear once in the filtered list; a repeated type would
        // throw.
        var pieceToUseCountMapping = pieces.ToDictionary(p => p,
            p => GameManager.instance.pieceManager.piecesPlaced.Where(pp => pp.type == p).Count() +
                 GameManager.instance.stackManager.stackEntries.Where(se => 
                     se.IsPieceStackEntry() && se.pieceStackEntry.pieceToPresent == p &&
                     (se.pieceStackEntry.state == PieceStackEntry.State.Placed ||
                      se.pieceStackEntry.state == PieceStackEntry.State.Presented ||
                      playedCard.action == CardAction.CelestialChallenge && se.pieceStackEntry.state == PieceStackEntry.State.Challenged)).Count());
        
        // With two of a piece in the box, one placed and one presented, the count is 2, which is
        // not below 2, so the piece is not offered.
        pieces = pieces.Where(p => { return pieceToUseCountMapping[p] == 0 || pieceToUseCountMapping[p] < pieceManager.GetPiecesInBox(p); });

        // The query is deferred, so ToList runs the whole filter chain again against current
        // state.
        return pieces.ToList();
    }

    /// <summary>
    /// Unity stores enum fields by their underlying value, so inserting or reordering members would
    /// change which action existing card assets hold.
    /// </summary>
    public enum CardAction
    {
        None,
        BaitAndSwitch,
        PureChaos,
        ImmuneCocoon,
        BoobyTrap,
        AlbericksFury,
        FightFightFight,
        LeechLife,
        Nope,
        ThankYouKindly,
        OldTricks,
        BrinkOfGreatness,
        FromAshes,
        InYourElement,
        CelestialChallenge,
        Smite,
        TheHex,
        FriendlyFire,
        DivineRewind
    }

    /// <summary>
    /// Keys start with "card.selected.&lt;action&gt;", with a suffix chosen by outcome. The playing
    /// player's name is wrapped in its region colour, and Single throws unless exactly one
    /// configuration matches the region.
    /// </summary>
    internal static string GetSelectedMessage(CardStackEntry playedCard, List<UICardArea.PlayerConfiguration> configurations)
    {
        var wordLoc = "card.selected." + playedCard.action;
        var playerString = ColouriseString(playedCard.player.localisedName, configurations.Single(pc => pc.region == playedCard.player.region).color);
            
        // These cards report what they buried: a card gives ".card", a piece gives ".artefact",
        // and anything else gives ".nothing". The other player here is shown by uncoloured region
        // name.
        if (playedCard.card.action == CardAction.ThankYouKindly ||
            playedCard.card.action == CardAction.PureChaos)
        {
            if (GameManager.instance.stackManager.BuriedIsCardStackEntry())
            {
                CardStackEntry buriedCardStackEntry = GameManager.instance.stackManager.AttemptGetBuriedStackEntry().cardStackEntry;
                string otherPlayerString = buriedCardStackEntry.player.region.GetName();
                string cardString = buriedCardStackEntry.card.upperName;
                return Localizer.Value(wordLoc + ".card", new Dictionary<string, string> { { "playername", otherPlayerString }, { "cardname", cardString }, {"player", playerString} });
            }

            if (GameManager.instance.stackManager.BuriedIsPieceStackEntry())
            {
                PieceStackEntry buriedPieceStackEntry = GameManager.instance.stackManager.AttemptGetBuriedStackEntry().pieceStackEntry;
                string otherPlayerString = buriedPieceStackEntry.maybeCompetitivePlayerToBenefit.region.GetName();
                string artefactString = buriedPieceStackEntry.pieceToResolve.GetName();
                return Localizer.Value(wordLoc + ".artefact", new Dictionary<string, string> { { "playername", otherPlayerString }, { "artefact", artefactString }, {"player", playerString} });
            }
            
            return Localizer.Value(wordLoc + ".nothing", new Dictionary<string, string> { { "player", playerString } });
        }
        
        // With a piece chosen, ".self" is used when the card's player is also the current player.
        // Otherwise ".other" names the current player in their colour. With no piece chosen it is
        // ".unsuccessful".
        if (playedCard.card.action == CardAction.CelestialChallenge)
        {
            if (playedCard.maybeSelectedPiece != null)
            {
                if (GameManager.instance.playerManager.currentPlayer == playedCard.player)
                {
                    return Localizer.Value(wordLoc + ".self", new Dictionary<string, string> { { "player", playerString },  { "artefact", playedCard.maybeSelectedPiece.Value.GetName() } });
                }
                else
                {
                    var otherPlayer = GameManager.instance.playerManager.currentPlayer;
                    return Localizer.Value(wordLoc + ".other", new Dictionary<string, string> { { "player", playerString },  { "playername", ColouriseString(otherPlayer.localisedName, configurations.Single(pc => pc.region == otherPlayer.region).color) },  { "artefact", playedCard.maybeSelectedPiece.Value.GetName() } });
                }
            }
            
            return Localizer.Value(wordLoc + ".unsuccessful", new Dictionary<string, string> { { "player", playerString } });
        }
        // Fewer picks than required is unsuccessful: FightFightFight with one pick gives
        // ".unsuccessful". The branch below is chosen by how many beasts were picked, not by the
        // action, so the error line is reached only with more than two picks.
        if (GetRequiredSelectedBeastsCount(playedCard.action) > 0)
        {
            var requiredBeastsCount = GetRequiredSelectedBeastsCount(playedCard.action);
            var selectedBeastsCount = playedCard.beastSelections.Count();
            if (requiredBeastsCount > selectedBeastsCount)
            {
                return Localizer.Value(wordLoc + ".unsuccessful", new Dictionary<string, string> { { "player", playerString } });
            }

            if (selectedBeastsCount == 2)
            {
                // Leech Life also fills "points" with the damage from CardActionHelper.
                if (playedCard.card.action == CardAction.LeechLife)
                {
                    return Localizer.Value(wordLoc + ".successful", new Dictionary<string, string> { 
                        { "player", playerString }, 
                        {"beast1", playedCard.beastSelections[0].targetBeast.name}, 
                        {"beast2", playedCard.beastSelections[1].targetBeast.name}, 
                        {"points", CardActionHelper.GetLeechLifeDamage(playedCard).ToString()}});
                }
                else
                {
                    return Localizer.Value(wordLoc + ".successful", new Dictionary<string, string> { 
                        { "player", playerString }, 
                        {"beast1", playedCard.beastSelections[0].targetBeast.name}, 
                        {"beast2", playedCard.beastSelections[1].targetBeast.name} }
                        );
                }
            }

            if (selectedBeastsCount == 1)
            {
                return Localizer.Value(wordLoc + ".successful", new Dictionary<string, string> { { "player", playerString }, { "beast", playedCard.beastSelections[0].targetBeast.name } });
            }
            Logging.LogError("beasts needed, but no beasts found");
            return "ERROR";
        }

        // Succeeds only when a buried entry exists and it is a card, whose upper-case name fills
        // the text.
        if (playedCard.card.action == CardAction.Nope)
        {
            var buriedStackEntry = GameManager.instance.stackManager.AttemptGetBuriedStackEntry();
            if (buriedStackEntry != null && GameManager.instance.stackManager.BuriedIsCardStackEntry())
            {
                return Localizer.Value(wordLoc + ".successful", new Dictionary<string, string> { { "player", playerString }, { "card", buriedStackEntry.cardStackEntry.card.upperName } });
            }
            return Localizer.Value(wordLoc + ".unsuccessful", new Dictionary<string, string> { { "player", playerString } });
        }

        // While the Booby Trap still waits for its piece, the selection prompt key is used instead
        // of a selected key.
        if (playedCard.card.action == CardAction.BoobyTrap && GameManager.instance.cardManager.IsWaitingForPieceSelection())
        {
            return Localizer.Value("card.selection.BoobyTrap", new Dictionary<string, string> { { "player", playerString }});
        }
        // All other actions use the bare key with only the player filled in.
        return Localizer.Value(wordLoc, new Dictionary<string, string> { { "player", playerString } });
    }

    /// <summary>
    /// ToHtmlStringRGB gives six hex digits with no alpha, so pure red produces
    /// "&lt;#FF0000&gt;name&lt;/color&gt;".
    /// </summary>
    private static string ColouriseString(string s, Color color)
    {
        return "<#" + ColorUtility.ToHtmlStringRGB(color) + ">" + s + "</color>";
    }

    /// <summary>
    /// Returns the first player holding a card with this uid that points at this definition, or
    /// null when no hand has one.
    /// </summary>
    public CompetitivePlayer GetPlayer(ulong uid)
    {
        return GameManager.instance.playerManager.players.FirstOrDefault((p) => p.cardsInHand.Any(c => c.uid == uid && c.cardDefinition == this));
    }

    /// <summary>
    /// These three act on the entry below them on the stack, matching the buried-entry messages
    /// built above.
    /// </summary>
    public bool GetAffectsCardDownStack()
    {
        return _action == CardAction.Nope || _action == CardAction.PureChaos || _action == CardAction.ThankYouKindly;
    }
    
    /// <summary>
    /// Nope is left out because it cancels only cards, while these two can also take a buried
    /// piece.
    /// </summary>
    public bool GetAffectsArtefactDownStack()
    {
        return _action == CardAction.PureChaos || _action == CardAction.ThankYouKindly;
    }
}
