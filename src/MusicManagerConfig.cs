/*
 * Holds the music system's settings as a Unity asset created from the Audio menu. It has no
 * behaviour of its own, only serialized fields that other code reads. The fields fall into tempo
 * and transition numbers, the mixers with their snapshots and groups, and lists of sound
 * definitions.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// The music settings: tempo, beat-repeat divisions, mixers, snapshots and groups, and the sound beds of each screen.
/// </summary>
[CreateAssetMenu(fileName = "MusicManagerConfig", menuName = "Audio/Music Manager Config")]
public class MusicManagerConfig : ScriptableObject
{
    /// <summary>
    /// These defaults apply only when an asset is first created; after that, the values saved in
    /// the asset take their place.
    /// </summary>
    public bool enabled = true;
    public bool enableMetronome;
    public float bpm = 120f;
    public float touchMuteMultiplier = 0.5f;
    public float toSkyTransitionSpeed = 1f;
    public float toWorldTransitionSpeed = 1f;
    public int airBeatRepeatDivision = 4;
    public int seaBeatRepeatDivision = 4;
    public int landBeatRepeatDivision = 4;

    public AudioMixer mainMixer;
    public AudioMixer competitiveMixer;

    public AudioMixerSnapshot noFilter;
    public AudioMixerSnapshot filtered;
    public AudioMixerSnapshot menu;
    public AudioMixerSnapshot gameoverSnapshot;
    public AudioMixerSnapshot cardScanned;
    public AudioMixerSnapshot cardAction;

    public AudioMixerGroup AllWorldSoundsGroup;
    public AudioMixerGroup AirEffectGroup;
    public AudioMixerGroup SeaEffectGroup;
    public AudioMixerGroup SeaAndAirEffectGroup;
    public AudioMixerGroup musicMixerGroup;
    public AudioMixerGroup sfxMixerGroup;
    public AudioMixerGroup harmonicMixerGroup;
    public AudioMixerGroup elementDrumMixerGroup;
    public AudioMixerGroup constellationMixerGroup;
    public AudioMixerGroup MasterGroup;

    /// <summary>
    /// The lists start empty, so a freshly created asset gives readers an empty list rather than
    /// null.
    /// </summary>
    public List<SoundEffectDefinition> worldBed = new List<SoundEffectDefinition>();
    public List<SoundEffectDefinition> presentedBed = new List<SoundEffectDefinition>();
    public List<SoundEffectDefinition> splashBed = new List<SoundEffectDefinition>();
    public List<SoundEffectDefinition> platformDisconnectBed = new List<SoundEffectDefinition>();
    public List<BeastSoundtrackDefinition> bestiaryBed = new List<BeastSoundtrackDefinition>();
    public BeastSoundtrackDefinition metronome;
}
