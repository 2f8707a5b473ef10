using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the sound assets of the "sound" scene, which QuickLoader hands to the music and sound managers.
/// </summary>
public class SoundHolder : MonoBehaviour
{
    public MusicManagerConfig config;
    public BeastSoundtrackDefinition[] soundtrackDefs;
    public GenericSoundtrackDefinition[] genericSoundtrackDefs;
    public RegionSoundtrackDefinition[] regionSoundtrackDefs;
    public List<SoundEffectDefinition> sfxDefs;
}
