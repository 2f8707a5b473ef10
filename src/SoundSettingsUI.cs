using UnityEngine;

/// <summary>
/// The sound settings panel of the settings screens.
/// </summary>
public class SoundSettingsUI : MonoBehaviour
{
}
