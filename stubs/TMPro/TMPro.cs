// Stand-in for TextMeshPro (TMPro): text components that keep their text, colour, alpha, font and alignment and
// draw nothing. Preferred size is estimated from the text's length.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft = 257, Top = 258, TopRight = 260, Left = 513, Center = 514, Right = 516, BottomLeft = 1025, Bottom = 1026, BottomRight = 1028, Justified = 520 }
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32 }
    public enum TextOverflowModes { Overflow, Ellipsis, Masking, Truncate, ScrollRect, Page, Linked }

    public class TMP_FontAsset : ScriptableObject { }

    public abstract class TMP_Text : MaskableGraphic
    {
        string value = "";
        public virtual string text { get { return value; } set { this.value = value ?? ""; } }
        public void SetText(string text) { this.text = text; }
        public TMP_FontAsset font { get; set; }
        public Material fontSharedMaterial { get; set; }
        public Material fontMaterial { get; set; }
        public float fontSize { get; set; } = 36f;
        public bool enableAutoSizing { get; set; }
        public float fontSizeMin { get; set; } = 18f;
        public float fontSizeMax { get; set; } = 72f;
        public FontStyles fontStyle { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public bool enableWordWrapping { get; set; } = true;
        public TextOverflowModes overflowMode { get; set; }
        public bool richText { get; set; } = true;
        public float characterSpacing { get; set; }
        public float lineSpacing { get; set; }
        public Vector4 margin { get; set; }
        public int maxVisibleCharacters { get; set; } = 99999;
        public float alpha { get { return color.a; } set { var c = color; c.a = value; color = c; } }
        public float preferredWidth { get { return GetPreferredValues().x; } }
        public float preferredHeight { get { return GetPreferredValues().y; } }
        public Vector2 GetPreferredValues() { return GetPreferredValues(text); }
        public Vector2 GetPreferredValues(string text)
        {
            var lines = (text ?? "").Split('\n');
            int longest = 0;
            foreach (var l in lines) longest = Mathf.Max(longest, l.Length);
            // Width is half the font size for each character of the longest line, and height is
            // 1.2 font sizes per line: "ab\ncde" at 36 gives 54 by 86.4. Real TextMeshPro measures
            // the glyphs instead.
            return new Vector2(longest * fontSize * 0.5f, lines.Length * fontSize * 1.2f);
        }
        /// <summary>
        /// This stub ignores the width and height limits, unlike TextMeshPro, which lays the text
        /// out within them.
        /// </summary>
        public Vector2 GetPreferredValues(float width, float height) { return GetPreferredValues(); }
        public void ForceMeshUpdate() { }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text
    {
        public int sortingOrder { get; set; }
    }
}
