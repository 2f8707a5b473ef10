using System;
using System.IO;
using Player;
using UnityEngine;
using Xunit;

/// <summary>Runs the player as a user would: its scenes, the simulated base and the commands of the README.</summary>
static class Play
{
    public static Session Start(string persistentFolder = null)
    {
        Debug.Quiet = true;
        persistentFolder = persistentFolder ?? Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        return new Session(GameData.Find(), persistentFolder, new StringWriter());
    }

    /// <summary>Started, connected, past the first-run intro, at the main menu.</summary>
    public static Session AtMainMenu(string persistentFolder = null)
    {
        var session = Start(persistentFolder);
        session.Run("wait 13", "call UITutorialIntro.QuitTutorial", "wait 1");
        return session;
    }

    public static void Run(this Session session, params string[] lines)
    {
        foreach (var line in lines) session.Execute(line);
        var said = session.Output.ToString();
        Assert.DoesNotContain("can't carry out", said);
    }

    public static GameManager Game => GameManager.instance;
}
