// The start: stands in for the Unity player. It builds the scenes (Scenes), opens the first one, which holds only
// QuickLoader, runs the frame loop on simulated time and carries out the commands of a script (README.md).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Player
{
    public class Session
    {
        /// <summary>
        /// Once the constructor has run, Base is the only peripheral in the list, so the tag, card,
        /// weight, battery and base commands all act on it.
        /// </summary>
        public readonly SimulatedBase Base = new SimulatedBase();
        static ConfigurationServer configurationServer;
        static MailServer mailServer;
        public readonly TextWriter Output;

        /// <summary>
        /// The order matters: the globals are reset before anything is registered, the input axes
        /// exist before any scene loads, and the scenes are registered before LoadScene opens the
        /// first. The closing Frame lets the first scene's components start before any command
        /// arrives.
        /// </summary>
        public Session(string dataFolder, string persistentFolder, TextWriter output)
        {
            Output = output;
            // The resets and clears let a second Session in the same process start from empty
            // engine, log and peripheral state.
            Engine.Reset();
            Fabric.Crashlytics.Crashlytics.Logged.Clear();
            BluetoothLEHardwareInterface.Reset();
            BluetoothLEHardwareInterface.Peripherals.Clear();
            BluetoothLEHardwareInterface.Peripherals.Add(Base);
            Directory.CreateDirectory(persistentFolder);
            Application.persistentDataPath = persistentFolder;
            var data = new GameData(dataFolder);
            foreach (var axis in data.inputAxes) Input.DefineAxis(axis.name, axis.positive, axis.negative);
            Scenes.Register(data);
            // the stand-ins of the configuration's host and of the mail API, where the settings point
            ConfigurationServer.Folder = Path.Combine(dataFolder, "remote");
            // The servers are static and are created only by the first Session, from the URLs in
            // the settings; later sessions reuse them, while Folder is set again on every
            // construction.
            if (configurationServer == null) configurationServer = new ConfigurationServer(data.Setting("RemoteConfigurationManager._productionConfigurationUrl"));
            if (mailServer == null) mailServer = new MailServer(data.Setting("SupportTicket.baseUrl"));
            Engine.LoadScene(Scenes.First, false);
            Engine.Frame();
        }

        /// <summary>The device the game runs on: "fire-tv" (an Android device model "Amazon AFT..."), "apple-tv" (tvOS), or by
        /// default this machine.</summary>
        public static void RunOn(string device)
        {
            // Any other value, including the null that Main passes when no TV flag is given,
            // selects the Linux player.
            Application.platform = device == "fire-tv" ? RuntimePlatform.Android : device == "apple-tv" ? RuntimePlatform.tvOS : RuntimePlatform.LinuxPlayer;
            SystemInfo.deviceModel = device == "fire-tv" ? "Amazon AFTMM" : device == "apple-tv" ? "AppleTV6,2" : "Stand-in PC";
        }

        /// <summary>Carries out one command line; false on quit. A line that can't be carried out says why.</summary>
        public bool Execute(string line)
        {
            // A null separator splits on any whitespace, and RemoveEmptyEntries drops the gaps, so
            // "  tag 3  7 " becomes ["tag", "3", "7"].
            var words = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            // Blank lines and lines starting with # are ignored and do not stop the script.
            if (words.Length == 0 || words[0].StartsWith("#")) return true;
            // A missing word (IndexOutOfRangeException) or a bad number (FormatException) is
            // caught below and reported, and the session goes on.
            try
            {
                switch (words[0])
                {
                    // Each input command runs one Frame so the game sees the change before the
                    // next line. "weight" runs none, so its value is only seen at the next command
                    // that runs a frame.
                    case "tag": Base.PresentTag(int.Parse(words[1]), int.Parse(words[2])); Engine.Frame(); break;
                    case "card": Base.PresentCard(int.Parse(words[1])); Engine.Frame(); break;
                    case "weight": Base.Weight = int.Parse(words[1]); break;
                    case "battery": Base.SendBattery(int.Parse(words[1])); Engine.Frame(); break;
                    // Either throws for any word other than the two allowed, and the catch prints
                    // that as the usage hint.
                    case "base": Base.SetInRange(Either(words, "back", "away")); Engine.Frame(); break;
                    case "bluetooth": BluetoothLEHardwareInterface.SetPoweredOn(Either(words, "on", "off")); Engine.Frame(); break;
                    // The amount is parsed with the invariant culture, so "0.5" reads the same on
                    // every locale.
                    case "wait": Engine.Run(Number(words[1])); break;
                    case "call":
                        // an object's name in brackets may hold spaces: call UIBeast(Land Inkjelly).OnPointerDown
                        var call = System.Text.RegularExpressions.Regex.Match(line.Trim(), @"^call\s+([^\s(]+\([^)]*\)\S*|\S+)\s*(.*)$");
                        Call(call.Groups[1].Value, call.Groups[2].Value.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)); Engine.Frame(); break;
                    case "key":
                        // Enum.Parse is case-sensitive and throws on an unknown key name. The
                        // press and the release each get their own frame, so the game sees the key
                        // go down and come up separately.
                        var key = (KeyCode)Enum.Parse(typeof(KeyCode), words[1]);
                        Input.Press(key); Engine.Frame(); Input.Release(key); Engine.Frame();
                        break;
                    case "swipe":
                        // The third number is optional and defaults to 0. Running 0.25 of
                        // simulated time afterwards gives the swipe time to play out.
                        Input.Swipe(new Vector2(Number(words[1]), Number(words[2])), words.Length > 3 ? Number(words[3]) : 0f);
                        Engine.Run(0.25f);
                        break;
                    case "show": Output.WriteLine(Show()); break;
                    // Only quit returns false, and that makes Main stop reading the script.
                    case "quit": return false;
                    default: Output.WriteLine("unknown command: " + words[0]); break;
                }
            }
            catch (Exception e)
            {
                // Reflection wraps a handler's exception in TargetInvocationException, so it is
                // unwrapped to report the real cause. Only such unwrapped exceptions are logged;
                // parse and lookup errors are just printed.
                var cause = e is TargetInvocationException t ? t.InnerException : e;
                // a handler that throws is logged, as Unity logs an exception from a button's handler
                if (cause != e) Debug.LogException(cause);
                // Only the first line of the stack trace is kept, and a null trace becomes an
                // empty string.
                Output.WriteLine("can't carry out '" + line.Trim() + "': " + cause.Message + " " + (cause.StackTrace ?? "").Split('\n')[0].Trim());
            }
            return true;
        }

        /// <summary>Whether the command's word is <paramref name="yes"/> rather than <paramref name="no"/>.</summary>
        static bool Either(string[] words, string yes, string no)
        {
            // && binds tighter than ||, so this throws when the word is missing or is neither of
            // the two. For example, "base here" gives the message "base back or base away".
            if (words.Length < 2 || words[1] != yes && words[1] != no) throw new ArgumentException(words[0] + " " + yes + " or " + words[0] + " " + no);
            return words[1] == yes;
        }

        /// <summary>What a tap on a button wired to Type.Method does, on the active instance, or on the one of that
        /// name when the type is written Type(name) (a beast on the world by its definition's uid, a living one first; an
        /// artefact button by its piece).</summary>
        static void Call(string target, string[] args)
        {
            // The method name follows the last dot, so a dot inside the brackets does not split
            // the target. A target with no dot makes Substring throw, and Execute reports it.
            int dot = target.LastIndexOf('.');
            var typeName = target.Substring(0, dot);
            string objectName = null;
            if (typeName.EndsWith(")"))
            {
                // "UIBeast(Land X)" gives objectName "Land X" and typeName "UIBeast".
                objectName = typeName.Substring(typeName.IndexOf('(') + 1).TrimEnd(')');
                typeName = typeName.Substring(0, typeName.IndexOf('('));
            }
            // Only the assembly holding GameManager is searched, by simple name, and the first
            // type with that name is used.
            var type = typeof(GameManager).Assembly.GetTypes().FirstOrDefault(t => t.Name == typeName)
                ?? throw new ArgumentException("no type " + typeName);
            // A candidate matches on its object's name, a UIBeast's definition uid, or an artefact
            // button's piece. The ordering puts active objects first, then non-extinct beasts
            // before extinct ones, because false sorts before true.
            var instance = Object.FindObjectsOfType(type).Cast<Component>()
                .Where(c => objectName == null || c.gameObject.name == objectName || c is UIBeast b && b.beast != null && b.beast.definition.uid == objectName
                    || c is UIArtefactSelectButton a && a.piece.ToString() == objectName)
                .OrderByDescending(c => c.gameObject.activeInHierarchy).ThenBy(c => c is UIBeast b && b.beast != null && b.beast.extinct).FirstOrDefault()
                ?? throw new InvalidOperationException("no " + typeName + (objectName == null ? "" : " named " + objectName) + " in the open scenes");
            // The method is matched only by name and parameter count; among overloads with the
            // same count, the first one reflection returns is used. Non-public methods are
            // included.
            var method = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .FirstOrDefault(m => m.Name == target.Substring(dot + 1) && m.GetParameters().Length == args.Length)
                ?? throw new MissingMethodException(type.Name + "." + target.Substring(dot + 1) + " with " + args.Length + " arguments");
            // Enum parameters are parsed by name and all others go through Convert.ChangeType with
            // the invariant culture, so "2.5" becomes the float 2.5 for a float parameter.
            var values = method.GetParameters().Select((p, i) => p.ParameterType.IsEnum ? Enum.Parse(p.ParameterType, args[i]) : Convert.ChangeType(args[i], p.ParameterType, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
            method.Invoke(instance, values);
        }

        /// <summary>
        /// The invariant culture makes '.' the decimal point whatever the machine's locale.
        /// </summary>
        static float Number(string word) { return float.Parse(word, System.Globalization.CultureInfo.InvariantCulture); }

        static string Shown(UIBeast uiBeast)
        {
            // The checks run in order: missing, then hidden, then a displayed pop that differs
            // from the model. A displayPop of 3 against a pop of 5 gives " (showing 3)"; a
            // matching visible beast adds nothing.
            return uiBeast == null ? " (not on the world)" : !uiBeast.gameObject.activeInHierarchy ? " (hidden)" : uiBeast.displayPop != uiBeast.beast.pop ? " (showing " + uiBeast.displayPop + ")" : "";
        }

        static string Entry(StackEntry entry)
        {
            // An entry that is neither a card nor a piece entry is taken to be an ad hoc draw-up.
            if (entry.IsCardStackEntry()) return entry.cardStackEntry.action + " by " + entry.cardStackEntry.player.region;
            if (entry.IsPieceStackEntry()) return entry.pieceStackEntry.pieceToResolve + " " + entry.pieceStackEntry.state;
            return "draw-up by " + entry.adHocDrawUpStackEntry.player.region;
        }

        /// <summary>What the screen would tell.</summary>
        public static string Show()
        {
            var gm = GameManager.instance;
            // Until GameManager exists, for example while the first scene is still loading, only
            // "loading" is shown.
            if (gm == null) return "loading";
            var lines = new List<string>
            {
                "state: " + gm.state + (gm.platformDisconnected ? " (base disconnected)" : "") + (gm.collapseManager.collapsed ? " (collapsed)" : ""),
                "mode: " + gm.gameType + (gm.competitive ? " " + gm.competitiveGameType : ""),
                "base: " + (gm.bluetooth.connected ? "connected" : "not connected"),
                "turn: " + gm.turn,
                "score: " + gm.scoreManager.score,
            };
            if (gm.uiManager != null && gm.uiManager.InUISequence()) lines.Add("showing a sequence");
            if (gm.uiManager != null && gm.uiManager.tutorialOverlay.visible && gm.uiManager.tutorialOverlay.gameObject.activeInHierarchy) lines.Add("tutorial: " + gm.cooperativeTutorialManager.state);
            // GetUIBeastForBeast may return null, which Shown reports as not on the world.
            if (gm.beastModel.beasts != null && gm.beastModel.beasts.Count > 0)
                lines.Add("beasts: " + string.Join(", ", gm.beastModel.beasts.Select(b => b.name + " " + b.pop + (b.extinct ? " (extinct)" : "") + Shown(gm.uiManager.uiWorld.GetUIBeastForBeast(b)))));
            if (gm.miracleManager.currentMiracles.Count > 0)
                lines.Add("miracles: " + string.Join(", ", gm.miracleManager.currentMiracles.Select(m => m.category + " " + m.behaviour + " " + m.state + " " + m.stored
                    + (m.fullMoon.HasValue ? (m.fullMoon.Value ? " (full moon up)" : " (crescent up)") : ""))));
            if (gm.playerManager.players.Count > 0)
                lines.Add("players: " + string.Join(", ", gm.playerManager.players.Select(p => p.region + (p == gm.playerManager.currentPlayer ? " (current)" : "")
                    + (gm.withCards ? " [" + string.Join(", ", p.cardsInHand.Select(c => c.cardDefinition.action)) + "]" : ""))));
            // Cards, the stack and effects are listed only in competitive games played with cards.
            if (gm.competitive && gm.withCards)
            {
                lines.Add("cards: " + gm.cardManager.state);
                if (!gm.stackManager.IsStackEmpty()) lines.Add("stack: " + string.Join(", ", gm.stackManager.stackEntries.Select(Entry)));
                // An effect's subject is the beast's name, or else the piece, or else the player's
                // region. The duration is left out when it is NaN. Cocoon and hex entries add the
                // remaining turns for each affected beast.
                var effects = gm.persistentCardEffectManager.persistentCardEffects.Select(e => e.cardAction + " " + (e.maybeAffectedBeast?.name ?? e.maybeAffectedPiece?.ToString() ?? e.player?.region.ToString()) + (float.IsNaN(e.cardActionDuration) ? "" : " " + e.cardActionDuration))
                    .Concat(gm.immuneCocoonManager.GetAffectedBeastsAndRemainingTurns().Select(b => "ImmuneCocoon " + b.Key.name + " " + b.Value))
                    .Concat(gm.theHexManager.GetAffectedBeastsAndRemainingTurns().Select(b => "TheHex " + b.Key.name + " " + b.Value)).ToList();
                if (effects.Any()) lines.Add("effects: " + string.Join(", ", effects));
            }
            // the guardian select screen: each guardian, whether chosen, its flavour text and its reply
            var select = gm.uiManager?.guardianSelect;
            // The guardians are listed only while the select screen is active and enabled.
            if (select != null && select.isActiveAndEnabled)
                lines.Add("guardians: " + string.Join(", ", new[] { select._airToggle, select._landToggle, select._seaToggle }.Select(t => t.name + (t.active ? " (chosen)" : "")
                    + " \"" + t._flavourText.text + "\"" + (t._guardianRig.GetComponentInChildren<UIGuardianTopSpeechBubble>() is UIGuardianTopSpeechBubble said ? " says \"" + said._text.text + "\"" : ""))));
            // the store demo's text and video
            var demo = gm.uiManager?.storeDemoOverlay;
            if (demo != null && demo.isActiveAndEnabled)
            {
                if (demo.textPanel.iris.IsVisible) lines.Add("demo says: " + demo.textPanel.text.text);
                if (demo.vdoPlayer.isPlaying) lines.Add("demo video: " + demo.vdoPlayer.clip.name);
            }
            // what a TV remote has selected, on the screen and among the beasts
            if (AmazonFireTV.Platform.AnyTV)
            {
                var selected = UINavigation.UINavigationManager.Instance.CurrenlySelectedElement;
                lines.Add("remote: " + UINavigation.UINavigationManager.Instance.CurrentController.GetControllerName() + (selected != null ? ", selected " + selected.name : ""));
                var beasts = UINavigation.InGameBeastNavigation.Instance;
                if (beasts.IsSelecting && beasts.CurrentlySelectedBeast != null)
                    lines.Add("beast selected: " + beasts.CurrentlySelectedBeast.beast.name + (beasts.CurrentlySelectedBeast.IsShowingName ? " (name shown)" : ""));
            }
            // the splash's outbound prompt, with its image
            foreach (var prompt in Object.FindObjectsOfType<UIOutboundPrompt>().Where(o => o.gameObject.activeInHierarchy))
                lines.Add("outbound prompt: " + prompt._image.sprite.texture.width + "x" + prompt._image.sprite.texture.height + " image");
            // what is heard: the clips of the sources playing, unless muted
            var sounds = Object.FindObjectsOfType<AudioSource>().Where(a => a.isPlaying).Select(a => a.clip.name).Distinct().ToList();
            // The mute flags are appended to the list; muted sources are not left out of it.
            if (sounds.Count > 0) lines.Add("playing: " + string.Join(", ", sounds) + (MusicManager.instance.musicMuted ? " (music muted)" : "") + (MusicManager.instance.sfxMuted ? " (effects muted)" : ""));
            // what the developer aids draw on the screen (OnGUI)
            lines.AddRange(GUI.Labels.Where(l => l.Length > 0).Select(l => "gui: " + l.Replace("\n", " | ")));
            // Winners and losers are shown only once a competitive game has reached End.
            if (gm.competitive && gm.state == GameManager.State.End)
            {
                System.Collections.ObjectModel.ReadOnlyCollection<CompetitivePlayer> winners, losers;
                gm.playerManager.GetWinnersAndLosers(out winners, out losers);
                lines.Add("winners: " + string.Join(", ", winners.Select(p => p.region + " " + p.GetScore())) + "; losers: " + string.Join(", ", losers.Select(p => p.region + " " + p.GetScore())));
            }
            return string.Join(Environment.NewLine, lines);
        }
    }

    public static class Program
    {
        /// <summary>
        /// The flags are read from anywhere in args and then removed, so the first remaining
        /// argument is the script path; with no arguments, commands are read from standard input.
        /// </summary>
        public static int Main(string[] args)
        {
            // a store-demo run is a build setting; a TV run says which TV
            Version.storeDemoBuild = args.Contains("--store-demo");
            Session.RunOn(args.Contains("--fire-tv") ? "fire-tv" : args.Contains("--apple-tv") ? "apple-tv" : null);
            args = args.Where(a => !new[] { "--store-demo", "--fire-tv", "--apple-tv" }.Contains(a)).ToArray();
            // GAME_DATA_PATH overrides the persistent folder; otherwise "persistent" under the
            // current directory is used.
            var persistent = Environment.GetEnvironmentVariable("GAME_DATA_PATH") ?? Path.Combine(Directory.GetCurrentDirectory(), "persistent");
            var session = new Session(GameData.Find(), persistent, Console.Out);
            var input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
            string line;
            while ((line = input.ReadLine()) != null)
            {
                // Each line is echoed with "> " before its output, so the transcript pairs
                // commands with their results.
                Console.Out.WriteLine("> " + line);
                if (!session.Execute(line)) break;
            }
            // The exit code is 0 both when the input ends and after quit.
            return 0;
        }
    }
}
