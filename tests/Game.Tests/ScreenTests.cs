/*
 * Checks the menus and screens by driving the player to them with the Play helpers and reading the
 * scene objects' active flags, texts and states. Each test opens its own session, and Play.Start
 * gives it a new persistent folder, so every test begins as a first run with the intro, which
 * AtMainMenu quits. Tests that cross into a game end it with a base weight of 0 and return to the
 * main menu before inspecting a screen. Most of them finish by requiring that no exception was
 * logged since the start.
 */
using System.Linq;
using Player;
using UnityEngine;
using Xunit;

/// <summary>The menus and screens around the game, as their scenes hold them.</summary>
public class ScreenTests
{
    [Fact]
    public void AFirstRunShowsOneQuestionPanelAndReachesTheMainMenuWithoutAnException()
    {
        // Play.Start is used instead of AtMainMenu so the pre-connect panel can be inspected
        // before the intro runs.
        var session = Play.Start();
        session.Run("wait 1");
        var preConnect = Play.Game.uiManager.uiPreConnect;
        Assert.True(preConnect.doHavePlatform.activeSelf);
        Assert.False(preConnect.doHavePlatformHasConnected.activeSelf);
        Assert.False(preConnect.troubleshootingGO.activeSelf);
        // The troubleshooting component and the troubleshootingGO field must refer to the same
        // scene object, or toggling one would not show the other.
        Assert.Same(preConnect.troubleshooting.gameObject, preConnect.troubleshootingGO);
        // Together with the earlier one-second wait, this adds up to the 13 seconds AtMainMenu
        // waits before quitting the intro.
        session.Run("wait 12", "call UITutorialIntro.QuitTutorial", "wait 1");
        Assert.Equal(GameManager.State.MainMenu, Play.Game.state);
        Assert.Empty(Play.Exceptions());
    }

    [Fact]
    public void TheBestiaryListsTheBeastsMadeShowsACrossWithItsAncestorsAndClearsTheNewBadge()
    {
        // A co-op game ending with a crossed beast; the badge on the bestiary button must then
        // count that one new beast.
        var session = Play.CoopWithACross();
        session.Run("weight 0", "wait 20", "call UICooperativeGameOver.MainMenu", "wait 2");
        var badge = Object.FindObjectOfType<UIBestiaryButtonWithBadge>();
        Assert.True(badge.badge.activeSelf);
        Assert.Equal("1", badge.badgeNumber.text);

        session.Run("call UISplash.OnPressShowBestiary", "wait 5");
        var bestiary = Play.Game.uiManager.bestiary;
        // Collects each listed button's beast uid, so both the cross and one of its ancestors can
        // be checked as present.
        var items = bestiary.listContainer.GetComponentsInChildren<UIBestiaryButton>().Select(b => b.beast.beastDefinition.uid).ToList();
        Assert.Contains("Land Boulderback-Burrower", items);
        Assert.Contains("Boulderback", items);

        // Single fails if the cross is listed twice or not at all; its button is then clicked
        // through its game object name.
        var hybrid = bestiary.listContainer.GetComponentsInChildren<UIBestiaryButton>().Single(b => b.beast.beastDefinition.uid == "Land Boulderback-Burrower");
        session.Run("call UIBestiaryButton(" + hybrid.gameObject.name + ").OnClick", "wait 3");
        Assert.Equal(UIBestiaryManager.State.BeastDetail, bestiary.state);
        Assert.True(bestiary.detailGO.activeSelf);
        // Only active ancestor buttons count, and they must appear in this order: Boulderback,
        // then Burrower.
        Assert.Equal(new[] { "Boulderback", "Burrower" }, bestiary.detail.ancestorButtons.Where(a => a.gameObject.activeSelf).Select(a => a.beast.beastDefinition.uid));

        // The first back returns to the list and the second to the main menu, after which the
        // visit must have cleared the badge.
        session.Run("call UIBestiaryManager.OnClickBack", "wait 3");
        Assert.Equal(UIBestiaryManager.State.BeastList, bestiary.state);
        Assert.True(bestiary.list.activeSelf);
        session.Run("call UIBestiaryManager.OnClickBack", "wait 2");
        Assert.Equal(GameManager.State.MainMenu, Play.Game.state);
        Assert.False(badge.badge.activeSelf);
        Assert.Empty(Play.Exceptions());
    }

