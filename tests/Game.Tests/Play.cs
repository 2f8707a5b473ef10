using System;
using System.IO;
using System.Linq;
using Player;
using UnityEngine;
using Xunit;

/// <summary>Runs the player as a user would: its scenes, the simulated base and the commands of the README.</summary>
static class Play
{
    public static Session Start(string persistentFolder = null, string dataFolder = null, string device = null)
    {
        Session.RunOn(device);
        Debug.Quiet = true;
        Debug.History.Clear();
        persistentFolder = persistentFolder ?? NewFolder();
        return new Session(dataFolder ?? GameData.Find(), persistentFolder, new StringWriter());
    }

    static string NewFolder() => Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));

    /// <summary>A copy of data/ whose settings.json also holds the given inspector values.</summary>
    public static string DataWith(string settings = null)
    {
        var folder = NewFolder();
        var data = GameData.Find();
        foreach (var file in Directory.GetFiles(data, "*", SearchOption.AllDirectories))
        {
            var copy = Path.Combine(folder, Path.GetRelativePath(data, file));
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(file, copy);
        }
        var path = Path.Combine(folder, "settings.json");
        if (settings != null) File.WriteAllText(path, File.ReadAllText(path).TrimEnd().TrimEnd('}') + "," + settings + "}");
        return folder;
    }

    /// <summary>Started, connected, past the first-run intro, at the main menu.</summary>
    public static Session AtMainMenu(string persistentFolder = null, string dataFolder = null, string device = null)
    {
        var session = Start(persistentFolder, dataFolder, device);
        session.Run("wait 13", "call UITutorialIntro.QuitTutorial", "wait 1");
        return session;
    }

    /// <summary>From the main menu to the first turn of a battle, Air and Land (or the given regions) playing, with or without cards.</summary>
    public static Session StartBattle(bool withCards, string first = "air", string second = "land")
    {
        var session = AtMainMenu();
        session.Run("call UISplash.OnPressChangeMode", "wait 4", "call UISplash.OnPressStart", "wait 3",
            "call UIGuardianToggle(_" + first + "Toggle).OnClick", "call UIGuardianToggle(_" + second + "Toggle).OnClick");
        if (!withCards) session.Run("call BattlesRequirementsToggle(_cardRequirementsButton).OnPressToggleButton");
        session.Run("wait 1", "call UIGuardianSelect.OnPressStart", "wait 3");
        return session;
    }

    /// <summary>From the main menu to the first turn of a co-op game.</summary>
    public static Session StartCoop()
    {
        var session = AtMainMenu();
        session.Run("call UISplash.OnPressStart", "wait 2");
        return session;
    }

    /// <summary>A co-op game in which two Land beasts have been crossed into one.</summary>
    public static Session CoopWithACross()
    {
        var session = StartCoop();
        session.Place(1, 700, 700);
        session.Place(2, 700, 1400);
        session.Place(8, 100, 1500);
        return session;
    }

    /// <summary>A piece's tag, then the base weighing it until the placement settles and its sequence ends (within the seconds given).</summary>
    public static void Place(this Session session, int blockId, int tagWeight, int baseWeight, int seconds = 40)
    {
        session.Run("tag " + blockId + " " + tagWeight, "wait 1", "weight " + baseWeight, "wait " + seconds);
    }

    /// <summary>The card being played confirmed: its confirm button held until the card resolves.</summary>
    public static void Confirm(this Session session)
    {
        session.Run("call UICardAreaButton(_confirmButton).OnButtonDown", "wait 34");
    }

    /// <summary>Whether the condition holds at some moment within the next seconds, looked at every half second.</summary>
    public static bool Seen(this Session session, float seconds, Func<bool> condition)
    {
        bool seen = false;
        for (float t = 0; t < seconds; t += 0.5f)
        {
            session.Run("wait 0.5");
            seen |= condition();
        }
        return seen;
    }

    public static void Run(this Session session, params string[] lines)
    {
        foreach (var line in lines) session.Execute(line);
        var said = session.Output.ToString();
        Assert.DoesNotContain("can't carry out", said);
    }

    public static GameManager Game => GameManager.instance;

    /// <summary>Whether that showable event has been shown since the start.</summary>
    public static bool Shown(string showableEvent) => Debug.History.Contains("ShowableEvent " + showableEvent);

    /// <summary>The exceptions logged since the start.</summary>
    public static System.Collections.Generic.IEnumerable<string> Exceptions() => Debug.History.Where(l => l.StartsWith("Exception"));
}
