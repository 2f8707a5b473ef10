/*
 * Checks the remote configuration and the support ticket through the screens that use them. The
 * remote folder in the data supplies a configuration and a prompt image; copies made with DataWith
 * break one or the other to test failure handling. Opened links gather in Application.OpenedUrls
 * and sent mail in MailServer.Received, and since both keep accumulating, each test clears them
 * just before the step it measures.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The remote configuration and the support ticket, each against the player's local stand-in of its server.</summary>
public class ServiceTests
{
    /// <summary>
    /// Null when no prompt is active; SingleOrDefault throws if more than one is.
    /// </summary>
    static UIOutboundPrompt ShownPrompt() => Object.FindObjectsOfType<UIOutboundPrompt>().SingleOrDefault(p => p.gameObject.activeInHierarchy);

    [Fact]
    public void TheOutboundPromptShowsItsImageAtTheMainMenuAndOpensItsLinkBehindTheParentalLock()
    {
        var session = Play.AtMainMenu();
        session.Run("wait 2");
        Assert.Equal(1, ShownPrompt()._image.sprite.texture.width);
        Application.OpenedUrls.Clear();
        session.Run("call UIOutboundPrompt.OnButtonPressed");
        Assert.Equal(new[] { "https://example.com/more-beasts" }, Application.OpenedUrls);

        session.Run("call UISplash.OnPressShowAppSettings", "call UIAppSettings.OnClickParentalLock");
        // The same four keys are entered twice in settings before leaving, which must then put the
        // lock in front of the prompt's link.
        foreach (var key in new[] { 1, 2, 3, 4, 1, 2, 3, 4 }) session.Run("call UIParentalLock.OnKeyPressed " + key, "wait 0.5");
        session.Run("call UIParentalLock.Back", "call UIAppSettings.OnClickBack", "wait 2", "call UIOutboundPrompt.OnButtonPressed");
        // Pressing the prompt now stops at the parental lock, and no second link has been opened.
        Assert.Equal(GameManager.State.ParentalLock, Play.Game.state);
        Assert.Single(Application.OpenedUrls);
        // Entering the four keys once at the lock opens the link, bringing the count to two.
        foreach (var key in new[] { 1, 2, 3, 4 }) session.Run("call UIParentalLock.OnKeyPressed " + key);
        session.Run("wait 1");
        Assert.Equal(2, Application.OpenedUrls.Count);
    }

    [Fact]
    public void TheBattlesTutorialButtonOpensTheConfiguredTutorialLink()
    {
        var session = Play.AtMainMenu();
        session.Run("call UISplash.OnPressChangeMode", "wait 3");
        Application.OpenedUrls.Clear();
        session.Run("call UISplash.OnPressStartTutorial");
        Assert.Equal(new[] { "https://example.com/battles-tutorial" }, Application.OpenedUrls);
    }

    [Fact]
    public void AMalformedConfigurationIsReportedAndLeavesThePromptHidden()
    {
        var data = Play.DataWith();
        // The JSON is cut off with an object left open, so reading it must fail.
        File.WriteAllText(Path.Combine(data, "remote", "configuration.json"), "{\"version\": 1.0, \"config\": {");
        Play.AtMainMenu(dataFolder: data).Run("wait 2");
        // The failure surfaces only as a logged message; no prompt is shown.
        Assert.Contains(Debug.History, l => l.Contains("Failed to read remote configuration"));
        Assert.Null(ShownPrompt());
    }

    [Fact]
    public void APromptWhoseImageIsMissingStaysHiddenAndTheRestOfTheConfigurationApplies()
    {
        var data = Play.DataWith();
        // Only the image is removed, so the tutorial link from the same configuration must still
        // open.
        File.Delete(Path.Combine(data, "remote", "prompt.png"));
        var session = Play.AtMainMenu(dataFolder: data);
        session.Run("wait 2");
        Assert.Null(ShownPrompt());
        session.Run("call UISplash.OnPressChangeMode", "wait 3");
        Application.OpenedUrls.Clear();
        session.Run("call UISplash.OnPressStartTutorial");
        Assert.Equal(new[] { "https://example.com/battles-tutorial" }, Application.OpenedUrls);
    }

    [Fact]
    public void ReportingABugFromSettingsSendsTheTicketToTheMailService()
    {
        var session = Play.AtMainMenu();
        session.Run("call UISplash.OnPressShowAppSettings", "call UIAppSettings.OnClickReportBug", "wait 1");
        // Cleared after the ticket screen opens, so Single counts only the message sent by the
        // call below and fails on none or several.
        MailServer.Received.Clear();
        session.Run("call SupportTicket.SendSupportTicket");
        var message = MailServer.Received.Single();
        Assert.Equal("support@mail.example", message["to"]);
        Assert.Equal("Hello", message["subject"]);
    }
}
