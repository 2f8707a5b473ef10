using System.Linq;
using Player;
using Xunit;

public class CardTests
{
    /// <summary>A battle with cards, Air and Land playing; the cards' tags drawn up at the start.</summary>
    static Session StartBattleWithCards(params int[] cardsDrawn)
    {
        var session = Play.AtMainMenu();
        session.Run("call UISplash.OnPressChangeMode", "wait 4", "call UISplash.OnPressStart", "wait 3",
            "call UIGuardianToggle(_airToggle).OnClick", "call UIGuardianToggle(_landToggle).OnClick", "wait 1",
            "call UIGuardianSelect.OnPressStart", "wait 5");
        Assert.Equal(GameManager.State.DrawUpAtStart, Play.Game.state);
        foreach (var card in cardsDrawn) session.Run("card " + card, "wait 3");
        session.Run("wait 5");
        return session;
    }

    /// <summary>Air puts Gustwing on the base and draws Alberick's Fury, then Land Boulderback and draws The Hex.</summary>
    static void FirstTurns(Session session)
    {
        session.Run("tag 5 700", "wait 1", "weight 700", "wait 40", "card 105", "wait 10");
        session.Run("tag 1 700", "wait 1", "weight 1400", "wait 40", "card 116", "wait 10");
    }

    static void Confirm(Session session)
    {
        session.Run("call UICardAreaButton(_confirmButton).OnButtonDown", "wait 4", "call UICardAreaButton(_confirmButton).OnButtonUp", "wait 30");
    }

    [Fact]
    public void EachPlayerDrawsUpAtTheStartThenACardPlayedInATurnResolves()
    {
        var session = StartBattleWithCards(113, 115, 109, 116);
        Assert.Equal(GameManager.State.GameBeforePiece, Play.Game.state);
        var air = Play.Game.playerManager.GetPlayerByRegion(BeastModel.Element.Air);
        var land = Play.Game.playerManager.GetPlayerByRegion(BeastModel.Element.Land);
        Assert.Equal(new[] { CardDefinition.CardAction.InYourElement, CardDefinition.CardAction.Smite }, air.cardsInHand.Select(c => c.cardDefinition.action));
        Assert.Equal(new[] { CardDefinition.CardAction.ThankYouKindly, CardDefinition.CardAction.TheHex }, land.cardsInHand.Select(c => c.cardDefinition.action));

        session.Run("card 113", "wait 5");
        Assert.Equal(CardManager.State.Ready, Play.Game.cardManager.state);
        Confirm(session);
        Assert.Equal(CardManager.State.Idle, Play.Game.cardManager.state);
        Assert.Contains(Play.Game.persistentCardEffectManager.persistentCardEffects, e => e.cardAction == CardDefinition.CardAction.InYourElement && e.player == air);
        Assert.DoesNotContain(air.cardsInHand, c => c.cardDefinition.action == CardDefinition.CardAction.InYourElement);
    }

    [Fact]
    public void ACocoonLastsAcrossTurnsAndKeepsItsBeastFromBeingPicked()
    {
        var session = StartBattleWithCards(103, 111, 115, 112);
        FirstTurns(session);
        var gustwing = Play.Game.beastModel.beasts.Single(b => b.definition.uid == "Gustwing");

        session.Run("card 103", "wait 5", "call UIBeast(Gustwing).OnPointerDown", "wait 2");
        Confirm(session);
        Assert.True(Play.Game.immuneCocoonManager.DoesBeastHaveImmuneCocoon(gustwing));
        int turns = Play.Game.immuneCocoonManager.GetAffectedBeastsAndRemainingTurns()[gustwing];

        session.Run("tag 6 100", "wait 1", "weight 1500", "wait 40", "card 104", "wait 10");
        Assert.Equal(BeastModel.Element.Land, Play.Game.playerManager.currentPlayer.region);
        Assert.True(Play.Game.immuneCocoonManager.GetAffectedBeastsAndRemainingTurns()[gustwing] < turns);

        session.Run("card 115", "wait 5", "call UIBeast(Gustwing).OnPointerDown", "wait 2");
        var candidates = Play.Game.cardManager.GetBeastSelectionCandidates();
        Assert.NotEmpty(candidates);
        Assert.DoesNotContain(gustwing, candidates);
        Assert.False(gustwing.extinct);
    }

    /// <summary>The card's tag, its beasts picked in order, then the confirm button held.</summary>
    static void PlayOn(Session session, int card, params string[] beastUids)
    {
        session.Run("card " + card, "wait 5");
        foreach (var uid in beastUids) session.Run("call UIBeast(" + uid + ").OnPointerDown", "wait 1");
        Confirm(session);
    }

    static Beast Beast(string uid) => Play.Game.beastModel.beasts.Single(b => b.definition.uid == uid);

    [Fact]
    public void SmiteKillsFromAshesBringsBackAtItsPopAndAlbericksFuryMarksABeast()
    {
        var session = StartBattleWithCards(115, 112, 107, 113);
        FirstTurns(session);
        Beast boulderback = Beast("Boulderback"), gustwing = Beast("Gustwing");

        PlayOn(session, 115, "Boulderback");
        Assert.True(boulderback.extinct);
        PlayOn(session, 112, "Boulderback");
        Assert.False(boulderback.extinct);
        Assert.Equal(Play.Game.cardManager.fromAshesResurrectionPop, boulderback.pop);
        PlayOn(session, 105, "Gustwing");
        Assert.Contains(Play.Game.persistentCardEffectManager.persistentCardEffects, e => e.cardAction == CardDefinition.CardAction.AlbericksFury && e.maybeAffectedBeast == gustwing);
    }

    [Fact]
    public void LeechLifeMovesHalfAPopAndBaitAndSwitchSwapsTwoBeastsRegions()
    {
        var session = StartBattleWithCards(107, 101, 115, 113);
        FirstTurns(session);
        Beast boulderback = Beast("Boulderback"), gustwing = Beast("Gustwing");
        PlayOn(session, 107, "Boulderback", "Gustwing");
        Assert.Equal(1, boulderback.pop);
        Assert.Equal(5, gustwing.pop);

        PlayOn(session, 101, "Gustwing", "Boulderback");
        Assert.Equal(BeastModel.Element.Land, gustwing.element);
        Assert.Equal(BeastModel.Element.Air, boulderback.element);
    }
}
