/*
 * Each test starts a game through Play, feeds a session scripted lines such as base away, base
 * back, bluetooth off, battery, weight, tag, call and wait, and then checks the state held on
 * Play.Game and its managers. The lines run in the order given, so each assertion sees the state
 * left by everything run before it. The session's Base also exposes the simulated base's own
 * values, such as its firmware revision. Some tests go on after a first outcome and set up a
 * second case on top of the state the first left behind.
 */
using System.Linq;
using Player;
using UnityEngine;
using Xunit;

/// <summary>The base away and back, a start without it, Bluetooth off, its battery, DIY tags and the firmware update.</summary>
public class BaseTests
{
    [Fact]
    public void TheBaseAwayShowsTheDisconnectOverlayAndBackItReconnectsAndTheGameGoesOn()
    {
        var session = Play.StartCoop();
        // A beast is placed before the base goes away; after reconnecting, a second placement
        // brings the count to two, which shows play went on with the earlier beast kept.
        session.Place(1, 700, 700);
        session.Run("base away", "wait 2");
        Assert.True(Play.Game.platformDisconnected);
        Assert.False(Play.Game.bluetooth.connected);

        session.Run("base back", "wait 5");
        Assert.True(Play.Game.bluetooth.connected);
        Assert.False(Play.Game.platformDisconnected);
        session.Place(2, 700, 1400);
        Assert.Equal(2, Play.Game.beastModel.beasts.Count);
    }

    [Fact]
    public void WithNoBaseTheTroubleshootingStepsLeadToATicketAndTheBaseBackStartsTheGame()
    {
        var session = Play.Start();
        // Without a base the game is still in PreConnect after the wait, with no connection.
        session.Run("base away", "wait 13");
        Assert.Equal(GameManager.State.PreConnect, Play.Game.state);
        Assert.False(Play.Game.bluetooth.connected);
        var preConnect = Play.Game.uiManager.uiPreConnect;
        // Pressing for no platform opens the slides; going back and choosing troubleshooting then
        // lands on its first page, PlatformSwitchedOn.
        session.Run("call UIPreConnect.OnPressNoPlatform");
        Assert.True(preConnect.slides.activeSelf);
        session.Run("call UIPreConnect.OnPressBackToDoHavePlatform", "call UIPreConnect.OnPressTroubleshootPlatform", "wait 1");
        var troubleshooting = preConnect.troubleshooting;
        Assert.Equal(UITroubleshooting.Page.PlatformSwitchedOn, troubleshooting.page);
        // The pages advance one answer at a time: switched on leads to PlatformLEDOn, LEDs off
        // leads to PlatformBatteriesReplaced, and replacing the batteries and switching the
        // platform on again still fails, which sets the game to SendTicket.
        session.Run("call UITroubleshooting.OnClickTurnedPlatformOn");
        Assert.Equal(UITroubleshooting.Page.PlatformLEDOn, troubleshooting.page);
        session.Run("call UITroubleshooting.OnClickLEDsOff");
        Assert.Equal(UITroubleshooting.Page.PlatformBatteriesReplaced, troubleshooting.page);
        session.Run("call UITroubleshooting.OnClickReplacedBatteries", "call UITroubleshooting.OnClickTurnedPlatformOn", "wait 1");
        Assert.Equal(GameManager.State.SendTicket, Play.Game.state);

        // Even from SendTicket, the base coming back connects and the game moves on to
        // TutorialIntro.
        session.Run("base back", "wait 5");
        Assert.True(Play.Game.bluetooth.connected);
        Assert.Equal(GameManager.State.TutorialIntro, Play.Game.state);
    }

    [Fact]
    public void BluetoothSwitchedOnMovesTroubleshootingOnAndConnects()
    {
        var session = Play.Start();
        // With bluetooth off, troubleshooting opens on BluetoothOn rather than PlatformSwitchedOn;
        // switching it on moves to the platform page, and the later wait 12 gives the connection
        // time to complete.
        session.Run("bluetooth off", "wait 2", "call UIPreConnect.OnPressTroubleshootPlatform", "wait 1");
        var troubleshooting = Play.Game.uiManager.uiPreConnect.troubleshooting;
        Assert.Equal(UITroubleshooting.Page.BluetoothOn, troubleshooting.page);
        session.Run("bluetooth on", "wait 1");
        Assert.Equal(UITroubleshooting.Page.PlatformSwitchedOn, troubleshooting.page);
        session.Run("wait 12");
        Assert.True(Play.Game.bluetooth.connected);
        Assert.Equal(GameManager.State.TutorialIntro, Play.Game.state);
    }

