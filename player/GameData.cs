// The game data that Unity keeps in assets, read from data/ (JSON) into the project's ScriptableObjects and the
// managers' inspector lists. References between definitions are written as the other definition's uid.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using UnityEngine;

namespace Player
{
    public class GameData
    {
        public List<BeastDefinition> beasts = new List<BeastDefinition>();
        public List<SoundEffectDefinition> sounds = new List<SoundEffectDefinition>();
        public TextAsset strings;
        readonly string folder;

        static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true, Converters = { new JsonStringEnumConverter() } };

        public GameData(string folder)
        {
            this.folder = folder;
            strings = new TextAsset(File.ReadAllText(Path.Combine(folder, "strings.json"))) { name = "strings" };
            foreach (var name in Read<List<string>>("sounds.json"))
            {
                var sound = ScriptableObject.CreateInstance<SoundEffectDefinition>();
                sound.name = name;
                sound.gain = 1f;
                sounds.Add(sound);
            }
        }

        T Read<T>(string file) { return JsonSerializer.Deserialize<T>(File.ReadAllText(Path.Combine(folder, file)), Options); }

        /// <summary>Sets the inspector data of the managers in "globals".</summary>
        public void Apply(GameManager gameManager)
        {
        }

        /// <summary>The data folder: the nearest "data" folder above the working directory or the program.</summary>
        public static string Find()
        {
            foreach (var start in new[] { Directory.GetCurrentDirectory(), System.AppContext.BaseDirectory })
                for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                    if (File.Exists(Path.Combine(dir.FullName, "data", "strings.json"))) return Path.Combine(dir.FullName, "data");
            throw new DirectoryNotFoundException("data/strings.json not found");
        }
    }
}
