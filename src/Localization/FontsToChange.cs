/*
 * Pairs each old font with its replacement, for legacy Unity text and TextMeshPro text.
 */
namespace Localization
{
    [System.Serializable]
    public struct FontsToChange
    {
        public UnityEngine.Font normalOldFont;
        public UnityEngine.Font normalNewFont;

        public TMPro.TMP_FontAsset tmpOldFont;
        public TMPro.TMP_FontAsset tmpNewFont;
    }
}
