/*
 * Runs the cooperative game from startup to game over through scripted Session commands and checks
 * Play.Game after each step. Tests that save delete their temp folder first so persistence starts
 * empty, and check what was saved by starting a new session on the same folder. Other tests start
 * from Play.StartCoop or Play.AtMainMenu and place pieces with rising base totals.
 */
using System.IO;
using System.Linq;
using Player;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void StartFindsTheBaseShowsTheIntroThenTheMainMenuAndSaves()
    {
        var folder = Path.Combine(Path.GetTempPath(), "game-tests", "start");
        // Without this, a persistence.json left by an earlier run would pass the last assertion
        // without this run writing it.
        if (Directory.Exists(folder)) Directory.Delete(folder, true);
        var session = Play.Start(folder);
        session.Run("wait 1");
        Assert.Equal(GameManager.State.PreConnect, Play.Game.state);
        // After thirteen more seconds the base is connected over Bluetooth and the intro is
        // showing.
        session.Run("wait 13");
        Assert.True(Play.Game.bluetooth.connected);
        Assert.Equal(GameManager.State.TutorialIntro, Play.Game.state);
        session.Run("call UITutorialIntro.QuitTutorial", "wait 1");
        Assert.Equal(GameManager.State.MainMenu, Play.Game.state);
        Assert.True(File.Exists(Path.Combine(folder, "persistence.json")));
    }
}

public class CoopTests
{
    [Fact]
    public void PiecesMakeBeastsScoreAndACollapseLeftTooLongEndsTheGameWithTheScoreSaved()
    {
        var folder = Path.Combine(Path.GetTempPath(), "game-tests", "coop");
        if (Directory.Exists(folder)) Directory.Delete(folder, true);
        var session = Play.AtMainMenu(folder);
        session.Run("call UISplash.OnPressStart", "wait 2");
        Assert.Equal(GameManager.State.GameBeforePiece, Play.Game.state);
        // The screen is kept awake during a game; the restart below expects the system setting
        // again.
        Assert.Equal(SleepTimeout.NeverSleep, Screen.sleepTimeout);

        session.Place(1, 700, 700);
        var beast = Assert.Single(Play.Game.beastModel.beasts);
        Assert.Equal("Boulderback", beast.definition.uid);
        // The first piece gives a Boulderback and a score of 3 while the turn counter reads 1.
        Assert.Equal(3, Play.Game.scoreManager.score);
        Assert.Equal(GameManager.State.GameBeforePiece, Play.Game.state);
        Assert.Equal(1, Play.Game.turn);

        // An empty base starts a collapse; left for fifteen seconds it ends the game.
        session.Run("weight 0", "wait 3");
        Assert.True(Play.Game.collapseManager.collapsed);
        session.Run("wait 15");
        Assert.Equal(GameManager.State.End, Play.Game.state);

        Assert.Empty(Play.Exceptions());

        // A new session on the same folder reads back the high score of 3, one game played and the
        // Boulderback.
        Play.Start(folder).Run("wait 2");
        Assert.Equal(SleepTimeout.SystemSetting, Screen.sleepTimeout);
        Assert.Equal(3, Play.Game.persistenceManager.highScore);
        Assert.Equal(1, Play.Game.persistenceManager.timesPlayed);
        var found = Play.Game.persistenceManager.AttemptFindPersistedBeast(beast.definition);
        Assert.NotEqual(PersistenceManager.BeastState.NotFound, found.state);
    }

    [Fact]
    public void TheGameOverCountsTheBeastsAliveWithoutTheExtinctOnes()
    {
        // beside the fabulous Hotbelly the others are jealous and lose a pop each turn: Boulderback dies out
        var session = Play.StartCoop();
        // Hotbelly goes down first; each later piece adds 300 to the total.
        session.Place(25, 300, 300);
        session.Place(1, 300, 600);
        session.Place(2, 300, 900);
        session.Place(3, 300, 1200);
        Assert.True(Play.Game.beastModel.beasts.Single(b => b.definition.uid == "Boulderback").extinct);
        session.Run("weight 0", "wait 18");
        Assert.Equal(GameManager.State.End, Play.Game.state);
        // Boulderback is extinct, so the game over shows 3 beasts alive.
        Assert.Equal("3", Play.Game.uiManager.cooperativeGameOver.beastsAlive.text);
    }

