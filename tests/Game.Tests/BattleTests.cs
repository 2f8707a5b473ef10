/*
 * Each test starts a competitive battle with Play.StartBattle, optionally naming the two regions,
 * and then places pieces or runs scripted lines while checking turn order, collapse, scores,
 * winners and the end state on Play.Game. A placement passes the turn to the other region, so
 * pieces placed in sequence go to the regions in turn. The turn order is Air then Land unless
 * regions are named. Several tests end by asserting that Play.Exceptions() is empty, so no
 * exception was recorded during the run.
 */
using System.Linq;
using Player;
using UnityEngine;
using Xunit;

public class BattleTests
{
    [Fact]
    public void TwoRegionsTakeTurnsUntilACollapseEndsTheGameWithWinnersByScore()
    {
        var session = Play.StartBattle(false);
        Assert.True(Play.Game.competitive);
        Assert.False(Play.Game.withCards);
        // Without named regions, the players are Air then Land, and Air moves first.
        Assert.Equal(new[] { BeastModel.Element.Air, BeastModel.Element.Land }, Play.Game.playerManager.players.Select(p => p.region));
        Assert.Equal(BeastModel.Element.Air, Play.Game.playerManager.currentPlayer.region);

        session.Place(5, 700, 700);
        Assert.Equal(BeastModel.Element.Land, Play.Game.playerManager.currentPlayer.region);
        Assert.Equal(TurnStepManager.TurnStep.Action, Play.Game.turnStepManager.turnStep);
        session.Place(1, 700, 1400);
        Assert.Equal(BeastModel.Element.Air, Play.Game.playerManager.currentPlayer.region);
        Assert.Equal(new[] { BeastModel.Element.Air, BeastModel.Element.Land }, Play.Game.beastModel.beasts.Select(b => b.element));

        int Pop() => Play.Game.beastModel.beasts.Sum(b => b.pop);
        int before = Pop();
        // Taking all the weight off triggers the collapse on the current player's turn.
        session.Run("weight 0", "wait 3");
        Assert.True(Play.Game.collapseManager.collapsed);
        // the collapsing region's gradient and score colour
        var region = Play.Game.playerManager.currentPlayer.region;
        var world = Play.Game.uiManager.uiWorld;
        Assert.Equal(1f, world.game.GetComponentsInChildren<UICollapseGradient>().Single(g => g.region == region).gradient.GetAlpha());
        Assert.Equal(Color.red, world.game.GetComponentsInChildren<UICollapseScoreColor>().Single(c => c._region == region)._text.color);
        // The population is sampled after each of 15 waits; between samples it may fall by at most
        // 1 and never rise, and it must end below its value before the collapse. For example,
        // 9,9,8,7 passes, while 9,7 or 8,9 fails. The message lists the samples.
        var pops = Enumerable.Range(0, 15).Select(i => { session.Run("wait 1"); return Pop(); }).ToList();
        Assert.True(pops.Zip(pops.Skip(1), (a, b) => a - b).All(step => step >= 0 && step <= 1), string.Join(",", pops));
        Assert.True(pops.Last() < before);
        // After another 15 waits the collapse has run its course and the game is at End.
        session.Run("wait 15");
        Assert.Equal(GameManager.State.End, Play.Game.state);
        System.Collections.ObjectModel.ReadOnlyCollection<CompetitivePlayer> winners, losers;
        Play.Game.playerManager.GetWinnersAndLosers(out winners, out losers);
        Assert.All(winners, w => Assert.True(w.GetScore() >= losers.Max(l => l.GetScore())));
        Assert.True(Play.Game.uiManager.competitiveGameOver.gameObject.activeSelf);
        Assert.Equal(GameManager.GameType.Competitive, Play.Game.persistenceManager.lastGameType);
        Assert.Empty(Play.Exceptions());
    }

    [Fact]
    public void AWeightBackBeforeTheCollapseLocksResumesTheTurnAndSkippingEndsIt()
    {
        var session = Play.StartBattle(false);
        session.Place(5, 700, 700);
        var current = Play.Game.playerManager.currentPlayer;

        // Weight put back before the collapse locks undoes it: the same player resumes in
        // GameBeforePiece, and only the one beast placed is not extinct.
        session.Run("weight 0", "wait 3");
        Assert.True(Play.Game.collapseManager.collapsed);
        session.Run("weight 700", "wait 3");
        Assert.False(Play.Game.collapseManager.collapsed);
        Assert.Equal(GameManager.State.GameBeforePiece, Play.Game.state);
        Assert.Same(current, Play.Game.playerManager.currentPlayer);
        Assert.Single(Play.Game.beastModel.beasts, b => !b.extinct);

        // Taking the weight off again and waiting 8 makes skipping possible; skipping the collapse
        // ends the game.
        session.Run("weight 0", "wait 8", "call SkipCollapseButton.OnPressSkipCollapse", "wait 5");
        Assert.Equal(GameManager.State.End, Play.Game.state);
    }

