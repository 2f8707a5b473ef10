using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Hands out audio sources that are not playing, making a new one on a child object when all are busy.
/// </summary>
public class AudioSourcePool : MonoBehaviour
{
    private readonly List<AudioSource> _sources = new List<AudioSource>();
    private readonly Dictionary<AudioSource, double> _reservedUntil = new Dictionary<AudioSource, double>();

    /// <summary>
    /// A free source, reserved until delay seconds from now so that a source scheduled to start later is not handed out
    /// again before it plays.
    /// </summary>
    public AudioSource GetSource(float delay, bool is3D)
    {
        AudioSource source = null;
        foreach (var s in _sources) {
            if (s != null && !s.isPlaying && _reservedUntil[s] <= AudioSettings.dspTime) {
                source = s;
                break;
            }
        }
        if (source == null) {
            var go = new GameObject("AudioSource" + _sources.Count);
            go.transform.SetParent(transform, false);
            source = go.AddComponent<AudioSource>();
            source.playOnAwake = false;
            _sources.Add(source);
        }
        source.spatialBlend = is3D ? 1f : 0f;
        _reservedUntil[source] = AudioSettings.dspTime + delay;
        return source;
    }

    public void StopAll()
    {
        foreach (var s in _sources) {
            if (s != null) {
                s.Stop();
                _reservedUntil[s] = 0;
            }
        }
    }
}
