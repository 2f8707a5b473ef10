// The game data that Unity keeps in assets, read from data/ (JSON) into the project's ScriptableObjects and the
// managers' inspector lists and values. References between definitions are written as the other definition's uid.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using UnityEngine;

namespace Player
{
    public class GameData
    {
        /// <summary>
        /// Every value of the Element enum, in order of value; each region gets one soundtrack per
        /// music level (with 5 regions and 3 levels, 15 soundtracks).
        /// </summary>
        public static readonly BeastModel.Element[] Regions = (BeastModel.Element[])Enum.GetValues(typeof(BeastModel.Element));

        public List<BeastDefinition> beasts = new List<BeastDefinition>();
        public List<SoundEffectDefinition> sounds = new List<SoundEffectDefinition>();
        public TextAsset strings;
        /// <summary>The base's placeholder firmware: the DFU init packet and the image.</summary>
        public TextAsset firmwareInit, firmware;
        public GenericSoundtrackDefinition[] genericSoundtracks;
        public RegionSoundtrackDefinition[] regionSoundtracks;
        public BeastSoundtrackDefinition[] soundtracks;
        public MusicManagerConfig musicConfig;
        /// <summary>The store demo's videos, blank clips of their lengths, the same for each language.</summary>
        public StoreDemoVideoContainer storeDemoVideos;
        /// <summary>The Input Manager's named axes and buttons on their keys (input.json); a button has a positive key only.</summary>
        public List<InputAxis> inputAxes;
        public class InputAxis { public string name; public KeyCode positive, negative; }
        readonly string folder;
        /// <summary>
        /// Kept after construction so that Setting and Configure can look values up by key.
        /// </summary>
        readonly Dictionary<string, JsonElement> settings;

        /// <summary>
        /// Fields are included because the entry classes below use public fields rather than
        /// properties, and enums are read and written by their names.
        /// </summary>
        static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true, Converters = { new JsonStringEnumConverter() } };

        /// <summary>
        /// Links to other beasts are uid strings, turned into definitions only after every beast
        /// exists; a missing piece falls back to the enum's default value.
        /// </summary>
        class BeastEntry { public string uid, fromCross1, fromCross2, fromMigrate, resurrectionTarget; public PieceManager.Piece? piece; public BeastModel.Element element; public int startPop; public bool isAGhost, isLegendary; }
        class SoundtrackEntry
        {
            public string name, targetBeast, parentOne, parentTwo;
            public BeastSoundtrackDefinition.SoundtrackDefType defType;
            public BeastSoundtrackDefinition.ChordType chordType;
            public BeastModel.Element targetElement;
            public bool fabulous, arpeggio, useBeastCount;
            public IntRange beastCount, elementScore, stackedPieceCount, arpFabBeastCount;
            /// <summary>
            /// Values given here stay in place when music.json leaves the member out.
            /// </summary>
            public int barDivision = 16;
            public float retriggerWait = 32f, triggerOffset, length = 8f;
        }
        class MusicEntry
        {
            public List<string> generic, noFadeIn, bestiaryBed;
            public List<RegionSoundtrackDefinition.Level> regionLevels;
            public List<SoundtrackEntry> soundtracks;
            public float bpm;
            public string metronome;
            /// <summary>
            /// Lists of sound effect names, keyed by bed; the keys worldBed, presentedBed,
            /// splashBed and platformDisconnectBed must all be present, or Bed throws.
            /// </summary>
            public Dictionary<string, List<string>> beds;
        }
        class CardEntry { public int cardID; public CardDefinition.CardAction action; }
        class PieceEntry { public int blockID, count; public PieceManager.Piece type; public PieceManager.Category category; public bool addon; public JsonElement? requirements; }

