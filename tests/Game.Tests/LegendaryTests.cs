/*
 * Plays miracle, resurrection, legendary and tutorial pieces in cooperative and battle sessions
 * and checks the results on Play.Game. Miracle tests read the one live miracle through OnlyMiracle
 * and use session.Seen to poll for a state up to a time limit. Shown events are checked with
 * Play.Shown or by counting Debug.History lines.
 */
using System.Linq;
using Player;
using UnityEngine;
using Xunit;

/// <summary>Miracles, resurrection, the tutorial's end and the legendary pieces.</summary>
public class LegendaryTests
{
    /// <summary>
    /// Assert.Single also fails the test when there are zero or several miracles, so every use
    /// checks there is exactly one.
    /// </summary>
    static Miracle OnlyMiracle => Assert.Single(Play.Game.miracleManager.currentMiracles);

    [Fact]
    public void AWeightMiraclePassesOnAPiecePlacedCleanlyAndFailsOnOneLiftedAndPlacedAgain()
    {
        var session = Play.StartCoop();
        session.Place(11, 100, 100);
        Assert.Equal(MiracleBehaviour.PlacedCleanly, OnlyMiracle.behaviour);
        // Placing the miracle piece scores 5.
        Assert.Equal(5, Play.Game.scoreManager.score);

        // No wait after the weight: Seen polls up to forty seconds while the piece settles, and
        // the pass lifts the score to 8.
        session.Run("tag 1 700", "wait 1", "weight 800");
        Assert.True(session.Seen(40, () => OnlyMiracle.state == Miracle.State.Passed));
        Assert.Equal(8, Play.Game.scoreManager.score);

        // The weight goes up, back down 0.8 seconds later and up again, a lift and re-place during
        // placement; the miracle is then gone and the score is just the sum of pops.
        session.Run("tag 5 300", "wait 1", "weight 1100", "wait 0.8", "weight 800", "wait 1", "weight 1100", "wait 40");
        Assert.Empty(Play.Game.miracleManager.currentMiracles);
        Assert.Equal(Play.Game.beastModel.beasts.Sum(b => b.pop), Play.Game.scoreManager.score);
    }

    [Fact]
    public void AMiracleAddedInATurnWithJealousyShowsItsStartingStarsThenTheJealousysWithNoDisplayError()
    {
        var session = Play.StartCoop();
        session.Place(3, 400, 400);
        session.Place(5, 300, 700);
        session.Place(24, 200, 900);
        session.Place(11, 200, 1100);
        Assert.True(Play.Shown("ApplyJealousyShowableEvent"));
        // The miracle holds more than it starts with after the jealousy's stars are added.
        Assert.True(OnlyMiracle.stored > Play.Game.miracleManager.miraclesStartWith);
        Assert.Empty(Play.Exceptions());
    }

    [Fact]
    public void ADistractionMiraclePassesWhenItsFullMoonsArePressedAndFailsWhenOneIsMissed()
    {
        var session = Play.StartCoop();
        session.Run("tag 9 100", "wait 1", "weight 100");
        // a tap on each full moon as it shows, while the miracle is played and the next piece placed
        void PressFullMoons(float seconds)
        {
            // Steps of a quarter second, so forty seconds is 160 steps.
            for (float t = 0; t < seconds; t += 0.25f)
            {
                // Presses only when a full moon shows that is not yet pressed, one press per step.
                if (Play.Game.miracleManager.currentMiracles.Any(m => m.fullMoon == true && !m.pressed)) session.Run("call UIMiracle.OnMoonPress");
                session.Run("wait 0.25");
            }
        }
        PressFullMoons(40);
        Assert.Equal(MiracleBehaviour.HitMoons, OnlyMiracle.behaviour);
        session.Run("tag 1 700", "wait 1", "weight 800");
        PressFullMoons(40);
        Assert.Equal(MiracleBehaviour.HitMoons, OnlyMiracle.behaviour);
        Assert.Equal(8, Play.Game.scoreManager.score);

        // With presses stopped the miracle fails within twenty seconds, and the next placement
        // removes it.
        Assert.True(session.Seen(20, () => OnlyMiracle.state == Miracle.State.Failed));
        session.Place(2, 700, 1500);
        Assert.Empty(Play.Game.miracleManager.currentMiracles);
    }

    [Fact]
    public void AHasteMiraclePassesWhenAPieceIsPlacedInTimeAndFailsWhenItsTicksRunOut()
    {
        var session = Play.StartCoop();
        session.Run("tag 10 100", "wait 1", "weight 100", "wait 5");
        Assert.Equal(MiracleBehaviour.FullTiming, OnlyMiracle.behaviour);
        Assert.Equal(Miracle.State.Live, OnlyMiracle.state);
        // The next piece is placed within the haste miracle's time, so it passes.
        session.Run("tag 1 700", "wait 1", "weight 800");
        Assert.True(session.Seen(10, () => OnlyMiracle.state == Miracle.State.Passed));

        // its twenty ticks, half a second each, run out before the next piece
        Assert.True(session.Seen(20, () => OnlyMiracle.state == Miracle.State.Failed));
    }

    [Fact]
    public void AnExtinctGhostCrabComesBackAsItsGhost()
    {
        var session = Play.StartCoop();
        session.Place(24, 300, 300);
        // beside the fabulous Hotbelly the crab is jealous and loses a pop each turn until it is extinct, and comes back
        session.Place(25, 300, 600);
        // weight += 300 inside the call gives totals 900, 1200 and 1500 for blocks 1 to 3.
        int weight = 600;
        foreach (var block in new[] { 1, 2, 3 })
            session.Place(block, 300, weight += 300);
        // The crab is down to pop 1; one more jealous turn makes it extinct.
        Assert.Equal(1, Play.Game.beastModel.beasts.Single(b => b.definition.uid == "Sea Crab").pop);
        session.Place(4, 300, weight += 300);
        Assert.DoesNotContain(Play.Game.beastModel.beasts, b => b.definition.uid == "Sea Crab");
        Assert.Contains(Play.Game.beastModel.beasts, b => b.definition.uid == "Sea Crab Dead" && !b.extinct);
    }

