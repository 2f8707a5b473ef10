/*
 * Plays sound effects through pooled audio sources. Setup filters the definitions and keeps, as
 * beast sounds, those whose asset name matches a beast uid. Each play takes a source from the
 * pool, schedules it on the DSP clock and records a PlayingSound. The _playing list is the shared
 * state: every stop, gain and pitch call finds its entries by definition name, so it affects every
 * playing copy of that sound. Update re-applies volume and pitch each frame and drops entries that
 * have finished or faded out.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Plays SoundEffectDefinitions by name through pooled audio sources, with fades, gain and pitch of what is playing.
/// A definition named after a beast (its uid) is that beast's sound.
/// </summary>
public class SfxManager : MonoBehaviour
{
    public List<SoundEffectDefinition> soundEffectDefinitions = new List<SoundEffectDefinition>();
    public List<SoundEffectDefinition> beastSoundEffectDefinitions = new List<SoundEffectDefinition>();

    private class PlayingSound
    {
        public SoundEffectDefinition definition;
        public AudioSource source;
        /// <summary>
        /// volume is the multiplier given when the sound was played, while gain and pitch are
        /// changed by name afterwards. fadeStart, fadeDuration and fadingOut together choose a
        /// fade-in or a fade-out.
        /// </summary>
        public float volume;
        public float gain = 1f;
        public float pitch = 1f;
        public float fadeStart;
        public float fadeDuration;
        public bool fadingOut;
    }

    private readonly List<PlayingSound> _playing = new List<PlayingSound>();
    /// <summary>
    /// Created lazily, on first use, as a component on this same GameObject.
    /// </summary>
    private AudioSourcePool _pool;

    private AudioSourcePool pool {
        get {
            if (_pool == null) {
                _pool = gameObject.AddComponent<AudioSourcePool>();
            }
            return _pool;
        }
    }

    public void Setup(IEnumerable<SoundEffectDefinition> sfxDefs)
    {
        soundEffectDefinitions = sfxDefs.Where(d => d != null).ToList();
        var beastUids = new HashSet<string>(GameManager.instance.beastModel.possibleBeasts.Select(d => d.uid));
        // Beast sounds also stay in soundEffectDefinitions, so a name lookup still finds them.
        // This line needs GameManager.instance and its beast model to be ready.
        beastSoundEffectDefinitions = soundEffectDefinitions.Where(d => beastUids.Contains(d.name)).ToList();
    }

    public SoundEffectDefinition GetDefinitionWithName(string name)
    {
        var definition = soundEffectDefinitions.FirstOrDefault(d => d.name == name);
        if (definition == null) {
            // After the warning the result is null, and the callers check for it.
            Logging.LogWarning("No sound effect named ", name);
        }
        return definition;
    }

    public void PlayDefinitionWithName(string name, float volume = 1f)
    {
        var definition = GetDefinitionWithName(name);
        if (definition != null) {
            PlayEffect(definition, 0, -1f, volume);
        }
    }

    /// <summary>
    /// Plays at the dspTime delay (now if it has passed), fading in over fadeDuration when that is positive.
    /// </summary>
    public void PlayEffect(SoundEffectDefinition definition, double delay = 0, float fadeDuration = -1f, float volume = 1f)
    {
        if (definition == null) {
            return;
        }
        // delay is an absolute dspTime, not an offset. With dspTime at 10.0, a delay of 10.5
        // starts at 10.5 and hands the pool 0.5 s. A delay of 0 has already passed, so the sound
        // starts now with 0.
        double start = System.Math.Max(delay, AudioSettings.dspTime);
        var source = pool.GetSource((float)(start - AudioSettings.dspTime), false);
        source.clip = definition.clip;
        source.loop = definition.loop;
        source.pitch = 1f;
        // The default fadeDuration of -1 means no fade, because Apply only fades when the duration
        // is positive. With a 2 s fade-in, the first Apply gives a volume of 0.
        var sound = new PlayingSound { definition = definition, source = source, volume = volume, fadeStart = Time.time, fadeDuration = fadeDuration };
        _playing.Add(sound);
        // Apply runs before PlayScheduled, so the source starts at its faded volume and not at
        // full volume.
        Apply(sound);
        source.PlayScheduled(start);
    }

    public void PlaySoundForBeast(Beast beast)
    {
        PlaySoundForBeast(beast.definition);
    }

    public void PlaySoundForBeast(BeastDefinition beastDefinition)
    {
        var definition = beastSoundEffectDefinitions.FirstOrDefault(d => d.name == beastDefinition.uid);
        if (definition != null) {
            PlayEffect(definition);
        }
    }

    public void StopSoundEffect(string name, float fadeDuration = -1f)
    {
        // The list is copied because entries are removed inside the loop. Sounds already fading
        // out are passed over, so a second stop does not restart their fade. A duration of zero or
        // less stops the sound at once.
        foreach (var sound in _playing.Where(s => s.definition.name == name && !s.fadingOut).ToList()) {
            if (fadeDuration > 0f) {
                sound.fadingOut = true;
                sound.fadeStart = Time.time;
                sound.fadeDuration = fadeDuration;
            } else {
                sound.source.Stop();
                _playing.Remove(sound);
            }
        }
    }

    public void StopSoundEffectForceFadeoutTime(string name, float fadeDuration = 0.5f)
    {
        StopSoundEffect(name, fadeDuration);
    }

    public void StopAll(float fadeDuration)
    {
        // Each name is stopped once, even if several copies of it are playing.
        foreach (var name in _playing.Select(s => s.definition.name).Distinct().ToList()) {
            StopSoundEffect(name, fadeDuration);
        }
    }

    public void SetPlayingSoundGain(string name, float gain)
    {
        foreach (var sound in _playing.Where(s => s.definition.name == name)) {
            sound.gain = gain;
            Apply(sound);
        }
    }

    public void SetPlayingSoundPitch(string name, float pitch)
    {
        foreach (var sound in _playing.Where(s => s.definition.name == name)) {
            sound.pitch = pitch;
            Apply(sound);
        }
    }

    public void SetPlayingSoundPitchRelative(string name, float pitchChange)
    {
        foreach (var sound in _playing.Where(s => s.definition.name == name)) {
            // The change adds up over calls: three calls of +0.05 take a pitch of 1 to 1.15, until
            // ResetPitchOffset sets it back to 1.
            sound.pitch += pitchChange;
            Apply(sound);
        }
    }

    public void ResetPitchOffset(string name)
    {
        SetPlayingSoundPitch(name, 1f);
    }

    private void Apply(PlayingSound sound)
    {
        float fade = 1f;
        if (sound.fadeDuration > 0f) {
            // Take a 2 s fade with 0.5 s gone: t is 0.25, so a fade-in gives 0.25 and a fade-out
            // 0.75. With a definition gain of 0.8, a play volume of 1 and a set gain of 0.5, a
            // fade-in gives a volume of 0.8×1×0.5×0.25 = 0.1.
            float t = Mathf.Clamp01((Time.time - sound.fadeStart) / sound.fadeDuration);
            fade = sound.fadingOut ? 1f - t : t;
        }
        sound.source.volume = sound.definition.gain * sound.volume * sound.gain * fade;
        sound.source.pitch = sound.pitch;
    }

    private void Update()
    {
        // The loop runs over a copy because entries are removed. An entry is dropped when its
        // fade-out time has passed (its source is stopped first), when its source is gone, or when
        // its source is no longer playing. A looping sound therefore stays until it is stopped.
        foreach (var sound in _playing.ToList()) {
            Apply(sound);
            bool faded = sound.fadingOut && Time.time - sound.fadeStart >= sound.fadeDuration;
            if (faded || sound.source == null || !sound.source.isPlaying) {
                if (faded && sound.source != null) {
                    sound.source.Stop();
                }
                _playing.Remove(sound);
            }
        }
    }
}
