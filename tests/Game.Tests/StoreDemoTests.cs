/*
 * Runs a store-demo build from its logo through its guided steps, its videos and its end screen,
 * then restarts it and leaves it idle. The global Version.storeDemoBuild flag has to be set before
 * Play.Start and is reset in finally, so a failing assertion cannot leave later tests in demo
 * mode. The name of the clip on the demo's video player marks which step the demo has reached.
 */
using Player;
using Xunit;

/// <summary>A store-demo build from its start to its end.</summary>
public class StoreDemoTests
{
    [Fact]
    public void TheDemoGuidesThroughItsStepsToItsTrailerAndStartsAgain()
    {
        Version.storeDemoBuild = true;
        try
        {
            var session = Play.Start();
            session.Run("wait 13");
            Assert.Equal(GameManager.State.StoreDemoStart, Play.Game.state);
            var demo = Play.Game.uiManager.storeDemoOverlay;
            Assert.True(demo.logoMenu.activeInHierarchy);
            session.Run("call UIStoreDemo.StartGame", "wait 1");
            Assert.Equal("IntroVideo", demo.vdoPlayer.clip.name);
            session.Run("wait 14");
            Assert.Equal(GameManager.State.GameBeforePiece, Play.Game.state);
            Assert.Equal("ScanWarthog", demo.vdoPlayer.clip.name);

            // a cross scanned first is the wrong piece
            session.Run("tag 8 100", "wait 1", "weight 100");
            // Seen watches for 40 seconds, since the failure text may show at any point during the
            // wrong placement.
            Assert.True(session.Seen(40, () => demo.textPanel.iris.IsVisible && demo.textPanel.text.text == Localizer.Value("menu.demo.CrossFailed")));
            int weight = 100;
            // The base weight grows by 100 before each placement: 200, 300, 400, 500 and then 600
            // for the five blocks.
            foreach (var block in new[] { 1, 4, 8, 20, 12 }) session.Place(block, 100, weight += 100);
            Assert.Equal("CollapseTower", demo.vdoPlayer.clip.name);

            session.Run("weight 0", "wait 30");
            Assert.Equal("AppleTrailerShort", demo.vdoPlayer.clip.name);
            session.Run("wait 20");
            Assert.Equal(GameManager.State.StoreDemoEnd, Play.Game.state);
            Assert.True(demo.btnVictory.activeSelf);

            // The weight is set to 0 before restarting, so the restarted demo begins on an empty
            // base.
            session.Run("weight 0", "call UIStoreDemo.RestartDemo", "wait 5");
            Assert.Equal(GameManager.State.GameBeforePiece, Play.Game.state);
            // left idle, it asks whether to go on; no goes back to the logo
            session.Run("wait 61");
            Assert.True(demo.continuePlayingPanel.iris.IsVisible);
            session.Run("call UIStoreDemo.ContinuePlayingNo", "wait 1");
            Assert.True(demo.logoMenu.activeInHierarchy);
            Assert.Empty(Play.Exceptions());
        }
        finally
        {
            Version.storeDemoBuild = false;
        }
    }
}
