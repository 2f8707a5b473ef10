/*
 * Checks the battle guardians' attacks, developer aids switched on through extra settings.json
 * values, and error buttons reaching the crash reporter's log. The battle is played with card
 * commands given by number, and Seen polls for an attack's playing flag within a window. Settings
 * are added to a copy of the data made by DataWith and take effect for the session started on it.
 */
using System.Linq;
using Player;
using UnityEngine;
using Xunit;

/// <summary>The world's and the battles' objects that the scenes hold, and the developer aids.</summary>
public class WorldTests
{
    [Fact]
    public void EachGuardianSmitesWithItsOwnRegionsAttack()
    {
        var session = Play.StartBattle(true, "land", "sea");
        // A run of card commands, each given seconds to resolve, comes before the attack
        // components are checked.
        session.Run("wait 2", "card 109", "wait 3", "card 102", "wait 3", "card 115", "wait 3", "card 103", "wait 8");
        var competitive = Play.Game.uiManager.uiWorld.competitive;
        Assert.IsType<UIGuardianAttackLand>(competitive.landGuardian.attack);
        // Assert.IsType returns the attack typed as sea, so its isPlaying flag can be polled
        // below.
        var sea = Assert.IsType<UIGuardianAttackSea>(competitive.seaGuardian.attack);

        // Land plays Thank You Kindly on nothing, leaving room in its hand of three, and places Boulderback; Sea smites it with its jet and places Shellfin
        session.Run("card 109", "wait 5");
        session.Confirm();
        session.Place(1, 700, 700);
        // The target is chosen by pressing the beast by object name, and the confirm button is
        // pressed directly instead of through Confirm, so Seen can watch the attack instead of
        // waiting 34 seconds.
        session.Run("card 104", "wait 10", "card 115", "wait 5", "call UIBeast(Boulderback).OnPointerDown", "wait 1", "call UICardAreaButton(_confirmButton).OnButtonDown");
        Assert.True(session.Seen(30, () => sea.isPlaying));
        // Single also requires that only one beast exists at this point.
        Assert.True(Play.Game.beastModel.beasts.Single().extinct);
        session.Place(3, 700, 1400);
        session.Run("card 105", "wait 10");
        // Land places Burrower and draws Smite back; Sea places Inkjelly; Land's boulders take Shellfin
        session.Place(2, 700, 2100);
        session.Run("card 115", "wait 10");
        session.Place(4, 700, 2800);
        session.Run("card 106", "wait 10", "card 115", "wait 5", "call UIBeast(Shellfin).OnPointerDown", "wait 1", "call UICardAreaButton(_confirmButton).OnButtonDown");
        var land = (UIGuardianAttackLand)competitive.landGuardian.attack;
        // The land attack counts as seen only while it plays with all of its boulders spawned.
        Assert.True(session.Seen(30, () => land._isPlaying && land._boulders.Count == land._numBoulders));
        Assert.True(Play.Game.beastModel.beasts.Single(b => b.definition.uid == "Shellfin").extinct);
    }

    [Fact]
    public void DeveloperAidsTurnedOnInTheDataPlayPiecesSpeedTheClockAndDraw()
    {
        // DataWith appends both keys to settings.json, turning on automatic placing and a time
        // scale of 2.
        var session = Play.AtMainMenu(null, Play.DataWith("\"MonkeyTester.placePieces\": true, \"TimeMachine.timeScale\": 2"));
        float start = Time.time, unscaled = Time.unscaledTime;
        session.Run("wait 20");
        Assert.NotEmpty(Play.Game.beastModel.beasts);
        // The 1.9 factor leaves slack under an exact doubling: 20 unscaled seconds must give more
        // than 38 scaled ones.
        Assert.True(Time.time - start > 1.9f * (Time.unscaledTime - unscaled));
        var screen = Session.Show();
        Assert.Contains("gui: 33.3 ms (30 fps)", screen);
        // Besides the expected 30 fps reading, the screen must hold a second "gui: " reading.
        Assert.Contains("gui: ", screen.Replace("gui: 33.3 ms (30 fps)", ""));
    }

    [Fact]
    public void EachErrorButtonsErrorReachesTheCrashReporter()
    {
        // Error forcing enabled in settings makes the error buttons active.
        var session = Play.AtMainMenu(null, Play.DataWith("\"GameManager.enableErrorForcing\": true"));
        Assert.True(Play.Game.uiManager.errorButtons.activeInHierarchy);
        Fabric.Crashlytics.Crashlytics.Logged.Clear();
        // Execute is used instead of Run, so the check for a command that can't be carried out is
        // skipped for these buttons.
        session.Execute("call UISplash.OnPressThrowException");
        Assert.Contains(Fabric.Crashlytics.Crashlytics.Logged, l => l.Contains("Test exception thrown"));
        session.Execute("call UISplash.OnPressThrowAndCatchException");
        // The exception that is thrown and caught must not reach the log.
        Assert.DoesNotContain(Fabric.Crashlytics.Crashlytics.Logged, l => l.Contains("not logged"));
        session.Execute("call UISplash.OnPressLogError");
        session.Execute("call UISplash.OnPressLogException");
        Assert.Contains("Test error", Fabric.Crashlytics.Crashlytics.Logged);
        Assert.Contains(Fabric.Crashlytics.Crashlytics.Logged, l => l.Contains("Text exception thrown and caught"));
        session.Execute("call UISplash.OnPressCrash");
        Assert.Contains("Crash()", Fabric.Crashlytics.Crashlytics.Logged);
    }
}
