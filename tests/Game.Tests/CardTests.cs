/*
 * Drives scripted battles through Play and Session and checks what each card does to the shared
 * game state in Play.Game. The session takes text commands: "wait" advances time, "card" reads a
 * card tag, "tag" and "weight" feed the base, and "call" invokes a UI handler by name.
 * StartBattleWithCards brings a battle through its draw-up, FirstTurns gives each side one piece
 * and one draw, Turn ends a turn, and PlayOn plays a card on beasts and confirms it. Debug.History
 * is process-wide, so tests that count events clear it first.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Player;
using UnityEngine;
using Xunit;

public class CardTests
{
    /// <summary>A battle with cards, Air and Land playing; the cards' tags drawn up at the start.</summary>
    static Session StartBattleWithCards(params int[] cardsDrawn)
    {
        // The draw-up check just below relies on the two-second wait after this call, so the card
        // tags that follow are read only once the game is in its draw-up state.
        var session = Play.StartBattle(true);
        session.Run("wait 2");
        // Failing here stops the helper before any card tag is read in the wrong state, where it
        // would not count as a draw-up.
        Assert.Equal(GameManager.State.DrawUpAtStart, Play.Game.state);
        // Each tag gets three seconds so draws are handled one at a time. With no cards the loop
        // is skipped and the battle stays at its draw-up prompt, which the test of playing without
        // cards uses.
        foreach (var card in cardsDrawn) session.Run("card " + card, "wait 3");
        // The last five seconds let the final draw settle, after which the first test expects the
        // GameBeforePiece state.
        session.Run("wait 5");
        return session;
    }

    /// <summary>Air puts Gustwing on the base and draws Alberick's Fury, then Land Boulderback and draws The Hex.</summary>
    static void FirstTurns(Session session)
    {
        // The second argument is the piece's weight and the third the base's total after it: 700
        // here, then 700 + 700 = 1400 for the next piece.
        session.Place(5, 700, 700);
        session.Run("card 105", "wait 10");
        session.Place(1, 700, 1400);
        session.Run("card 116", "wait 10");
    }

    /// <summary>The current player places a piece and draws a card: the turn ends.</summary>
    static void Turn(Session session, int blockId, int baseWeight, int card)
    {
        // The piece always weighs 100, so callers pass a total 100 above the last one, e.g. 1500
        // after FirstTurns has left 1400, or 100 on an empty base.
        session.Place(blockId, 100, baseWeight);
        // Ten seconds cover the draw and the change of player before the caller's next step.
        session.Run("card " + card, "wait 10");
    }

    [Fact]
    public void EachOfTheSixteenCardActionsResolvesInTheScriptedBattle()
    {
        // No persistence folder is passed; the whole battle comes from the script file read below.
        var session = Play.Start();
        var shown = new HashSet<string>();
        // The script is found relative to the folder of the path GameData.Find() returns, then
        // down into the test project, and is run one line at a time.
        foreach (var line in File.ReadLines(Path.Combine(Path.GetDirectoryName(GameData.Find()), "tests", "Game.Tests", "all-cards.txt")))
        {
            session.Run(line);
            // Exceptions are only checked while the game is competitive; lines run before or
            // outside a battle are not checked.
            if (Play.Game.competitive) Assert.DoesNotContain(Debug.History, l => l.StartsWith("Exception"));
            // A history line "ShowableEvent X" adds X to the set, so an event shown several times
            // counts once.
            shown.UnionWith(Debug.History.Where(l => l.StartsWith("ShowableEvent ")).Select(l => l.Substring("ShowableEvent ".Length)));
            // Clearing after each line keeps one line's exceptions and events from being checked
            // again with the next line.
            Debug.History.Clear();
        }
        // Twenty result names, some for selecting, detonating or removing an effect rather than
        // applying it.
        var results = new[]
        {
            "ApplyCelestialChallenge", "SelectBoobyTrapArtefact", "ApplyBoobyTrap", "ApplyAlbericksFury", "ApplyTheHex", "DetonateTheHex",
            "ApplyInYourElement", "ApplyFromAshes", "ApplyLeechLife", "ApplyNope", "ApplyThankYouKindly", "ApplyPureChaosToArtefact",
            "ApplyBaitAndSwitch", "RemoveBaitAndSwitch", "ApplyImmuneCocoon", "DetonateImmuneCocoon", "ApplyFightFightFight",
            "ApplyBrinkOfGreatness", "ApplyOldTricks", "ApplySmite",
        };
        // Each expected name gets the "ShowableEvent" suffix to match what was collected; Except
        // leaves the names never shown, e.g. "ApplySmiteShowableEvent" if no Smite resolved, so
        // the set must be empty.
        Assert.Empty(results.Select(r => r + "ShowableEvent").Except(shown));
        // After the last scripted line no card may be left waiting to resolve.
        Assert.Equal(CardManager.State.Idle, Play.Game.cardManager.state);
    }

    [Fact]
    public void EachPlayerDrawsUpAtTheStartThenACardPlayedInATurnResolves()
    {
        // Two of the four cards go to each side, as the hand assertions show.
        var session = StartBattleWithCards(113, 115, 109, 116);
        Assert.Equal(GameManager.State.GameBeforePiece, Play.Game.state);
        var air = Play.Game.playerManager.GetPlayerByRegion(BeastModel.Element.Air);
        var land = Play.Game.playerManager.GetPlayerByRegion(BeastModel.Element.Land);
        Assert.Equal(new[] { CardDefinition.CardAction.InYourElement, CardDefinition.CardAction.Smite }, air.cardsInHand.Select(c => c.cardDefinition.action));
        Assert.Equal(new[] { CardDefinition.CardAction.ThankYouKindly, CardDefinition.CardAction.TheHex }, land.cardsInHand.Select(c => c.cardDefinition.action));

        // A card read in the turn waits in the Ready state until confirmed, so nothing resolves
        // before Confirm.
        session.Run("card 113", "wait 5");
        Assert.Equal(CardManager.State.Ready, Play.Game.cardManager.state);
        session.Confirm();
        Assert.Equal(CardManager.State.Idle, Play.Game.cardManager.state);
        // Confirming records the card as a persistent effect owned by Air and takes it out of
        // Air's hand.
        Assert.Contains(Play.Game.persistentCardEffectManager.persistentCardEffects, e => e.cardAction == CardDefinition.CardAction.InYourElement && e.player == air);
        Assert.DoesNotContain(air.cardsInHand, c => c.cardDefinition.action == CardDefinition.CardAction.InYourElement);

        // its effect lasts until the end of the turn
        Turn(session, 5, 100, 101);
        // Turn ends the turn, which removes every persistent effect, including this one.
        Assert.Empty(Play.Game.persistentCardEffectManager.persistentCardEffects);
    }

    [Fact]
    public void PlayingWithoutCardsFromTheDrawUpPromptStartsTheBattleWithoutThem()
    {
        var session = StartBattleWithCards();
        // The overlay's handler is invoked by name instead of by a tap.
        session.Run("call UIPlayWithoutCardsOverlay.OnDisableCardsPressed", "wait 5");
        Assert.Equal(GameManager.State.GameBeforePiece, Play.Game.state);
        Assert.False(Play.Game.withCards);
        // The choice is also kept by the persistence manager as the last competitive game type.
        Assert.Equal(GameManager.CompetitiveGameType.WithoutCards, Play.Game.persistenceManager.lastCompetitiveGameType);
    }

    [Fact]
    public void ACardWithNothingToActOnEndsInItsUnsuccessfulEvent()
    {
        var session = StartBattleWithCards(115, 109, 113, 116);
        // Cleared so the count below only sees events from these two cards.
        Debug.History.Clear();
        session.Run("card 115", "wait 5");
        session.Confirm();
        session.Run("card 109", "wait 5");
        session.Confirm();
        // Each of the two cards shows FailedSelection once, so the count is 2; both still leave
        // the hand.
        Assert.Equal(2, Debug.History.Count(l => l == "ShowableEvent [LegacyShowableEvent FailedSelection]"));
        Assert.Empty(Play.Game.playerManager.currentPlayer.cardsInHand);
        Assert.Equal(CardManager.State.Idle, Play.Game.cardManager.state);
    }

    [Fact]
    public void ACocoonLastsAcrossTurnsAndKeepsItsBeastFromBeingPicked()
    {
        var session = StartBattleWithCards(103, 111, 115, 112);
        FirstTurns(session);
        var gustwing = Play.Game.beastModel.beasts.Single(b => b.definition.uid == "Gustwing");

        // The card is played, Gustwing picked, and the confirm held.
        session.Run("card 103", "wait 5", "call UIBeast(Gustwing).OnPointerDown", "wait 2");
        session.Confirm();
        Assert.True(Play.Game.immuneCocoonManager.DoesBeastHaveImmuneCocoon(gustwing));
        // Gustwing's remaining turns are kept to compare after one turn has passed.
        int turns = Play.Game.immuneCocoonManager.GetAffectedBeastsAndRemainingTurns()[gustwing];

        Turn(session, 6, 1500, 104);
        Assert.Equal(BeastModel.Element.Land, Play.Game.playerManager.currentPlayer.region);
        // The count drops once the turn passes to Land.
        Assert.True(Play.Game.immuneCocoonManager.GetAffectedBeastsAndRemainingTurns()[gustwing] < turns);

        // Land now plays card 115 and tries to pick Gustwing; the candidate list excludes it and
        // it stays alive.
        session.Run("card 115", "wait 5", "call UIBeast(Gustwing).OnPointerDown", "wait 2");
        var candidates = Play.Game.cardManager.GetBeastSelectionCandidates();
        Assert.NotEmpty(candidates);
        Assert.DoesNotContain(gustwing, candidates);
        Assert.False(gustwing.extinct);
    }

    /// <summary>The card's tag, its beasts picked in order, then the confirm button held.</summary>
    static void PlayOn(Session session, int card, params string[] beastUids)
    {
        // Five seconds let the card reach its beast picks before the first one.
        session.Run("card " + card, "wait 5");
        // Beasts are picked in the order given, one second apart; cards acting on two beasts
        // depend on that order.
        foreach (var uid in beastUids) session.Run("call UIBeast(" + uid + ").OnPointerDown", "wait 1");
        session.Confirm();
    }

    /// <summary>
    /// Single throws, failing the test, if no beast or more than one has the uid.
    /// </summary>
    static Beast Beast(string uid) => Play.Game.beastModel.beasts.Single(b => b.definition.uid == uid);

    [Fact]
    public void SmiteKillsFromAshesBringsBackAtItsPopAndAlbericksFuryDrawsTheFireballsToItsBeast()
    {
        var session = StartBattleWithCards(115, 112, 107, 113);
        FirstTurns(session);
        Beast boulderback = Beast("Boulderback"), gustwing = Beast("Gustwing");

        PlayOn(session, 115, "Boulderback");
        Assert.True(boulderback.extinct);
        PlayOn(session, 112, "Boulderback");
        Assert.False(boulderback.extinct);
        // A resurrected beast comes back at the pop the card manager sets for From Ashes, not at
        // the pop it had.
        Assert.Equal(Play.Game.cardManager.fromAshesResurrectionPop, boulderback.pop);
        PlayOn(session, 105, "Gustwing");
        // The fury's effect names Gustwing as its beast, which the collapse below relies on.
        Assert.Contains(Play.Game.persistentCardEffectManager.persistentCardEffects, e => e.cardAction == CardDefinition.CardAction.AlbericksFury && e.maybeAffectedBeast == gustwing);

        // in a collapse the fireballs spend the fury's charges on its beast first
        session.Run("weight 0", "wait 3");
        // Polls one second at a time for up to 20 seconds, stopping as soon as Gustwing is
        // extinct.
        for (int second = 0; second < 20 && !gustwing.extinct; second++) session.Run("wait 1");
        Assert.True(gustwing.extinct);
        Assert.Equal(19, boulderback.pop);
        // Once its beast is gone the fury's effect is gone as well.
        Assert.Empty(Play.Game.persistentCardEffectManager.persistentCardEffects);
    }

    [Fact]
    public void LeechLifeMovesHalfAPopAndBaitAndSwitchSwapsTwoBeastsRegionsUntilTheTurnEnds()
    {
        var session = StartBattleWithCards(107, 101, 115, 113);
        FirstTurns(session);
        Beast boulderback = Beast("Boulderback"), gustwing = Beast("Gustwing");
        // The first pick is drained and the second gains, leaving pops of 1 and 5.
        PlayOn(session, 107, "Boulderback", "Gustwing");
        Assert.Equal(1, boulderback.pop);
        Assert.Equal(5, gustwing.pop);

        PlayOn(session, 101, "Gustwing", "Boulderback");
        // Each beast now reports the other's region.
        Assert.Equal(BeastModel.Element.Land, gustwing.element);
        Assert.Equal(BeastModel.Element.Air, boulderback.element);

        // the swap lasts until the end of the turn
        Turn(session, 6, 1500, 103);
        Assert.Equal(BeastModel.Element.Air, gustwing.element);
        Assert.Equal(BeastModel.Element.Land, boulderback.element);
    }

    [Fact]
    public void BrinkOfGreatnessSetsAPopTo19AndFightFightFightHitsEachBeastWithTheOthersPop()
    {
        var session = StartBattleWithCards(113, 115, 111, 106);
        FirstTurns(session);
        Beast boulderback = Beast("Boulderback"), gustwing = Beast("Gustwing");
        // Brink of Greatness sets Boulderback's pop to 19, the value the next card's hits start
        // from.
        PlayOn(session, 111, "Boulderback");
        Assert.Equal(19, boulderback.pop);
        PlayOn(session, 106, "Gustwing", "Boulderback");
        // Gustwing goes extinct while Boulderback keeps 16 of its 19.
        Assert.True(gustwing.extinct);
        Assert.Equal(16, boulderback.pop);
    }

    [Fact]
    public void NopeCancelsTheCardBeneathThankYouKindlyTakesAPresentedPiecePureChaosChangesOneAndOldTricksDrawsOutOfTurn()
    {
        var session = StartBattleWithCards(108, 102, 115, 109);
        FirstTurns(session);
        var air = Play.Game.playerManager.GetPlayerByRegion(BeastModel.Element.Air);
        var land = Play.Game.playerManager.GetPlayerByRegion(BeastModel.Element.Land);
        var stack = Play.Game.stackManager;

        // Smite is played on Gustwing and, before it is confirmed, card 108 goes on top; the one
        // confirm resolves both.
        session.Run("card 115", "wait 5", "call UIBeast(Gustwing).OnPointerDown", "wait 2", "card 108", "wait 5");
        session.Confirm();
        Assert.False(Beast("Gustwing").extinct);
        // Gustwing lives and nothing remains on the stack.
        Assert.True(stack.IsStackEmpty());

        session.Run("tag 13 100", "wait 3", "card 109", "wait 5");
        session.Confirm();
        // The piece waiting to be placed now benefits Land, not the player who presented it.
        Assert.Same(land, stack.AttemptGetPieceStackEntryToPlace().pieceStackEntry.maybeCompetitivePlayerToBenefit);
        // The forty seconds let the piece settle and be placed before the next card.
        session.Run("weight 1500", "wait 40", "card 110", "wait 10");

        session.Run("tag 20 100", "wait 3", "card 102", "wait 5");
        session.Confirm();
        // Pure Chaos changes the presented piece, so it is no longer ElementLandSea.
        Assert.NotEqual(PieceManager.Piece.ElementLandSea, stack.AttemptGetPieceStackEntryToPlace().pieceStackEntry.pieceToResolve);

        session.Run("card 110", "wait 5");
        session.Confirm();
        // This card is read while Land is still the current player, yet it lands in Air's hand.
        session.Run("card 113", "wait 10");
        Assert.Equal(BeastModel.Element.Land, Play.Game.playerManager.currentPlayer.region);
        Assert.Contains(air.cardsInHand, c => c.cardDefinition.action == CardDefinition.CardAction.InYourElement);
    }

    [Fact]
    public void ThankYouKindlyTakesACardOnTheStackWhoseNewOwnerPicksAgainAndPureChaosTurnsACardIntoAnother()
    {
        var session = StartBattleWithCards(115, 102, 109, 113);
        FirstTurns(session);
        var land = Play.Game.playerManager.GetPlayerByRegion(BeastModel.Element.Land);

        // Smite is played on Boulderback, then card 109 on top of it before confirming.
        session.Run("card 115", "wait 5", "call UIBeast(Boulderback).OnPointerDown", "wait 2", "card 109", "wait 5");
        session.Confirm();
        // The taken card stays on top of the stack, now owned by Land with its beast picks
        // cleared.
        var stolen = Play.Game.stackManager.AttemptGetTopStackEntry().cardStackEntry;
        Assert.Same(land, stolen.player);
        Assert.Empty(stolen.beastSelections);
        // Land picks again and confirms, so Gustwing dies and Boulderback lives.
        session.Run("call UIBeast(Gustwing).OnPointerDown", "wait 2");
        session.Confirm();
        Assert.True(Beast("Gustwing").extinct);
        Assert.False(Beast("Boulderback").extinct);

        session.Run("card 113", "wait 5", "card 102", "wait 5");
        session.Confirm();
        // Pure Chaos on the card at the top of the stack changes its action from InYourElement.
        Assert.NotEqual(CardDefinition.CardAction.InYourElement, Play.Game.stackManager.AttemptGetTopStackEntry().cardStackEntry.action);
    }

    [Fact]
    public void AChallengedPieceIsPlacedFirstAndATrappedPieceBlowsUpABeastOfWhoeverPresentsIt()
    {
        var session = StartBattleWithCards(114, 104, 113, 115);
        FirstTurns(session);
        // The same artefact button is clicked twice before the confirm is held.
        session.Run("card 114", "wait 6", "call UIArtefactSelectButton(CreatureAir2).OnClick", "wait 2", "call UIArtefactSelectButton(CreatureAir2).OnClick", "wait 4");
        session.Confirm();
        // The challenged piece is next to be presented.
        Assert.Equal(PieceManager.Piece.CreatureAir2, Play.Game.stackManager.AttemptGetPieceStackEntryToPresent().pieceStackEntry.pieceToResolve);
        session.Place(6, 100, 1500);
        Assert.False(Beast("Cloudmoth").extinct);
        Assert.Equal(BeastModel.Element.Air, Play.Game.playerManager.currentPlayer.region);

        // The carousel is opened before ElementLandLand is picked and then clicked twice.
        session.Run("card 104", "wait 5", "call UIArtefactScrollSelect.OnShowCarouselButtonPressed", "wait 4",
            "call UIArtefactSelectButton(ElementLandLand).OnClick", "wait 2", "call UIArtefactSelectButton(ElementLandLand).OnClick", "wait 4");
        session.Confirm();
        Turn(session, 3, 1600, 112);
        // Presenting this tag after the trap kills Boulderback and uses up the trap's persistent
        // effect.
        session.Run("tag 19 100", "wait 3");
        Assert.True(Beast("Boulderback").extinct);
        Assert.Empty(Play.Game.persistentCardEffectManager.persistentCardEffects);
    }

    [Fact]
    public void TheHexDetonatesAfterSixTurnsOnEveryBeastOfItsTargetsRegion()
    {
        var session = StartBattleWithCards(113, 115, 103, 111);
        FirstTurns(session);
        PlayOn(session, 116, "Gustwing");
        // One block and one card per turn; base totals run 1500, 1600, 1700, 1800, 1900.
        int[] blocks = { 6, 2, 3, 4, 6 }, cards = { 101, 102, 104, 106, 107 };
        for (int turn = 0; turn < 5; turn++) Turn(session, blocks[turn], 1500 + 100 * turn, cards[turn]);
        // After five turns Gustwing's hex has one turn left, so the next turn detonates it.
        Assert.Equal(1, Play.Game.theHexManager.GetAffectedBeastsAndRemainingTurns()[Beast("Gustwing")]);
        // Air's hand was full at the end of its last turn, so it drew no card
        Assert.Equal(3, Play.Game.playerManager.GetPlayerByRegion(BeastModel.Element.Air).cardCount);
        // ToList snapshots Air's beasts before the detonation, so the checks after it look at the
        // same beasts.
        var airBeasts = Play.Game.beastModel.beasts.Where(b => b.element == BeastModel.Element.Air).ToList();
        // Each of Air's beasts is alive with a pop from 1 to 10 before the hex goes off.
        Assert.All(airBeasts, b => Assert.InRange(b.pop, 1, 10));

        // The sixth turn kills each Air beast, spares Land's, and removes the hex.
        Turn(session, 2, 2000, 108);
        Assert.All(airBeasts, b => Assert.True(b.extinct));
        Assert.All(Play.Game.beastModel.beasts.Where(b => b.element == BeastModel.Element.Land), b => Assert.False(b.extinct));
        Assert.Empty(Play.Game.theHexManager.GetAffectedBeastsAndRemainingTurns());
        Assert.Empty(Play.Exceptions());
    }
}