        public GameData(string folder)
        {
            this.folder = folder;
            // Read first, as the later steps and the public methods all depend on the folder and
            // these settings.
            settings = Read<Dictionary<string, JsonElement>>("settings.json");
            inputAxes = Read<List<InputAxis>>("input.json");
            // The strings stay text, while both firmware files are loaded as raw bytes.
            strings = new TextAsset(File.ReadAllText(Path.Combine(folder, "strings.json"))) { name = "strings" };
            firmwareInit = new TextAsset(File.ReadAllBytes(Path.Combine(folder, "firmware.dat"))) { name = "firmware.dat" };
            firmware = new TextAsset(File.ReadAllBytes(Path.Combine(folder, "firmware.bin"))) { name = "firmware.bin" };
            var entries = Read<List<BeastEntry>>("beasts.json");
            var byUid = new Dictionary<string, BeastDefinition>();
            // The first pass builds every definition, so the second pass can link to beasts that
            // appear later in the file.
            foreach (var e in entries)
            {
                var b = ScriptableObject.CreateInstance<BeastDefinition>();
                b.name = b.uid = e.uid;
                b.piece = e.piece ?? default(PieceManager.Piece);
                b.element = e.element;
                b.startPop = e.startPop;
                b.isAGhost = e.isAGhost;
                b.isLegendary = e.isLegendary;
                // With a duplicate uid, both definitions go into beasts, but links resolve to the
                // later one.
                byUid[e.uid] = b;
                beasts.Add(b);
            }
            foreach (var e in entries)
            {
                var b = byUid[e.uid];
                // A uid that no entry declares throws KeyNotFoundException.
                if (e.fromCross1 != null) b.fromCross1 = byUid[e.fromCross1];
                if (e.fromCross2 != null) b.fromCross2 = byUid[e.fromCross2];
                if (e.fromMigrate != null) b.fromMigrate = byUid[e.fromMigrate];
                if (e.resurrectionTarget != null) b.maybeResurrectionTarget = byUid[e.resurrectionTarget];
            }
            // The music data is read before the sounds, because a sound that belongs to any bed
            // loops and gets the longer clip.
            var music = Read<MusicEntry>("music.json");
            // every sound effect a blank clip of a second (a bed's a looping one of a bar's length), loops named so
            foreach (var name in Read<List<string>>("sounds.json"))
            {
                var sound = ScriptableObject.CreateInstance<SoundEffectDefinition>();
                sound.name = name;
                sound.gain = 1f;
                bool bed = music.beds.Values.Any(names => names.Contains(name));
                // A sound loops if it is in a bed or its name ends with "Loop"; for example, a
                // name ending in "Loop" that is not in any bed loops with a 1-second clip.
                sound.loop = bed || name.EndsWith("Loop");
                sound.clip = new AudioClip { name = name, length = bed ? 2f : 1f };
                sounds.Add(sound);
            }
            genericSoundtracks = music.generic.Select(name => Soundtrack<GenericSoundtrackDefinition>(name)).ToArray();
            // Each generic soundtrack fades in unless music.json lists its name under noFadeIn.
            foreach (var def in genericSoundtracks) def.shouldFadeIn = !music.noFadeIn.Contains(def.name);
            regionSoundtracks = Regions
                .SelectMany(region => music.regionLevels.Select(level =>
                {
                    // The name joins the region and the level with a space, so region definitions
                    // are found by that text.
                    var def = Soundtrack<RegionSoundtrackDefinition>(region + " " + level);
                    def.region = region;
                    def.level = level;
                    return def;
                })).ToArray();
            // A null uid means no link and gives null; an unknown uid throws.
            BeastDefinition Beast(string uid) { return uid == null ? null : byUid[uid]; }
            soundtracks = music.soundtracks.Select(e =>
            {
                var def = ScriptableObject.CreateInstance<BeastSoundtrackDefinition>();
                def.name = e.name;
                def.defType = e.defType;
                def.chordType = e.chordType;
                def.targetElement = e.targetElement;
                def.targetBeast = Beast(e.targetBeast);
                def.parentOne = Beast(e.parentOne);
                def.parentTwo = Beast(e.parentTwo);
                def.fabulous = e.fabulous;
                def.arpeggio = e.arpeggio;
                def.useBeastCount = e.useBeastCount;
                def.beastCount = e.beastCount;
                def.elementScore = e.elementScore;
                def.stackedPieceCount = e.stackedPieceCount;
                def.arpFabBeastCount = e.arpFabBeastCount;
                def.barDivision = e.barDivision;
                def.retriggerWait = e.retriggerWait;
                def.triggerOffset = e.triggerOffset;
                // Both gains are set to 1, so the soundtrack plays at unity gain whatever its
                // level.
                def._gainLow = def._gainHigh = 1f;
                // The clip's length comes from the entry; it is 8 when music.json leaves it out.
                def.clips.Add(new AudioClip { name = e.name, length = e.length });
                return def;
            }).ToArray();
            // the music's settings: tempo, the beds of each screen (sound effects) and of the bestiary, the metronome
            musicConfig = ScriptableObject.CreateInstance<MusicManagerConfig>();
            musicConfig.name = "MusicManagerConfig";
            musicConfig.bpm = music.bpm;
            // Single throws if a bed names a sound that sounds.json lacks or lists twice.
            List<SoundEffectDefinition> Bed(string key) { return music.beds[key].Select(name => sounds.Single(d => d.name == name)).ToList(); }
            musicConfig.worldBed = Bed("worldBed");
            musicConfig.presentedBed = Bed("presentedBed");
            musicConfig.splashBed = Bed("splashBed");
            musicConfig.platformDisconnectBed = Bed("platformDisconnectBed");
            // The order follows the soundtracks array, not the order of the bestiaryBed list.
            musicConfig.bestiaryBed = soundtracks.Where(d => music.bestiaryBed.Contains(d.name)).ToList();
            // The metronome must match exactly one soundtrack by name.
            musicConfig.metronome = soundtracks.Single(d => d.name == music.metronome);
            var videos = Read<Dictionary<StoreDemoVideoContainer.VideoList, double>>("videos.json");
            storeDemoVideos = ScriptableObject.CreateInstance<StoreDemoVideoContainer>();
            // Range(1, LANGUAGE_LIST_LENGTH) gives the values 1 to N, so language value 0 gets no
            // container; with a length of 3, languages 1, 2 and 3 each get a clip for every
            // VideoList value, and a value missing from videos.json throws.
            storeDemoVideos.videoTranslations = Enumerable.Range(1, StoreDemoVideoContainer.LANGUAGE_LIST_LENGTH).Select(language => new StoreDemoVideoContainer.VideoContainer
            {
                language = ((GameManager.LanguageName)language).ToString(),
                videoClips = ((StoreDemoVideoContainer.VideoList[])Enum.GetValues(typeof(StoreDemoVideoContainer.VideoList)))
                    .Select(video => new UnityEngine.Video.VideoClip { name = video.ToString(), length = videos[video] }).ToArray(),
            }).ToArray();
        }

