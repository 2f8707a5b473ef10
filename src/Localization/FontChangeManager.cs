using UnityEngine;

namespace Localization
{
    /// <summary>
    /// Swaps fonts for the current language; the "font_changer" scene holds it.
    /// </summary>
    public class FontChangeManager : MonoBehaviour
    {
        public FontsToChange[] fontsToChange;
    }
}
