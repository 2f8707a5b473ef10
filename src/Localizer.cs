using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Looks up the game's text by key in the string table of the current language (the TextAsset "strings" under
/// Resources). Tokens written {name} are replaced by the values given. A key with no entry comes back as itself.
/// </summary>
public class Localizer
{
    [Serializable]
    public class Language
    {
        public string languageName = "English";
        public List<Entry> entries = new List<Entry>();
    }

    [Serializable]
    public class Entry
    {
        public string key;
        public string value;
    }

    private static Localizer _instance;

    public static Localizer instance {
        get {
            if (_instance == null) {
                _instance = new Localizer();
            }
            return _instance;
        }
    }

    public Language currentLanguage;

    private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

    private Localizer()
    {
        var table = Resources.Load<TextAsset>("strings");
        currentLanguage = table != null ? JsonUtility.FromJson<Language>(table.text) : new Language();
        foreach (var entry in currentLanguage.entries) {
            _values[entry.key] = entry.value;
        }
    }

    public static string Value(string key)
    {
        string value;
        return key != null && instance._values.TryGetValue(key, out value) ? value : key;
    }

    public static string Value(string key, Dictionary<string, string> tokens)
    {
        string value = Value(key);
        if (tokens != null && value != null) {
            foreach (var token in tokens) {
                value = value.Replace("{" + token.Key + "}", token.Value);
            }
        }
        return value;
    }

    public static bool ContainsKey(string key)
    {
        return key != null && instance._values.ContainsKey(key);
    }

    /// <summary>
    /// Splits s around the marker (written {marker} or bare): a is the text before it, b the text after it, both
    /// trimmed. Without the marker, a is the whole string and b is empty.
    /// </summary>
    public static void SplitString(string s, string marker, out string a, out string b)
    {
        s = s ?? string.Empty;
        string found = s.Contains("{" + marker + "}") ? "{" + marker + "}" : marker;
        int index = s.IndexOf(found, StringComparison.Ordinal);
        if (index < 0) {
            a = s.Trim();
            b = string.Empty;
            return;
        }
        a = s.Substring(0, index).Trim();
        b = s.Substring(index + found.Length).Trim();
    }
}
