// Stand-in for Unity's rendering, animation, audio and physics components. They draw, play and simulate nothing:
// they accept the calls and keep the state that the code reads back (a camera's size, an animator's parameters and
// state, an audio source's clip, volume and playing flag, a particle system's settings).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        public static Camera main { get { foreach (var c in FindObjectsOfType<Camera>()) if (c.CompareTag("MainCamera")) return c; return null; } }
        /// <summary>
        /// Always the main camera; in Unity current is the camera now rendering and is null outside
        /// rendering callbacks.
        /// </summary>
        public static Camera current { get { return main; } }
        public static Camera[] allCameras { get { return FindObjectsOfType<Camera>(); } }
        public float orthographicSize = 5f;
        public bool orthographic = true;
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f, farClipPlane = 1000f;
        public float depth;
        public Color backgroundColor = Color.black;
        public CameraClearFlags clearFlags = CameraClearFlags.SolidColor;
        public int cullingMask = -1;
        public Rect rect = new Rect(0, 0, 1, 1);
        public RenderTexture targetTexture;
        float? aspectOverride;
        public float aspect { get { return aspectOverride ?? pixelWidth / (float)pixelHeight; } set { aspectOverride = value; } }
        public void ResetAspect() { aspectOverride = null; }
        public int pixelWidth { get { return Mathf.RoundToInt(Screen.width * rect.width); } }
        public int pixelHeight { get { return Mathf.RoundToInt(Screen.height * rect.height); } }
        public Rect pixelRect { get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, pixelWidth, pixelHeight); } }
        public void Render() { }

        /// <summary>
        /// Treats every camera as orthographic and unrotated, whatever orthographic says, and adds
        /// p.z to the camera's z; Unity uses the full projection. With size 5, aspect 2 and the
        /// camera at the origin, (1, 0.5, 0) maps to (10, 0, 0).
        /// </summary>
        public Vector3 ViewportToWorldPoint(Vector3 p)
        {
            float h = orthographicSize * 2f, w = h * aspect;
            var c = transform.position;
            return new Vector3(c.x + (p.x - 0.5f) * w, c.y + (p.y - 0.5f) * h, c.z + p.z);
        }
        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            float h = orthographicSize * 2f, w = h * aspect;
            var c = transform.position;
            return new Vector3((p.x - c.x) / w + 0.5f, (p.y - c.y) / h + 0.5f, p.z - c.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 p) { return ViewportToWorldPoint(new Vector3((p.x - pixelRect.x) / pixelWidth, (p.y - pixelRect.y) / pixelHeight, p.z)); }
        public Vector3 WorldToScreenPoint(Vector3 p) { var v = WorldToViewportPoint(p); return new Vector3(v.x * pixelWidth + pixelRect.x, v.y * pixelHeight + pixelRect.y, v.z); }
        public Vector3 ScreenToViewportPoint(Vector3 p) { return new Vector3(p.x / pixelWidth, p.y / pixelHeight, p.z); }
        public Vector3 ViewportToScreenPoint(Vector3 p) { return new Vector3(p.x * pixelWidth, p.y * pixelHeight, p.z); }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Always returns a new shader with that name; Unity returns null when no shader has it.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
        public static int PropertyToID(string name) { return name.GetHashCode(); }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public Shader shader { get; set; }
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source.shader; foreach (var kv in source.values) values[kv.Key] = kv.Value; color = source.color; mainTexture = source.mainTexture; }
        /// <summary>
        /// color is tied to "_Color" through SetColor, but mainTexture and mainTextureOffset stay
        /// apart from SetTexture and SetTextureOffset on "_MainTex", which Unity treats as one
        /// property.
        /// </summary>
        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }
        public Vector2 mainTextureOffset { get; set; }
        public int renderQueue { get; set; }
        T Get<T>(string name, T fallback) { object v; return values.TryGetValue(name, out v) && v is T t ? t : fallback; }
        public void SetColor(string name, Color value) { values[name] = value; if (name == "_Color") color = value; }
        public Color GetColor(string name) { return Get(name, name == "_Color" ? color : Color.white); }
        public void SetFloat(string name, float value) { values[name] = value; }
        /// <summary>
        /// The value is stored under the id's digits, so GetFloat with the name finds nothing,
        /// unlike Unity, where id and name reach the same property.
        /// </summary>
        public void SetFloat(int id, float value) { values[id.ToString()] = value; }
        public float GetFloat(string name) { return Get(name, 0f); }
        public void SetInt(string name, int value) { values[name] = value; }
        public int GetInt(string name) { return Get(name, 0); }
        public void SetVector(string name, Vector4 value) { values[name] = value; }
        public Vector4 GetVector(string name) { return Get(name, Vector4.zero); }
        public void SetTexture(string name, Texture value) { values[name] = value; }
        public Texture GetTexture(string name) { return Get<Texture>(name, null); }
        public void SetTextureOffset(string name, Vector2 value) { values[name + "_ST"] = value; }
        public Vector2 GetTextureOffset(string name) { return Get(name + "_ST", Vector2.zero); }
        /// <summary>
        /// Always true; Unity reports whether the shader has the property.
        /// </summary>
        public bool HasProperty(string name) { return true; }
        public void EnableKeyword(string keyword) { values["kw:" + keyword] = true; }
        public void DisableKeyword(string keyword) { values.Remove("kw:" + keyword); }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
        public static RenderTexture active { get; set; }
        public bool Create() { return true; }
        public void Release() { }
        public void DiscardContents() { }
        public static RenderTexture GetTemporary(int width, int height, int depth = 0) { return new RenderTexture(width, height, depth); }
        public static void ReleaseTemporary(RenderTexture temp) { }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }
        Material mat;
        /// <summary>
        /// material and sharedMaterial are one object here, so changing either changes the other;
        /// in Unity reading material makes a per-renderer copy.
        /// </summary>
        public Material material { get { return mat ?? (mat = new Material((Shader)null)); } set { mat = value; } }
        public Material sharedMaterial { get { return material; } set { material = value; } }
        public Material[] materials { get { return new[] { material }; } set { if (value != null && value.Length > 0) material = value[0]; } }
        public Material[] sharedMaterials { get { return materials; } set { materials = value; } }
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingLayerID { get; set; }
        /// <summary>
        /// Centered on the position and sized by lossyScale alone, not by the mesh or sprite
        /// extents as in Unity.
        /// </summary>
        public Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public Vector2 size { get; set; } = Vector2.one;
    }

    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[0];
        public int positionCount { get { return points.Length; } set { Array.Resize(ref points, value); } }
        public void SetPosition(int index, Vector3 p) { points[index] = p; }
        public Vector3 GetPosition(int index) { return points[index]; }
        /// <summary>
        /// Replaces the array, so positionCount becomes positions.Length; in Unity positionCount
        /// stays as set and only that many positions are taken.
        /// </summary>
        public void SetPositions(Vector3[] positions) { points = (Vector3[])positions.Clone(); }
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public float startWidth { get; set; } = 1;
        public float endWidth { get; set; } = 1;
    }

    public class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public bool emitting { get; set; } = true;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public Gradient colorGradient { get; set; } = new Gradient();
        public void Clear() { }
    }

    [Serializable]
    public class Gradient
    {
        public GradientColorKey[] colorKeys = new GradientColorKey[0];
        public GradientAlphaKey[] alphaKeys = new GradientAlphaKey[0];
        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) { this.colorKeys = colorKeys; this.alphaKeys = alphaKeys; }
        /// <summary>
        /// Steps instead of blending: each channel takes the last key in array order whose time is
        /// at or before time, so with red at 0 and blue at 1, Evaluate(0.5) is red.
        /// </summary>
        public Color Evaluate(float time)
        {
            Color c = colorKeys.Length > 0 ? colorKeys[0].color : Color.white;
            foreach (var k in colorKeys) if (k.time <= time) c = k.color;
            float a = alphaKeys.Length > 0 ? alphaKeys[0].alpha : 1f;
            foreach (var k in alphaKeys) if (k.time <= time) a = k.alpha;
            c.a = a;
            return c;
        }
    }
    [Serializable] public struct GradientColorKey { public Color color; public float time; public GradientColorKey(Color col, float time) { color = col; this.time = time; } }
    [Serializable] public struct GradientAlphaKey { public float alpha, time; public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; } }

    public class MeshRenderer : Renderer { }

    public class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }
        public bool isTrigger { get; set; }
        public virtual bool OverlapPoint(Vector2 point) { return false; }
    }
    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
        public override bool OverlapPoint(Vector2 point)
        {
            var s = transform.lossyScale;
            return Vector2.Distance((Vector2)transform.TransformPoint(offset), point) <= radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y));
        }
    }
    /// <summary>
    /// OverlapPoint is not overridden, so a box never reports a hit, unlike Unity.
    /// </summary>
    public class BoxCollider2D : Collider2D { public Vector2 size = Vector2.one; }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }

    public class GUIStyle
    {
        public int fontSize { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public TextAnchor alignment { get; set; }
        public GUIStyle() { }
        /// <summary>
        /// Copies fontSize and alignment only; the copy gets a new normal state, while Unity copies
        /// every setting.
        /// </summary>
        public GUIStyle(GUIStyle other) { fontSize = other.fontSize; alignment = other.alignment; }
    }
    public class GUIStyleState { public Color textColor { get; set; } }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public class GUIContent { public string text; public GUIContent(string text) { this.text = text; } }
    public static class GUI
    {
        public static Color color { get; set; } = Color.white;
        /// <summary>The labels drawn in this frame's OnGUI, for the player's show.</summary>
        public static readonly List<string> Labels = new List<string>();
        public static void Label(Rect position, string text) { Labels.Add(text); }
        public static void Label(Rect position, string text, GUIStyle style) { Labels.Add(text); }
        public static bool Button(Rect position, string text) { return false; }
        public static GUISkin skin { get; } = new GUISkin();
    }
    public class GUISkin { public GUIStyle label { get; } = new GUIStyle(); public GUIStyle button { get; } = new GUIStyle(); }

    // ---- animation ----
    public class RuntimeAnimatorController : Object { public AnimationClip[] animationClips = new AnimationClip[0]; }
    public class AnimatorOverrideController : RuntimeAnimatorController { }
    public class AnimationClip : Object { public float length; public bool legacy; public float frameRate = 60; }
    public enum AnimatorCullingMode { AlwaysAnimate, CullUpdateTransforms, CullCompletely }
    public enum AnimatorUpdateMode { Normal, AnimatePhysics, UnscaledTime }

    public struct AnimatorStateInfo
    {
        internal string stateName;
        internal float time;
        public float normalizedTime { get { return time; } }
        /// <summary>
        /// length is always 1, so normalizedTime reads as seconds played times speed, not a
        /// fraction of the clip; loop is always false.
        /// </summary>
        public float length { get { return 1f; } }
        public float speed { get { return 1f; } }
        public bool loop { get { return false; } }
        public int shortNameHash { get { return Animator.StringToHash(stateName ?? ""); } }
        public int fullPathHash { get { return shortNameHash; } }
        public bool IsName(string name) { return stateName == name || (stateName != null && stateName.EndsWith("." + name)); }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        readonly HashSet<string> triggers = new HashSet<string>();
        string state = "";
        float stateStart;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }
        public AnimatorCullingMode cullingMode { get; set; }
        public AnimatorUpdateMode updateMode { get; set; }
        public bool isInitialized { get { return gameObject.activeInHierarchy; } }
        public bool keepAnimatorControllerStateOnDisable { get; set; }
        /// <summary>The last state played (for the player and tests).</summary>
        public string CurrentState { get { return state; } }

        /// <summary>
        /// Hashes differ from Unity's, so these ids match only other ids made here.
        /// </summary>
        public static int StringToHash(string name) { unchecked { int h = 17; foreach (char c in name) h = h * 31 + c; return h; } }
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            state = stateName;
            stateStart = Time.time - (float.IsInfinity(normalizedTime) ? 0f : normalizedTime);
        }
        /// <summary>
        /// A hash matching the current state keeps it; any other becomes a state named by its
        /// digits, so IsName with a real name then fails.
        /// </summary>
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) { Play(stateNameHash == StringToHash(state) ? state : stateNameHash.ToString(), layer, normalizedTime); }
        public void CrossFade(string stateName, float transitionDuration, int layer = -1, float normalizedTime = 0f) { Play(stateName, layer, normalizedTime); }
        public void Rebind() { parameters.Clear(); triggers.Clear(); }
        public void Update(float deltaTime) { stateStart -= deltaTime; }
        /// <summary>Jumps the current state to a time (the code's extension calls it).</summary>
        public void SetTime(double time) { stateStart = Time.time - (float)time; }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo { stateName = state, time = (Time.time - stateStart) * speed };
        }
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex) { return new AnimatorClipInfo[0]; }
        public bool IsInTransition(int layerIndex) { return false; }
        /// <summary>
        /// Stays set until ResetTrigger or Rebind, since nothing consumes it as a Unity transition
        /// does; ids are stored under their digits, apart from the name.
        /// </summary>
        public void SetTrigger(string name) { triggers.Add(name); parameters[name] = true; }
        public void SetTrigger(int id) { SetTrigger(id.ToString()); }
        public void ResetTrigger(string name) { triggers.Remove(name); parameters[name] = false; }
        public void ResetTrigger(int id) { ResetTrigger(id.ToString()); }
        public bool IsTriggerSet(string name) { return triggers.Contains(name); }
        public void SetBool(string name, bool value) { parameters[name] = value; }
        public void SetBool(int id, bool value) { parameters[id.ToString()] = value; }
        public bool GetBool(string name) { object v; return parameters.TryGetValue(name, out v) && v is bool b && b; }
        public void SetInteger(string name, int value) { parameters[name] = value; }
        public void SetInteger(int id, int value) { parameters[id.ToString()] = value; }
        public int GetInteger(string name) { object v; return parameters.TryGetValue(name, out v) && v is int i ? i : 0; }
        public void SetFloat(string name, float value) { parameters[name] = value; }
        public void SetFloat(int id, float value) { parameters[id.ToString()] = value; }
        public float GetFloat(string name) { object v; return parameters.TryGetValue(name, out v) && v is float f ? f : 0f; }
        public void SetLayerWeight(int layerIndex, float weight) { }
        public int layerCount { get { return 1; } }
    }
    public struct AnimatorClipInfo { public AnimationClip clip; public float weight; }

    public class Animation : Behaviour
    {
        public bool isPlaying { get; private set; }
        public AnimationClip clip { get; set; }
        public bool Play() { isPlaying = true; return true; }
        public bool Play(string animation) { isPlaying = true; return true; }
        public void Stop() { isPlaying = false; }
    }

    // ---- audio ----
    public enum AudioDataLoadState { Unloaded, Loading, Loaded, Failed }
    public enum AudioClipLoadType { DecompressOnLoad, CompressedInMemory, Streaming }
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public class AudioClip : Object
    {
        public float length { get; set; } = 1f;
        public int samples { get { return (int)(length * frequency); } }
        public int frequency { get; set; } = 44100;
        public int channels { get; set; } = 2;
        public AudioDataLoadState loadState { get; set; } = AudioDataLoadState.Loaded;
        public AudioClipLoadType loadType { get; set; }
        public bool preloadAudioData { get; set; } = true;
        public bool LoadAudioData() { loadState = AudioDataLoadState.Loaded; return true; }
        public bool UnloadAudioData() { return true; }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = lengthSamples / (float)frequency, channels = channels, frequency = frequency };
        }
    }

    public static class AudioSettings
    {
        public static double dspTime { get; internal set; }
        public static int outputSampleRate { get; set; } = 48000;
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }

    public class AudioSource : Behaviour
    {
        double scheduledStart = -1, scheduledEnd = -1;
        bool playing;
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public float panStereo { get; set; }
        public int priority { get; set; } = 128;
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }
        public bool ignoreListenerPause { get; set; }
        public bool bypassEffects { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
        public float time
        {
            // Seconds since the scheduled start times pitch, wrapped by clip length: a looping
            // 2-second clip started 3 seconds ago at pitch 1 reads 1.
            get { return isPlaying ? (float)((AudioSettings.dspTime - scheduledStart) * pitch % Math.Max(0.0001f, clip != null ? clip.length : 1f)) : 0f; }
            set { scheduledStart = AudioSettings.dspTime - value; }
        }
        public int timeSamples { get { return (int)(time * (clip != null ? clip.frequency : 44100)); } set { time = value / (float)(clip != null ? clip.frequency : 44100); } }
        /// <summary>Playing: a clip started (or its scheduled start has come), not stopped, not past its end, and not over unless it loops.</summary>
        public bool isPlaying
        {
            get
            {
                if (!playing || !isActiveAndEnabled || clip == null) return false;
                double now = AudioSettings.dspTime;
                if (now < scheduledStart) return true;
                if (scheduledEnd >= 0 && now >= scheduledEnd) return false;
                return loop || now < scheduledStart + clip.length / Math.Max(0.01f, Math.Abs(pitch));
            }
        }
        public void Play() { PlayScheduled(AudioSettings.dspTime); }
        public void Play(ulong delay) { PlayScheduled(AudioSettings.dspTime + delay / 44100.0); }
        public void PlayDelayed(float delay) { PlayScheduled(AudioSettings.dspTime + delay); }
        public void PlayScheduled(double time) { playing = true; scheduledStart = time; scheduledEnd = -1; }
        public void SetScheduledStartTime(double time) { scheduledStart = time; }
        public void SetScheduledEndTime(double time) { scheduledEnd = time; }
        /// <summary>
        /// Empty body: nothing is played or counted, unlike Unity, which plays the clip over
        /// whatever the source plays.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { }
        public void Stop() { playing = false; }
        /// <summary>
        /// Same as Stop here, and UnPause resumes on the clock, so time jumps on by the paused
        /// span; Unity resumes where it paused.
        /// </summary>
        public void Pause() { playing = false; }
        public void UnPause() { playing = true; }
    }

    // ---- particles ----
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public enum ParticleSystemSimulationSpace { Local, World, Custom }
    public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Circle = 10, Edge = 12 }
    public enum ParticleSystemCurveMode { Constant, Curve, TwoCurves, TwoConstants }
    public enum ParticleSystemGradientMode { Color, Gradient, TwoColors, TwoGradients, RandomColor }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode;
            public float constant, constantMin, constantMax, curveMultiplier;
            public AnimationCurve curve;
            public MinMaxCurve(float constant) { mode = ParticleSystemCurveMode.Constant; this.constant = constantMin = constantMax = constant; curveMultiplier = 1; curve = null; }
            public MinMaxCurve(float min, float max) { mode = ParticleSystemCurveMode.TwoConstants; constant = max; constantMin = min; constantMax = max; curveMultiplier = 1; curve = null; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) { mode = ParticleSystemCurveMode.Curve; constant = constantMin = constantMax = 0; curveMultiplier = multiplier; this.curve = curve; }
            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
            public float Evaluate(float time) { return mode == ParticleSystemCurveMode.Curve && curve != null ? curve.Evaluate(time) * curveMultiplier : constant; }
        }

        public struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode;
            public Color color, colorMin, colorMax;
            public Gradient gradient;
            public MinMaxGradient(Color color) { mode = ParticleSystemGradientMode.Color; this.color = colorMin = colorMax = color; gradient = null; }
            public MinMaxGradient(Color min, Color max) { mode = ParticleSystemGradientMode.TwoColors; color = max; colorMin = min; colorMax = max; gradient = null; }
            public MinMaxGradient(Gradient gradient) { mode = ParticleSystemGradientMode.Gradient; color = colorMin = colorMax = Color.white; this.gradient = gradient; }
            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
        }

        internal readonly Settings settings = new Settings();
        internal sealed class Settings
        {
            public MinMaxCurve startLifetime = 5f, startSpeed = 5f, startSize = 1f, startRotation = 0f, startDelay = 0f, gravityModifier = 0f;
            public MinMaxCurve rateOverTime = 10f, rateOverDistance = 0f;
            public MinMaxGradient startColor = Color.white;
            public float duration = 5f, simulationSpeed = 1f, radius = 1f, angle = 25f, arc = 360f;
            public bool loop = true, playOnAwake = true, emissionEnabled = true, shapeEnabled = true;
            public int maxParticles = 1000, burstCount;
            public ParticleSystemSimulationSpace simulationSpace;
            public ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
            public Vector3 position, rotation, scale = Vector3.one;
        }
        bool playing;
        float playStart, aliveUntil;
        public int particleCount { get; private set; }
        /// <summary>
        /// Nothing is simulated: particleCount changes only through Emit, Clear and a clearing
        /// Stop, and isEmitting is just the playing flag.
        /// </summary>
        public bool isPlaying { get { return playing; } }
        public bool isEmitting { get { return playing; } }
        public bool isStopped { get { return !playing && particleCount == 0; } }
        public bool isPaused { get; private set; }
        public float time { get { return playing ? Time.time - playStart : 0f; } set { playStart = Time.time - value; } }
        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }
        public ShapeModule shape { get { return new ShapeModule(this); } }
        /// <summary>
        /// These modules are fresh, unlinked structs on each read, so values written to them are
        /// lost; Unity's modules write through to the system.
        /// </summary>
        public ColorOverLifetimeModule colorOverLifetime { get { return new ColorOverLifetimeModule(); } }
        public VelocityOverLifetimeModule velocityOverLifetime { get { return new VelocityOverLifetimeModule(); } }
        public SizeOverLifetimeModule sizeOverLifetime { get { return new SizeOverLifetimeModule(); } }
        public TrailModule trails { get { return new TrailModule(); } }
        public NoiseModule noise { get { return new NoiseModule(); } }
        public TextureSheetAnimationModule textureSheetAnimation { get { return new TextureSheetAnimationModule(); } }

        IEnumerable<ParticleSystem> WithChildren(bool withChildren) { return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this }; }
        public void Play() { Play(true); }
        public void Play(bool withChildren) { foreach (var p in WithChildren(withChildren)) { p.playing = true; p.isPaused = false; p.playStart = Time.time; } }
        public void Stop() { Stop(true); }
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (var p in WithChildren(withChildren))
            {
                // what it emitted (playing, or on since it was switched on) dies out over the particles' lifetime
                if (p.playing || p.settings.playOnAwake && p.gameObject.activeInHierarchy) p.aliveUntil = Time.time + p.settings.startLifetime.constantMax;
                p.playing = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) { p.particleCount = 0; p.aliveUntil = 0; }
            }
        }
        /// <summary>
        /// Sets isPaused only: isPlaying stays true and time keeps running, while Unity stops the
        /// clock and reports not playing.
        /// </summary>
        public void Pause(bool withChildren = true) { foreach (var p in WithChildren(withChildren)) p.isPaused = true; }
        public void Clear(bool withChildren = true) { foreach (var p in WithChildren(withChildren)) { p.particleCount = 0; p.aliveUntil = 0; } }
        public void Emit(int count) { particleCount = Math.Min(settings.maxParticles, particleCount + count); }
        public void Emit(EmitParams emitParams, int count) { Emit(count); }
        public bool IsAlive(bool withChildren = true)
        {
            foreach (var p in WithChildren(withChildren)) if (p.playing || p.particleCount > 0 || Time.time < p.aliveUntil) return true;
            return false;
        }
        /// <summary>
        /// Only sets the start time back by t and pauses; no particles appear, and time reads 0
        /// unless the system was already playing.
        /// </summary>
        public void Simulate(float t, bool withChildren = true, bool restart = true, bool fixedTimeStep = true)
        {
            foreach (var p in WithChildren(withChildren)) { p.isPaused = true; p.playStart = Time.time - t; }
        }

        public struct EmitParams { public Vector3 position, velocity; public Color32 startColor; public float startSize, startLifetime; }
        public struct Burst { public float time; public short minCount, maxCount; public Burst(float time, short count) { this.time = time; minCount = maxCount = count; } }

        public struct MainModule
        {
            readonly ParticleSystem p;
            internal MainModule(ParticleSystem p) { this.p = p; }
            public MinMaxCurve startLifetime { get { return p.settings.startLifetime; } set { p.settings.startLifetime = value; } }
            /// <summary>
            /// Writing a multiplier replaces the curve with a constant of that value; in Unity it
            /// scales the curve and keeps its mode.
            /// </summary>
            public float startLifetimeMultiplier { get { return p.settings.startLifetime.constant; } set { p.settings.startLifetime = value; } }
            public MinMaxCurve startSpeed { get { return p.settings.startSpeed; } set { p.settings.startSpeed = value; } }
            public float startSpeedMultiplier { get { return p.settings.startSpeed.constant; } set { p.settings.startSpeed = value; } }
            public MinMaxCurve startSize { get { return p.settings.startSize; } set { p.settings.startSize = value; } }
            public float startSizeMultiplier { get { return p.settings.startSize.constant; } set { p.settings.startSize = value; } }
            public MinMaxCurve startRotation { get { return p.settings.startRotation; } set { p.settings.startRotation = value; } }
            public MinMaxCurve startDelay { get { return p.settings.startDelay; } set { p.settings.startDelay = value; } }
            public MinMaxCurve gravityModifier { get { return p.settings.gravityModifier; } set { p.settings.gravityModifier = value; } }
            public MinMaxGradient startColor { get { return p.settings.startColor; } set { p.settings.startColor = value; } }
            public float duration { get { return p.settings.duration; } set { p.settings.duration = value; } }
            public float simulationSpeed { get { return p.settings.simulationSpeed; } set { p.settings.simulationSpeed = value; } }
            public bool loop { get { return p.settings.loop; } set { p.settings.loop = value; } }
            public bool playOnAwake { get { return p.settings.playOnAwake; } set { p.settings.playOnAwake = value; } }
            public int maxParticles { get { return p.settings.maxParticles; } set { p.settings.maxParticles = value; } }
            public ParticleSystemSimulationSpace simulationSpace { get { return p.settings.simulationSpace; } set { p.settings.simulationSpace = value; } }
        }
        public struct EmissionModule
        {
            readonly ParticleSystem p;
            internal EmissionModule(ParticleSystem p) { this.p = p; }
            public bool enabled { get { return p.settings.emissionEnabled; } set { p.settings.emissionEnabled = value; } }
            public MinMaxCurve rateOverTime { get { return p.settings.rateOverTime; } set { p.settings.rateOverTime = value; } }
            public float rateOverTimeMultiplier { get { return p.settings.rateOverTime.constant; } set { p.settings.rateOverTime = value; } }
            public MinMaxCurve rateOverDistance { get { return p.settings.rateOverDistance; } set { p.settings.rateOverDistance = value; } }
            public int burstCount { get { return p.settings.burstCount; } set { p.settings.burstCount = value; } }
            public void SetBursts(Burst[] bursts) { p.settings.burstCount = bursts.Length; }
        }
        public struct ShapeModule
        {
            readonly ParticleSystem p;
            internal ShapeModule(ParticleSystem p) { this.p = p; }
            public bool enabled { get { return p.settings.shapeEnabled; } set { p.settings.shapeEnabled = value; } }
            public ParticleSystemShapeType shapeType { get { return p.settings.shapeType; } set { p.settings.shapeType = value; } }
            public float radius { get { return p.settings.radius; } set { p.settings.radius = value; } }
            public float angle { get { return p.settings.angle; } set { p.settings.angle = value; } }
            public float arc { get { return p.settings.arc; } set { p.settings.arc = value; } }
            public Vector3 position { get { return p.settings.position; } set { p.settings.position = value; } }
            public Vector3 rotation { get { return p.settings.rotation; } set { p.settings.rotation = value; } }
            public Vector3 scale { get { return p.settings.scale; } set { p.settings.scale = value; } }
        }
        public struct ColorOverLifetimeModule { public bool enabled { get; set; } public MinMaxGradient color { get; set; } }
        public struct VelocityOverLifetimeModule { public bool enabled { get; set; } public MinMaxCurve x { get; set; } public MinMaxCurve y { get; set; } public MinMaxCurve z { get; set; } }
        public struct SizeOverLifetimeModule { public bool enabled { get; set; } public MinMaxCurve size { get; set; } }
        public struct TrailModule { public bool enabled { get; set; } }
        public struct NoiseModule { public bool enabled { get; set; } public MinMaxCurve strength { get; set; } }
        public struct TextureSheetAnimationModule { public bool enabled { get; set; } }
    }

    public class ParticleSystemRenderer : Renderer
    {
        public Material trailMaterial { get; set; }
        public float lengthScale { get; set; } = 2f;
    }
}
