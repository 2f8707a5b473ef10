using UnityEngine;

/// <summary>
/// A sound effect played by name through the SfxManager: its clip, gain and whether it loops.
/// </summary>
[CreateAssetMenu(fileName = "SoundEffectDefinition", menuName = "Audio/Sound Effect Definition")]
public class SoundEffectDefinition : ScriptableObject
{
    public AudioClip clip;
    public float gain = 1f;
    public bool loop;
}
