/*
 * Drives the player on two TV devices with key presses and touchpad swipes, checking where the UI
 * navigation selection lands and which game state follows. PlayToGameOver is the route both
 * devices share: it takes each device's input commands as strings and plays from the main menu
 * through a two-beast game to the game-over screen, and the tests carry on from the session it
 * returns. Selected and SelectedBeast read the navigation singletons, so their answers only
 * reflect a step once Run has let the player advance past it.
 */
using UINavigation;
using Xunit;

/// <summary>TV runs: a Fire TV remote's keys and an Apple TV remote's touchpad and buttons, through the player.</summary>
public class RemoteTests
{
    /// <summary>
    /// Gives null rather than throwing when nothing is selected, so assertions can compare the name
    /// directly.
    /// </summary>
    static string Selected() => UINavigationManager.Instance.CurrenlySelectedElement?.name;

    /// <summary>
    /// Null whenever beast selection is off, which is how the helper detects that selection has
    /// ended.
    /// </summary>
    static UIBeast SelectedBeast() => InGameBeastNavigation.Instance.IsSelecting ? InGameBeastNavigation.Instance.CurrentlySelectedBeast : null;

    /// <summary>From the main menu on that TV: moves the selection away from start and back (checking where it went),
    /// starts a game, places two beasts, selects one and moves to the other, and lets the tower fall to game over.</summary>
    static Player.Session PlayToGameOver(string device, string away, string awayTo, string back, string start, string select, string move)
    {
        var session = Play.AtMainMenu(device: device);
        // The single away command must move the selection off the start button to the element
        // named by awayTo.
        session.Run("wait 1", away);
        Assert.Equal(awayTo, Selected());
        // The back command returns the selection to start, so the start command launches the game;
        // three seconds let it reach GameBeforePiece.
        session.Run(back, start, "wait 3");
        Assert.Equal(GameManager.State.GameBeforePiece, Play.Game.state);
        // Two placements with base weights 700 then 1400, each given Place's default 40 seconds to
        // settle, leave two beasts to select between.
        session.Place(1, 700, 700);
        session.Place(3, 700, 1400);
        session.Run(select);
        var first = SelectedBeast();
        session.Run(move);
        // The first beast is read before the move command and checked after it, so the move must
        // change the selection to a different beast.
        Assert.NotNull(first);
        Assert.NotEqual(first, SelectedBeast());
        // After five idle seconds the beast selection is expected to drop.
        session.Run("wait 5");
        Assert.Null(SelectedBeast());
        // A base weight of 0 with 20 seconds is how these tests bring the game to its end, where
        // the selection must rest on the play-again button.
        session.Run("weight 0", "wait 20");
        Assert.Equal("playAgainButton", Selected());
        return session;
    }

    [Fact]
    public void OnAFireTVTheRemoteStartsAGameSelectsItsBeastsAndLeavesTheGameOverForTheMainMenu()
    {
        // Here LeftArrow moves to the bestiary button, RightArrow back, JoystickButton0 starts,
        // UpArrow selects a beast and RightArrow moves to the other.
        var session = PlayToGameOver("fire-tv", "key LeftArrow", "bestiary button", "key RightArrow", "key JoystickButton0", "key UpArrow", "key RightArrow");
        // From the play-again button, LeftArrow and a press must lead back to the main menu.
        session.Run("key LeftArrow", "key JoystickButton0", "wait 1");
        Assert.Equal(GameManager.State.MainMenu, Play.Game.state);
        Assert.Empty(Play.Exceptions());
    }

    [Fact]
    public void OnAFireTVTheRemoteOpensAndLeavesTheCreditsTheBestiaryAndTheShopsMoreFunScreen()
    {
        var session = Play.AtMainMenu(device: "fire-tv");
        // RightArrow then two presses a second apart are needed before the Credits state is
        // reached.
        session.Run("wait 1", "key RightArrow", "key JoystickButton0", "wait 1", "key JoystickButton0", "wait 1");
        Assert.Equal(GameManager.State.Credits, Play.Game.state);
        // Two Escape presses are needed to get from the credits back to the main menu.
        session.Run("key Escape", "wait 1", "key Escape", "wait 1");
        Assert.Equal(GameManager.State.MainMenu, Play.Game.state);

        session.Run("key LeftArrow", "key JoystickButton0", "wait 2");
        var beast = Selected();
        // Moving right inside the bestiary must land on another beast element, not on some other
        // selectable.
        session.Run("key RightArrow");
        Assert.IsType<BeastUISelectableElement>(UINavigationManager.Instance.CurrenlySelectedElement);
        Assert.NotEqual(beast, Selected());
        session.Run("key Escape", "wait 2");
        Assert.Equal(GameManager.State.MainMenu, Play.Game.state);

        // Two RightArrow presses from where the selection rests after the bestiary reach the
        // button for the MoreFun screen.
        session.Run("key RightArrow", "key RightArrow", "key JoystickButton0", "wait 1");
        Assert.Equal(GameManager.State.MoreFun, Play.Game.state);
        session.Run("key Escape", "wait 1");
        Assert.Equal(GameManager.State.MainMenu, Play.Game.state);
        // The screen's object must be deactivated, not only the state changed.
        Assert.False(Play.Game.uiManager.moreFunGO.activeSelf);
    }

    [Fact]
    public void OnAnAppleTVSwipesMoveTheSelectionAndTheTouchpadStartsSelectsBeastsAndReplays()
    {
        // This device moves the selection with a 300-unit swipe and uses swipe commands with a
        // third argument for selecting and moving between beasts.
        var session = PlayToGameOver("apple-tv", "swipe 300 0", "settings button", "swipe -300 0", "key JoystickButton14", "swipe 0 0 2", "swipe 300 0 1");
        // JoystickButton14 on the play-again button replays, so timesPlayed counts both games and
        // reaches 2.
        session.Run("key JoystickButton14", "wait 3");
        Assert.Equal(GameManager.State.GameBeforePiece, Play.Game.state);
        Assert.Equal(2, Play.Game.persistenceManager.timesPlayed);
        Assert.Empty(Play.Exceptions());
    }
}
