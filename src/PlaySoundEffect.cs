/*
 * Plays a sound definition by name, appending "Competitive" or "Cooperative" for
 * game-type-specific effects, e.g. "Win" becomes "WinCompetitive"; nothing plays while the
 * component is disabled.
 */
using UnityEngine;

public class PlaySoundEffect : MonoBehaviour
{
    public bool _gameTypeSpecific;

    public void PlayEffect(string effectName)
    {
        if (enabled)
        {
            string extName = null;
            if (_gameTypeSpecific)
            {
                extName = GameManager.instance.competitive ? "Competitive" : "Cooperative";
            }
            else
            {
                extName = string.Empty;
            }
            GameManager.instance.sfxManager.PlayDefinitionWithName(effectName + extName);
        }
    }
}
