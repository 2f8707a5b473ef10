using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// Thing describing a piece of music played by the soundtrack manager
/// </summary>
[CreateAssetMenu(
    fileName = "GenericSoundtrackDefinition", 
    menuName = "Create GenericSoundtrackDefinition")]
public class GenericSoundtrackDefinition : ScriptableObject
{
    /// <summary>
    /// The asset name is the lookup key, so fixed names such as "CollapseMain" must match the
    /// assets.
    /// </summary>
    public AudioClip clip;
    public AudioMixerGroup mixerGroup;
    [Range(0f,1f)] // should be 0-1
    public float gain = 1.0f;
    /// <summary>
    /// The manager checks this per use: region and minigame tracks must fade in, collapse tracks
    /// must not.
    /// </summary>
    public bool shouldFadeIn = true;
    public bool shouldLoop = true;
}
