// Stand-in for UnityEngine.Audio (mixers, groups and snapshots keep their parameters and the last snapshot) and
// UnityEngine.Video (a video player that keeps its state; a clip "plays" for its length of simulated time).
using System;
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    /// <summary>
    /// Audio mixers here accept any parameter name, and FindSnapshot returns a new snapshot for any
    /// name. Unity only knows exposed parameters and existing snapshots. Transitions switch at once
    /// to the snapshot with the highest weight, ignoring timeToReach, where Unity blends over time.
    /// </summary>
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public AudioMixerSnapshot CurrentSnapshot { get; internal set; }
        public bool SetFloat(string name, float value) { values[name] = value; return true; }
        public bool GetFloat(string name, out float value) { return values.TryGetValue(name, out value); }
        public bool ClearFloat(string name) { return values.Remove(name); }
        public AudioMixerSnapshot FindSnapshot(string name) { return new AudioMixerSnapshot { name = name, audioMixer = this }; }
        public void TransitionToSnapshots(AudioMixerSnapshot[] snapshots, float[] weights, float timeToReach)
        {
            float best = float.MinValue;
            for (int i = 0; i < snapshots.Length; i++) if (weights[i] > best) { best = weights[i]; CurrentSnapshot = snapshots[i]; }
        }
    }
    public class AudioMixerGroup : Object { public AudioMixer audioMixer { get; set; } }
    public class AudioMixerSnapshot : Object
    {
        public AudioMixer audioMixer { get; set; }
        public void TransitionTo(float timeToReach) { if (audioMixer != null) audioMixer.CurrentSnapshot = this; }
    }
}

namespace UnityEngine.Video
{
    public enum VideoRenderMode { CameraFarPlane, CameraNearPlane, RenderTexture, MaterialOverride, APIOnly }
    public enum VideoAudioOutputMode { None, AudioSource, Direct, APIOnly }
    public enum VideoSource { VideoClip, Url }

    public class VideoClip : Object
    {
        public double length { get; set; } = 10;
        public ushort audioTrackCount { get; set; } = 1;
        public ulong frameCount { get { return (ulong)(length * frameRate); } }
        public double frameRate { get; set; } = 30;
    }

    /// <summary>Plays its clip on the simulated clock: it prepares at once, and reaches its loop point each time the clip's
    /// length has passed (a behaviour of the stand-in's frame loop, so that it sees the frames).</summary>
    public class VideoPlayer : MonoBehaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);
        public event EventHandler prepareCompleted;
        public event EventHandler loopPointReached;
        public event EventHandler started;
        public event ErrorEventHandler errorReceived;
        public VideoClip clip { get; set; }
        public string url { get; set; }
        public VideoSource source { get; set; }
        public bool isLooping { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool waitForFirstFrame { get; set; } = true;
        public bool skipOnDrop { get; set; } = true;
        public Camera targetCamera { get; set; }
        public RenderTexture targetTexture { get; set; }
        public VideoRenderMode renderMode { get; set; }
        public VideoAudioOutputMode audioOutputMode { get; set; }
        public ushort controlledAudioTrackCount { get; set; }
        public float playbackSpeed { get; set; } = 1;
        public bool isPrepared { get; private set; }
        public bool isPlaying { get { return playing && (isLooping || clip == null || Time.time - startTime < clip.length); } }
        public bool isPaused { get { return !playing; } }
        public double time { get { return playing ? Time.time - startTime : 0; } set { startTime = Time.time - (float)value; } }
        /// <summary>
        /// Setting frame does nothing in this stub; Unity seeks to that frame.
        /// </summary>
        public long frame { get { return (long)(time * (clip != null ? clip.frameRate : 30)); } set { } }
        public Texture texture { get { return targetTexture; } }
        bool playing;
        float startTime;
        public void EnableAudioTrack(ushort trackIndex, bool enabled) { }
        public void SetTargetAudioSource(ushort trackIndex, AudioSource source) { }
        /// <summary>
        /// Completes at once and raises prepareCompleted synchronously, where Unity prepares
        /// asynchronously.
        /// </summary>
        public void Prepare() { isPrepared = true; prepareCompleted?.Invoke(this); }
        public void Play()
        {
            if (!isPrepared) Prepare();
            playing = true; startTime = Time.time;
            started?.Invoke(this);
        }
        public void Pause() { playing = false; }
        public void Stop() { playing = false; isPrepared = false; }
        void Update() { if (playing && clip != null && Time.time - startTime >= clip.length / playbackSpeed) ReachLoopPoint(); }
        void ReachLoopPoint() { if (!isLooping) playing = false; else startTime = Time.time; loopPointReached?.Invoke(this); }
        internal void RaiseError(string message) { errorReceived?.Invoke(this, message); }
    }
}