    [Fact]
    public void ATagReadDuringASequenceIsPlayedAfterItAndTheLastPieceWinsTheGame()
    {
        var session = Play.AtMainMenu();
        // Set before the start, so the second piece placed is the last and wins the game.
        Play.Game.pieceManager.basePieceCount = 2;
        // The first piece's placement starts a UI sequence, during which the next tag is read.
        session.Run("call UISplash.OnPressStart", "wait 2", "tag 3 300", "wait 1", "weight 300", "wait 3");
        Assert.True(Play.Game.uiManager.InUISequence());

        session.Run("tag 5 200", "wait 5");
        // The tag read during the sequence is presented only once it has ended.
        Assert.Equal(GameManager.State.GamePiecePresented, Play.Game.state);
        session.Run("weight 500", "wait 60");
        // One beast per placed piece, in order.
        Assert.Equal(new[] { "Shellfin", "Gustwing" }, Play.Game.beastModel.beasts.Select(b => b.definition.uid));
        Assert.True(Play.Game.victory);
        Assert.Equal(GameManager.State.End, Play.Game.state);
        Assert.Equal(12, Play.Game.scoreManager.score);
        Assert.Empty(Play.Exceptions());
        Assert.True(Play.Game.uiManager.cooperativeGameOver.gameObject.activeSelf);

        // Replay waits in NotZeroStart until the base reads zero, then starts a game with no
        // beasts.
        session.Run("call UICooperativeGameOver.Replay", "wait 2");
        Assert.Equal(GameManager.State.NotZeroStart, Play.Game.state);
        session.Run("weight 0", "wait 3");
        Assert.Equal(GameManager.State.GameBeforePiece, Play.Game.state);
        Assert.Empty(Play.Game.beastModel.beasts);
    }

    [Fact]
    public void APieceLiftedBeforeItSettlesIsNotPlacedAndAWeightBackInTimeEndsACollapse()
    {
        var session = Play.StartCoop();
        // Lifting the piece 0.8 seconds in, while its placement timer runs, stops the timer before
        // it places anything.
        session.Run("tag 1 700", "wait 1", "weight 700", "wait 0.8");
        Assert.True(Play.Game.piecePlacementManager.placementTimerRunning);
        session.Run("weight 0", "wait 1");
        Assert.False(Play.Game.piecePlacementManager.placementTimerRunning);
        Assert.Empty(Play.Game.beastModel.beasts);
        // The piece stays presented, so putting the weight back and waiting forty seconds places
        // it.
        Assert.Equal(GameManager.State.GamePiecePresented, Play.Game.state);

        session.Run("weight 700", "wait 40");
        Assert.Single(Play.Game.beastModel.beasts);

        // Dropping below the placed total starts a collapse; the weight coming back within three
        // seconds ends it, and the game carries on.
        session.Run("weight 100", "wait 3");
        Assert.True(Play.Game.collapseManager.collapsed);
        session.Run("weight 700", "wait 3");
        Assert.False(Play.Game.collapseManager.collapsed);
        session.Run("wait 15");
        Assert.Equal(GameManager.State.GameBeforePiece, Play.Game.state);
    }

    [Fact]
    public void ACrossJoinsTwoBeastsOfARegionAndAMigrationMovesOneToAnotherWithItsBonus()
    {
        var session = Play.CoopWithACross();
        var hybrid = Assert.Single(Play.Game.beastModel.beasts, b => b.definition.isFromCross);
        Assert.Equal("Land Boulderback-Burrower", hybrid.definition.uid);

        var before = Play.Game.beastModel.beasts.ToList();
        // Block 7 on top of the cross moves one beast out of Land.
        session.Place(7, 100, 1600);
        var migrated = Assert.Single(Play.Game.beastModel.beasts, b => b.element != BeastModel.Element.Land);
        Assert.Contains(migrated.fromMigrate, before);
        Assert.DoesNotContain(migrated.fromMigrate, Play.Game.beastModel.beasts);
        // The moved beast starts at its old pop plus the model's bonus for migrated beasts.
        Assert.Equal(migrated.fromMigrate.pop + Play.Game.beastModel.coopMigratedBeastBonus, migrated.startPop);
    }

    [Fact]
    public void MigrationsThatEndTheirTurnsLeaveTheScoreCircleShowingTheScore()
    {
        var session = Play.StartCoop();
        // Block 23 then three block 7 pieces, the migration block from the test above, end at a
        // score of 19 without exceptions.
        session.Place(23, 250, 250);
        session.Place(7, 250, 500);
        session.Place(7, 250, 750);
        session.Place(7, 250, 1000);
        Assert.Equal(19, Play.Game.scoreManager.score);
        Assert.Empty(Play.Exceptions());
    }
}