        /// <summary>A soundtrack with a blank minute-long clip.</summary>
        static T Soundtrack<T>(string name) where T : GenericSoundtrackDefinition
        {
            // The caller sets the fields specific to its type; the region soundtracks set region
            // and level afterwards.
            var def = ScriptableObject.CreateInstance<T>();
            def.name = name;
            def.clip = new AudioClip { name = name, length = 60f };
            return def;
        }

        /// <summary>
        /// Every path is relative to the data folder; read and parse errors are passed on to the
        /// caller.
        /// </summary>
        T Read<T>(string file) { return JsonSerializer.Deserialize<T>(File.ReadAllText(Path.Combine(folder, file)), Options); }

        /// <summary>Sets the inspector data of the managers in "globals": pieces, cards and dialogues.</summary>
        public void Apply(GameManager gameManager)
        {
            // pieces.json is read again on each call; the three lists below come from it in the
            // same order, so index i refers to the same piece in each list.
            var pieces = Read<List<PieceEntry>>("pieces.json");
            var pieceManager = gameManager.pieceManager;
            pieceManager.mappings = pieces.Select(p => new PieceManager.BlockToPieceMapping { blockID = p.blockID, type = p.type }).ToList();
            pieceManager.boxPieceToCountMapping = pieces.Select(p => new PieceManager.PieceToCountMapping { type = p.type, count = p.count }).ToList();
            pieceManager.pieceAssetss = pieces.Select(p =>
            {
                // Each piece gets its own constellation prefab, named after its type.
                var assets = new PieceManager.PieceAssets { type = p.type, category = p.category, constellationPrefab = Constellation(p.type.ToString()) };
                // a legendary piece's requirements, as Unity serializes them
                if (p.requirements.HasValue) JsonUtility.FromJsonOverwrite(p.requirements.Value.GetRawText(), assets.requirements);
                return assets;
            }).ToList();
            // Both ticks come from the soundtracks built in the constructor, so the GameData must
            // be constructed before Apply; a missing name throws.
            gameManager.miracleManager.hasteTick = soundtracks.Single(d => d.name == "HasteTick");
            gameManager.miracleManager.urgentHasteTick = soundtracks.Single(d => d.name == "UrgentHasteTick");
            // Legendary pieces are picked by category, and unlockable pieces by the addon flag.
            pieceManager.legendaryPieces = pieces.Where(p => p.category == PieceManager.Category.LegendaryBeast).Select(p => p.type).ToList();
            pieceManager.unlockablePieces = pieces.Where(p => p.addon).Select(p => p.type).ToList();
            gameManager.cardManager.cards = Read<List<CardEntry>>("cards.json").Select(c =>
            {
                var card = ScriptableObject.CreateInstance<CardDefinition>();
                ((UnityEngine.Object)card).name = c.action.ToString();
                card._cardID = c.cardID;
                card._action = c.action;
                card._buttonIcon = Inspector.BlankArt();
                card._stackIcon = Inspector.BlankArt();
                return card;
            }).ToList();
            // every dialogue the game asks for by name; with no sequences it plays the empty one
            gameManager.dialogueManager._dialogueDefinitions = Read<List<string>>("dialogue.json").Select(name =>
            {
                var dialogue = ScriptableObject.CreateInstance<DialogueDefinition>();
                dialogue.name = name;
                // An empty list instead of null, so code that walks the sequences finds none.
                dialogue._sequences = new List<DialogueSequence>();
                return dialogue;
            }).ToList();
        }