    [Fact]
    public void ARegionsBeastBeyondItsSlotsSharesOneAndTheBattlePlaysToItsEnd()
    {
        var session = Play.StartBattle(false, "air", "sea");
        int weight = 0;
        // Air's creatures on Air's turns, Sea's on Sea's: the seventh Air beast finds every Air slot taken
        foreach (var block in new[] { 5, 3, 6, 4, 5, 3, 6, 4, 5, 3, 6, 4, 5 })
            session.Place(block, 200, weight += 200);
        var world = Play.Game.uiManager.uiWorld;
        // More Air beasts than Air slots, yet every beast has its UI beast and no two UI beasts
        // share a world position.
        Assert.True(Play.Game.beastModel.beasts.Count(b => b.element == BeastModel.Element.Air) > world.airSlots.Count);
        Assert.All(Play.Game.beastModel.beasts, b => Assert.NotNull(world.GetUIBeastForBeast(b)));
        Assert.Equal(world.beasts.Count, world.beasts.Select(b => b.transform.position).Distinct().Count());
        session.Run("weight 0", "wait 40");
        Assert.Equal(GameManager.State.End, Play.Game.state);
        Assert.Empty(Play.Exceptions());
    }

    [Fact]
    public void AMiraclePiecesStarsLeaveItsGuardiansScoreToItsBeasts()
    {
        var session = Play.StartBattle(false, "sea", "land");
        session.Place(1, 200, 200);
        session.Place(3, 200, 400);
        // Piece 11 at weight 100 starts a single miracle, which leaves Land's guardian showing a
        // score of 3.
        session.Place(11, 100, 500);
        Assert.Single(Play.Game.miracleManager.currentMiracles);
        Assert.Equal(3, Play.Game.uiManager.uiWorld.competitive.GetGuardian(BeastModel.Element.Land).displayScore);
        Assert.Empty(Play.Exceptions());
    }

    [Fact]
    public void TheTopScorersWinAndATieGoesToTheTieBreakPlayer()
    {
        Play.StartBattle(false);
        var air = Play.Game.playerManager.GetPlayerByRegion(BeastModel.Element.Air);
        var land = Play.Game.playerManager.GetPlayerByRegion(BeastModel.Element.Land);
        Play.Game.beastModel.AddBeastFromPiece(PieceManager.Piece.CreatureAir1, air);
        Play.Game.beastModel.AddBeastFromPiece(PieceManager.Piece.CreatureLand1, land);
        System.Collections.ObjectModel.ReadOnlyCollection<CompetitivePlayer> winners, losers;

        // With one beast each the scores tie, so both players win and no one loses.
        Play.Game.playerManager.GetWinnersAndLosers(out winners, out losers);
        Assert.Equal(new[] { air, land }, winners);
        Assert.Empty(losers);

        // Once a tie-break player is set, the tie goes to Land alone.
        Play.Game.playerManager.SetTieBreakPlayer(land);
        Play.Game.playerManager.GetWinnersAndLosers(out winners, out losers);
        Assert.Equal(new[] { land }, winners);
        Assert.Equal(new[] { air }, losers);

        // A second Air beast breaks the tie on score, so Air wins even though Land holds the
        // tie-break.
        Play.Game.beastModel.AddBeastFromPiece(PieceManager.Piece.CreatureAir2, air);
        Play.Game.playerManager.GetWinnersAndLosers(out winners, out losers);
        Assert.Equal(new[] { air }, winners);
    }

    [Fact]
    public void ALegendaryPieceNeedsItsRequirementsWhileTheyAreOn()
    {
        var session = Play.StartBattle(false);
        Assert.Equal(GameManager.LegendaryRequirements.RequirementsOn, Play.Game.persistenceManager.respectLegendaryRequirements);
        // Scanning legendary tag 22 before its requirements are met leaves the game in
        // GameBeforePiece, and the prompt records YogsLand as the scanned legendary.
        session.Run("tag 22 700", "wait 2");
        Assert.Equal(GameManager.State.GameBeforePiece, Play.Game.state);
        Assert.Equal(PieceManager.Piece.YogsLand, Play.Game.uiManager.uiWorld.competitive.uiCompetitiveSelmevoPrompt.ScannedLegendary.type);

        session.Place(5, 700, 700);
        session.Place(1, 700, 1400);
        // After one round the current player, Air again, has one beast, and the same scan is now
        // presented as a piece.
        Assert.Single(Play.Game.playerManager.currentPlayer.GetBeasts());
        session.Run("tag 22 700", "wait 2");
        Assert.Equal(GameManager.State.GamePiecePresented, Play.Game.state);
    }
}