    [Fact]
    public void EachGuardianOnTheSelectScreenShowsItsOwnBioAndItsOwnReplyWhenChosen()
    {
        var session = Play.AtMainMenu();
        session.Run("call UISplash.OnPressChangeMode", "wait 4", "call UISplash.OnPressStart", "wait 3");
        var select = Play.Game.uiManager.guardianSelect;
        // Each kind and region has two localized variants numbered 1 and 2, and either may be
        // shown; for kind "bio" and region "sea" this looks up menu.guardianSelect.bio.sea.1 and
        // menu.guardianSelect.bio.sea.2.
        string[] Texts(string kind, string region) => new[] { 1, 2 }.Select(n => Localizer.Value("menu.guardianSelect." + kind + "." + region + "." + n)).ToArray();
        // Pairs each toggle with its region so the bio is checked before the click and the reply
        // in its speech bubble after it.
        foreach (var (toggle, region) in new[] { (select._airToggle, "air"), (select._landToggle, "land"), (select._seaToggle, "sea") })
        {
            Assert.Contains(toggle._flavourText.text, Texts("bio", region));
            session.Run("call UIGuardianToggle(" + toggle.name + ").OnClick", "wait 1");
            Assert.Contains(toggle._guardianRig.GetComponentInChildren<UIGuardianTopSpeechBubble>()._text.text, Texts("response", region));
        }
    }

    [Fact]
    public void TheRulesReferenceShowsAScannedPieceAndTheRulesPageAndClosesBackToTheGame()
    {
        // Card requirements are turned off for this battle.
        var session = Play.StartBattle(false);
        var reference = Object.FindObjectOfType<UIRulesReference>();
        session.Run("call UIRulesReference.OnSelmevoButtonPressed", "wait 2");
        Assert.Equal(GameManager.State.RulesReference, Play.Game.state);
        Assert.True(reference._scanArtefactPage.activeSelf);

        // Scanning while the rules reference is open only identifies the piece: the tag must show
        // CreatureLand1's name and create no beast.
        session.Run("tag 1 700", "wait 2");
        Assert.True(reference._artefactScannedPage.activeSelf);
        Assert.Equal(PieceManager.Piece.CreatureLand1.GetName(), reference._artefactNameText.text);
        Assert.Empty(Play.Game.beastModel.beasts);

        session.Run("call UIRulesReference.OnShowRulesButtonPressed", "wait 3");
        Assert.True(reference._rulesPage.gameObject.activeSelf);
        // Closing the rules must return the game to GameBeforePiece, the state it had before the
        // reference opened.
        session.Run("call UIRulesReference.OnCloseRulesButtonPressed", "wait 2");
        Assert.False(reference._rulesPage.gameObject.activeSelf);
        Assert.Equal(GameManager.State.GameBeforePiece, Play.Game.state);
        Assert.Empty(Play.Exceptions());
    }

    [Fact]
    public void SettingsShowTheBatteryLevelUnregisterAnAddOnAndReportABugWithAWayBack()
    {
        var session = Play.AtMainMenu();
        // The battery level is set before the game so the settings screen shows it as "42%".
        session.Run("battery 42", "call UISplash.OnPressStart", "wait 2");
        // Block 22 is placed in a co-op game first, giving settings an add-on to unregister, as
        // the button's active state below requires.
        session.Place(22, 700, 700);
        session.Run("weight 0", "wait 20", "call UICooperativeGameOver.MainMenu", "wait 2", "call UISplash.OnPressShowAppSettings", "wait 1");
        Assert.Equal("42%", Object.FindObjectOfType<UISettingsMenuBatteryLevel>().percentage.text);
        var settings = Play.Game.uiManager.appSettings;
        Assert.True(settings.unregisterAddonsButton.activeSelf);

        session.Run("call UIAppSettings.OnClickUnregisterAddons");
        Assert.False(settings.unregisterAddonsButton.activeSelf);
        // Unregistering hides the button and also removes YogsLand from the pieces seen.
        Assert.DoesNotContain(PieceManager.Piece.YogsLand, Play.Game.persistenceManager.piecesSeen);

        session.Run("call UIAppSettings.OnClickReportBug", "wait 1");
        Assert.Equal(GameManager.State.SendTicket, Play.Game.state);
        // Only the first of the ticket screen's four pages is active when it opens.
        Assert.Equal(new[] { true, false, false, false }, Play.Game.uiManager.sendTicket.pages.Select(p => p.activeSelf));
        // Back from the ticket screen returns to settings, where it was opened, not to the main
        // menu.
        session.Run("call UISendTicket.OnClickBack", "wait 1");
        Assert.Equal(GameManager.State.AppSettings, Play.Game.state);
    }
}