    [Fact]
    public void InABattleTheDistractionPieceResurrectsAnExtinctBeastAndTheTimingPieceRedistributes()
    {
        var session = Play.StartBattle(true);
        // The same draw-up as StartBattleWithCards, written inline with four cards.
        session.Run("wait 2", "card 115", "wait 3", "card 101", "wait 3", "card 102", "wait 3", "card 103", "wait 8");
        session.Place(5, 700, 700);
        session.Run("card 104", "wait 10");
        session.Place(1, 700, 1400);
        // Smite on Boulderback, confirmed by pressing the confirm button by name; thirty seconds
        // let it resolve.
        session.Run("card 105", "wait 10", "card 115", "wait 5", "call UIBeast(Boulderback).OnPointerDown", "wait 1", "call UICardAreaButton(_confirmButton).OnButtonDown", "wait 30");
        var boulderback = Play.Game.beastModel.beasts.Single(b => b.definition.uid == "Boulderback");
        Assert.True(boulderback.extinct);
        // Block 9 brings the extinct Boulderback back.
        session.Place(9, 100, 1500);
        Assert.True(Play.Shown("ApplyMiracleResurrectionShowableEvent"));
        Assert.False(Play.Game.beastModel.beasts.Single(b => b.definition.uid == "Boulderback").extinct);
        session.Run("card 106", "wait 10");
        session.Place(10, 100, 1600);
        Assert.True(Play.Shown("ApplyMiracleRedistributionShowableEvent"));
    }

    [Fact]
    public void InCoOpEachLegendaryPieceMakesItsBeast()
    {
        var session = Play.StartCoop();
        var beasts = new[] { "Sea Crab", "Hotbelly", "Anglerfish", "Chameleon", "Flamingo", "Fancy Prance", "Moby Brick" };
        // Blocks 24 to 30 match beasts[block - 24]; totals run 300 for block 24 up to 2100 for
        // block 30.
        for (int block = 24; block <= 30; block++)
        {
            session.Place(block, 300, 300 * (block - 23));
            Assert.Contains(Play.Game.beastModel.beasts, b => b.definition.uid == beasts[block - 24]);
        }
        Assert.Empty(Play.Exceptions());
    }

    [Fact]
    public void TheCursedCrossCursesTheBeastItMakesAndTheOmnibeastCyclesWhenABeastBecomesFabulous()
    {
        var session = Play.StartCoop();
        int weight = 0;
        // The running total grows by 300 with each placement.
        foreach (var block in new[] { 1, 2, 31 }) session.Place(block, 300, weight += 300);
        Assert.Contains(Play.Game.beastModel.beasts, b => b.identity.cursed && b.definition.uid == "Land Boulderback-Burrower");
        session.Place(23, 300, weight += 300);
        Assert.Single(Play.Game.beastModel.beasts, b => b.identity.omnibeast);
        // Block 15 three times makes a beast fabulous, which cycles the omnibeast.
        foreach (var block in new[] { 3, 15, 15, 15 }) session.Place(block, 300, weight += 300);
        Assert.Contains(Play.Game.beastModel.beasts, b => b.isFabulous);
        Assert.True(Play.Shown("CycleAndBoostOmnibeastShowableEvent"));
    }

    [Fact]
    public void InABattleFancyPrancesAndMobyBricksMinigamesEndAndHotbellyBreathesFireEachTurn()
    {
        var session = Play.StartBattle(false);
        session.Place(29, 300, 300);
        Assert.True(Play.Shown("CompleteFancypranceMinigameShowableEvent"));
        Assert.NotEqual(GameManager.State.LegendaryMinigame, Play.Game.state);
        session.Place(25, 300, 600);
        session.Place(5, 300, 900);
        session.Place(30, 300, 1200, 60);
        // The second minigame also completes and play returns to GameBeforePiece.
        Assert.True(Play.Shown("CompleteMobyBrickMinigameShowableEvent"));
        Assert.Equal(GameManager.State.GameBeforePiece, Play.Game.state);
        session.Place(6, 300, 1500);
        // At least two fireball events, one for each turn since Hotbelly was placed.
        Assert.True(Debug.History.Count(l => l == "ShowableEvent ApplyHotbellyFireballShowableEvent") >= 2);
        Assert.Empty(Play.Exceptions());
    }

    [Fact]
    public void TheTutorialsReplayAfterALostGameStartsANewTutorialGame()
    {
        var session = Play.Start();
        // Entering the world from the intro starts a tutorial game.
        session.Run("wait 13", "call UITutorialIntro.EnterWorld", "wait 5");
        Assert.True(Play.Game.cooperativeTutorialManager.inTutorial);
        session.Place(1, 700, 700);
        // An empty base for thirty seconds loses the tutorial game.
        session.Run("weight 0", "wait 30");
        Assert.Equal(CooperativeTutorialManager.TutorialState.TryAgain, Play.Game.cooperativeTutorialManager.state);
        session.Run("call UIPlayAgainForTutorialEnd.Replay", "wait 5");
        Assert.Equal(GameManager.State.GameBeforePiece, Play.Game.state);
        // The new tutorial game starts at turn 0 and is still a tutorial.
        Assert.Equal(0, Play.Game.turn);
        Assert.True(Play.Game.cooperativeTutorialManager.inTutorial);
    }
}