        /// <summary>A text value of settings.json.</summary>
        public string Setting(string key) { return settings[key].GetString(); }

        /// <summary>Sets the values that settings.json gives the component's type ("Type.field") or its object of that name
        /// ("Type(name).field"), as the inspector holds them.</summary>
        public void Configure(UnityEngine.Object target)
        {
            // The loop walks from the target's own type up through its base types and stops at
            // MonoBehaviour, so a key named after a base class also applies; a key is applied
            // again for each type it matches.
            for (var type = target.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
                foreach (var setting in settings.Where(s => s.Key.StartsWith(type.Name + ".") || s.Key.StartsWith(type.Name + "(" + target.name + ").")))
                {
                    // The field name is the text after the last dot, so "Type.field" and
                    // "Type(name).field" both give "field"; a key with no matching field throws
                    // instead of being ignored.
                    var field = type.GetField(setting.Key.Substring(setting.Key.LastIndexOf('.') + 1), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                        ?? throw new InvalidDataException("settings.json: no field " + setting.Key);
                    // The value is parsed with the same options as the data files, so an enum
                    // field is written by its name.
                    field.SetValue(target, setting.Value.Deserialize(field.FieldType, Options));
                }
        }

        /// <summary>A blank constellation with eight star sockets and the seven lines between them.</summary>
        static ConstellationPrefab Constellation(string name)
        {
            ConstellationPrefab constellation = null;
            Engine.Prefab(name, go =>
            {
                constellation = go.AddComponent<ConstellationPrefab>();
                for (int i = 0; i < 8; i++)
                {
                    // Socket i sits at x = 40i and y = 20 × (i mod 3); for example, socket 4 is at
                    // (160, 20).
                    Inspector.Under<StarSocket>(go, "socket" + i).transform.localPosition = new Vector3(40 * i, 20 * (i % 3), 0);
                    if (i > 0) Inspector.Under<ConstellationLine>(go, "line" + i).transform.localPosition = new Vector3(40 * i - 20, 0, 0);
                }
                // The constellation is filled after its children exist, so its fields can
                // reference them.
                Inspector.Fill(constellation);
            });
            // The result is whatever the callback assigned.
            return constellation;
        }

        /// <summary>The data folder: the nearest "data" folder above the working directory or the program.</summary>
        public static string Find()
        {
            // The working directory is searched before the program's folder; each is walked up
            // through its parents, and the first "data" folder that contains strings.json wins.
            foreach (var start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                    if (File.Exists(Path.Combine(dir.FullName, "data", "strings.json"))) return Path.Combine(dir.FullName, "data");
            // Thrown only when neither start has a matching ancestor.
            throw new DirectoryNotFoundException("data/strings.json not found");
        }
    }
}
