/*
 * Checks music and sound effects by listing the clip names of playing audio sources at moments on
 * the simulated clock. Music is told apart from effects by matching names against the effect
 * definitions in sfxManager. Sounds that may start at any point in a window are caught with Seen,
 * which polls every half second, while a fixed wait is used where one exact moment is meant.
 */
using System.Linq;
using Player;
using UnityEngine;
using Xunit;

/// <summary>Music and sound effects on the simulated clock.</summary>
public class SoundTests
{
    /// <summary>
    /// Reads every playing AudioSource in the scene, so names repeat when one clip plays on several
    /// sources.
    /// </summary>
    static string[] Playing() => Object.FindObjectsOfType<AudioSource>().Where(a => a.isPlaying).Select(a => a.clip.name).ToArray();

    [Fact]
    public void ACoOpGamePlaysItsBedsAndEachBeastsMotifAndItsEffectsEnd()
    {
        var session = Play.AtMainMenu();
        Assert.Contains("SplashBed", Playing());
        session.Run("call UISplash.OnPressStart", "wait 2");
        Assert.Contains("WorldBed", Playing());
        // Tag and weight are given by hand instead of through Place, so the presented bed can be
        // watched for while the placement is still running.
        session.Run("tag 1 700", "wait 1", "weight 700");
        Assert.True(session.Seen(10, () => Playing().Contains("PresentedBed")));
        session.Run("wait 30");
        Assert.True(session.Seen(10, () => Playing().Contains("Boulderback motif")));
        session.Place(3, 300, 1000);
        Assert.True(session.Seen(10, () => Playing().Contains("Shellfin motif")));
        // the effects played so far have ended: only the looping bed and the music remain
        Assert.DoesNotContain(Playing(), name => Play.Game.sfxManager.soundEffectDefinitions.Any(d => d.name == name && !d.loop));
        // A total under 20 sources checks that sources for ended sounds do not pile up.
        Assert.True(Object.FindObjectsOfType<AudioSource>().Length < 20);
    }

    [Fact]
    public void ABattlesTracksFollowTheScreensAndTheRegionsLevelFollowsItsScore()
    {
        var session = Play.AtMainMenu();
        session.Run("call UISplash.OnPressChangeMode", "wait 4");
        // the tracks playing, faded in, with the ones faded out stopped
        string[] Tracks() => Playing().Where(name => Play.Game.sfxManager.soundEffectDefinitions.All(d => d.name != name)).ToArray();
        Assert.Equal(new[] { "MainMenu" }, Tracks());
        session.Run("call UISplash.OnPressStart", "wait 3");
        Assert.Equal(new[] { "GuardianSelect" }, Tracks());
        session.Run("call UIGuardianToggle(_airToggle).OnClick", "call UIGuardianToggle(_landToggle).OnClick",
            "call BattlesRequirementsToggle(_cardRequirementsButton).OnPressToggleButton", "wait 1", "call UIGuardianSelect.OnPressStart", "wait 5");
        Assert.Equal(new[] { "Air I" }, Tracks());
        // Each placement changes the single track playing, first to "Land I" and then, after the
        // next one, to "Air III".
        session.Place(25, 300, 300);
        Assert.Equal(new[] { "Land I" }, Tracks());
        session.Place(1, 300, 600);
        Assert.Equal(new[] { "Air III" }, Tracks());
    }

    [Fact]
    public void MutedNothingIsHeardAndTheSettingIsKept()
    {
        // The folder is created here so the second session below reuses it and must read back the
        // muted settings.
        var folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-tests", System.Guid.NewGuid().ToString("N"));
        var session = Play.AtMainMenu(folder);
        session.Run("call UISplash.OnPressShowAppSettings", "call UIAppSettings.SetMusic False", "call UIAppSettings.SetSoundEffects False");
        var mixer = MusicManager.instance.config.mainMixer;
        // Muting must set each master volume on the mixer to -80 or lower.
        Assert.True(mixer.GetFloat("MusicMasterVolume", out float music) && music <= -80);
        Assert.True(mixer.GetFloat("SFXMasterVolume", out float effects) && effects <= -80);
        // A new session on the same persistent folder must come up with both mutes still on.
        Play.Start(folder).Run("wait 2");
        Assert.True(MusicManager.instance.musicMuted && MusicManager.instance.sfxMuted);
    }

    [Fact]
    public void ABeastsSoundPlaysInItsBestiaryDetail()
    {
        var session = Play.CoopWithACross();
        session.Run("weight 0", "wait 20", "call UICooperativeGameOver.MainMenu", "wait 2", "call UISplash.OnPressShowBestiary", "wait 5");
        var boulderback = Play.Game.uiManager.bestiary.listContainer.GetComponentsInChildren<UIBestiaryButton>().Single(b => b.beast.beastDefinition.uid == "Boulderback");
        // The beast's sound is expected once PlayAnim is called in the detail.
        session.Run("call UIBestiaryButton(" + boulderback.gameObject.name + ").OnClick", "wait 3", "call UIBestiaryDetail.PlayAnim");
        Assert.Contains("Boulderback", Playing());
    }
}