    [Fact]
    public void AVeryLowBatteryIsReportedAsSuchAndShowsItsWarning()
    {
        var session = Play.AtMainMenu();
        // Level 8 is not reported as very low and level 3 is, so the very-low threshold lies
        // between them.
        session.Run("battery 8", "wait 1");
        Assert.False(Play.Game.bluetooth.batteryLevelVeryLow);
        session.Run("battery 3", "wait 1");
        Assert.True(Play.Game.bluetooth.batteryLevelVeryLow);
        Assert.True(Object.FindObjectOfType<UIBatteryLevel>().trickle.gameObject.activeSelf);
    }

    [Fact]
    public void ATagWrittenInDIYModeIsReadBackAsItsPieceAndUnlocksDIYWhereItWasNot()
    {
        var session = Play.AtMainMenu();
        session.Run("call UISplash.OnPressShowAppSettings", "call UIAppSettings.OnClickParentalLock");
        // The keys 8, 7, 5, 3 entered on the parental lock are what sets diyUnlocked.
        foreach (var key in new[] { 8, 7, 5, 3 }) session.Run("call UIParentalLock.OnKeyPressed " + key);
        Assert.True(Play.Game.persistenceManager.diyUnlocked);

        session.Run("wait 1", "call UIParentalLock.Back", "call UIAppSettings.OnClickDIYMode", "wait 1");
        Assert.Equal(GameManager.State.DIYMode, Play.Game.state);
        // With 650 on the base and CreatureLand1 chosen as the artefact, tag 40 is scanned in DIY
        // mode; once data is cleared, that tag must read back as Boulderback with weight 650.
        session.Run("weight 650", "wait 2", "call UIDIYMode.OnClickArtefact CreatureLand1", "wait 1", "tag 40 0", "wait 1", "weight 0", "wait 2");

        // with the saved data cleared, the written tag unlocks DIY mode again and plays as its piece
        session.Run("call UIDIYMode.OnClickBack", "call UIAppSettings.OnClickClearData", "call UIAppSettings.OnClickClearDataConfirm");
        Assert.False(Play.Game.persistenceManager.diyUnlocked);
        session.Run("call UIAppSettings.OnClickBack", "wait 2", "call UISplash.OnPressStart", "wait 2");
        // After clearing data, placing the written piece on its own sets diyUnlocked again and
        // shows the unlocked notice.
        session.Place(1, 0, 650);
        Assert.True(Play.Game.persistenceManager.diyUnlocked);
        Assert.True(Play.Game.uiManager.diyModeUnlocked.activeSelf);
        Assert.Equal("Boulderback", Play.Game.beastModel.beasts.Single().definition.uid);
        Assert.Equal(650, Play.Game.pieceManager.LastPiecePlaced().weight);
    }

    [Fact]
    public void TheFirmwareUpdateRunsToItsEndAndTheGameReconnectsWhileAMismatchedImageFailsValidation()
    {
        var session = Play.AtMainMenu();
        // A full update within the 30 waits leaves the base at revision 2.0 and logs the reboot;
        // cycling the base afterwards shows the connection still behaves normally.
        session.Run("call BluetoothManagerBoth.StartDFU", "wait 30");
        Assert.Equal("2.0", session.Base.FirmwareRevision);
        Assert.Contains("should be rebooting with correct firmware", GameManager.bluetoothLogger.GetCurrentLogDecriptionsOnly());
        Assert.True(Play.Game.bluetooth.connected);
        session.Run("base away", "wait 2");
        Assert.True(Play.Game.platformDisconnected);
        session.Run("base back", "wait 5");

        var bluetooth = (BluetoothManagerBoth)Play.Game.bluetooth;
        // The same image with its bytes reversed fails validation: the log reports invalid
        // firmware and the game is left without a connection.
        bluetooth.firmwareData = new TextAsset(bluetooth.firmwareData.bytes.Reverse().ToArray());
        session.Run("call BluetoothManagerBoth.StartDFU", "wait 30");
        Assert.Contains("sent firmware invalid", GameManager.bluetoothLogger.GetCurrentLogDecriptionsOnly());
        Assert.False(Play.Game.bluetooth.connected);
    }
}
