// Stand-in for UnityEngine's runtime services: Time (a simulated clock advanced by Engine.Frame), Debug (to standard
// output), Application, SystemInfo, Screen, Input (keys pressed by the player, the
// Input Manager's named axes and buttons on their keys, a swipe on a touchpad), Resources, AnimationCurve, the
// inspector attributes, TextAsset, Sprite, Texture2D, Font and WWW (file and http through the BCL).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's runtime statics over state shared by the whole process. Advance moves the
    /// clock one frame, and the key presses and swipes in Input are read against Time.frameCount.
    /// Debug sends each line through Application.Report to logMessageReceived and then keeps it in
    /// History. Time.Reset and Input.Reset clear the clock and the input, but not the logs, prefs
    /// or defined axes.
    /// </summary>
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get { return inFixed ? fixedDeltaTime : frameDelta; } }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static float fixedDeltaTime { get { return Engine.FixedStep; } set { Engine.FixedStep = value; } }
        public static float fixedTime { get { return time; } }
        /// <summary>
        /// Returns time, so unlike Unity it does not restart when a scene loads.
        /// </summary>
        public static float timeSinceLevelLoad { get { return time; } }
        public static int frameCount { get; private set; }
        public static int renderedFrameCount { get { return frameCount; } }
        public static float timeScale { get; set; } = 1f;
        /// <summary>
        /// Returns the last frame's scaled step with no smoothing, unlike Unity, which smooths
        /// deltaTime over recent frames.
        /// </summary>
        public static float smoothDeltaTime { get { return frameDelta; } }
        static float frameDelta;
        internal static bool inFixed;

        internal static void Advance(float step)
        {
            frameCount++;
            frameDelta = step * timeScale;
            time += frameDelta;
            unscaledDeltaTime = step;
            unscaledTime += step;
            realtimeSinceStartup += step;
            AudioSettings.dspTime += step;
        }
        internal static void Reset() { time = unscaledTime = realtimeSinceStartup = frameDelta = 0; frameCount = 0; timeScale = 1; AudioSettings.dspTime = 0; }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        public static bool isDebugBuild { get; set; } = true;
        /// <summary>Every line logged, for the player and the tests.</summary>
        public static readonly List<string> History = new List<string>();
        public static int ExceptionCount { get; private set; }
        static void Write(string prefix, object message, LogType type = LogType.Log)
        {
            string line = prefix + message;
            Application.Report(message as Exception, line, type);
            History.Add(line);
            if (History.Count > 5000) History.RemoveRange(0, 1000);
            if (Quiet) return;
            Console.Out.WriteLine(line);
        }
        /// <summary>Set by tests to keep standard output short.</summary>
        public static bool Quiet;
        public static void Log(object message) { Write("", message); }
        public static void Log(object message, Object context) { Write("", message); }
        public static void LogFormat(string format, params object[] args) { Write("", string.Format(format, args)); }
        /// <summary>
        /// Write defaults to LogType.Log, so warnings reach logMessageReceived as Log here, unlike
        /// Unity, which reports them as Warning.
        /// </summary>
        public static void LogWarning(object message) { Write("Warning: ", message); }
        public static void LogWarning(object message, Object context) { Write("Warning: ", message); }
        public static void LogWarningFormat(string format, params object[] args) { Write("Warning: ", string.Format(format, args)); }
        public static void LogError(object message) { Write("Error: ", message, LogType.Error); }
        public static void LogError(object message, Object context) { Write("Error: ", message, LogType.Error); }
        public static void LogErrorFormat(string format, params object[] args) { Write("Error: ", string.Format(format, args), LogType.Error); }
        public static void LogException(Exception exception) { ExceptionCount++; Write("Exception: ", exception, LogType.Exception); }
        public static void LogException(Exception exception, Object context) { LogException(exception); }
        /// <summary>
        /// A failed assertion is reported as LogType.Log here, unlike Unity, which reports it as
        /// LogType.Assert.
        /// </summary>
        public static void Assert(bool condition) { if (!condition) Write("Assertion failed", ""); }
        public static void Assert(bool condition, object message) { if (!condition) Write("Assertion failed: ", message); }
        /// <summary>
        /// DrawLine, DrawRay and Break do nothing here, while in Unity they draw in the Scene view
        /// or pause the editor.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default(Color), float duration = 0) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default(Color), float duration = 0) { }
        public static void Break() { }
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, tvOS = 31 }
    public enum SystemLanguage { English = 10, French = 14, German = 15, Spanish = 34, Unknown = 42 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        public static bool isEditor { get; set; }
        public static bool isPlaying { get; set; } = true;
        public static bool isMobilePlatform { get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; } }
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "game-data");
        /// <summary>
        /// dataPath and streamingAssetsPath both give persistentDataPath here, unlike Unity, where
        /// each names its own folder.
        /// </summary>
        public static string dataPath { get { return persistentDataPath; } }
        public static string streamingAssetsPath { get { return persistentDataPath; } }
        public static string temporaryCachePath { get { return Path.GetTempPath(); } }
        public static string version { get; set; } = "1.0";
        public static string productName { get; set; } = "Game";
        public static string identifier { get; set; } = "game";
        public static string unityVersion { get { return "stand-in"; } }
        public static int targetFrameRate { get; set; } = 60;
        public static bool runInBackground { get; set; }
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.NotReachable;
        /// <summary>Every URL opened, for the player and the tests.</summary>
        public static readonly List<string> OpenedUrls = new List<string>();
        /// <summary>
        /// Records and logs the URL without opening anything, unlike Unity, which hands it to the
        /// system.
        /// </summary>
        public static void OpenURL(string url) { OpenedUrls.Add(url); Debug.Log("[OpenURL] " + url); }
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        /// <summary>Every line logged, as Unity reports it to a crash reporter.</summary>
        public static event LogCallback logMessageReceived;
        internal static void Report(Exception exception, string line, LogType type)
        {
            logMessageReceived?.Invoke(exception != null ? exception.GetType().Name + ": " + exception.Message : line, exception?.StackTrace ?? "", type);
        }
        public static bool Quitting { get; private set; }
        /// <summary>
        /// Only sets Quitting and logs, unlike a Unity player, which closes the application.
        /// </summary>
        public static void Quit() { Quitting = true; Debug.Log("[Application] Quit"); }
    }

    public enum DeviceType { Unknown, Handheld, Console, Desktop }
    public static class SystemInfo
    {
        public static string deviceModel { get; set; } = "Stand-in PC";
        public static string deviceName { get; set; } = "stand-in";
        public static string deviceUniqueIdentifier { get; set; } = "00000000";
        public static string operatingSystem { get; set; } = Environment.OSVersion.ToString();
        public static bool supportsAccelerometer { get; set; }
        /// <summary>The device's answer to whether it supports augmented reality; this host has none.</summary>
        public static bool supportsAR { get; set; }
        public static DeviceType deviceType { get; set; } = DeviceType.Desktop;
        /// <summary>
        /// Always 4096, unlike Unity, which reports the device's memory.
        /// </summary>
        public static int systemMemorySize { get { return 4096; } }
    }

    public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation, Landscape = LandscapeLeft }
    public struct Resolution { public int width, height, refreshRate; }
    public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }
    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static float dpi { get; set; } = 96;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static Resolution currentResolution { get { return new Resolution { width = width, height = height, refreshRate = 60 }; } }
        public static bool fullScreen { get; set; } = true;
        public static Rect safeArea { get { return new Rect(0, 0, width, height); } }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public struct Touch
    {
        public int fingerId;
        public Vector2 position, deltaPosition;
        public TouchPhase phase;
        public int tapCount;
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>(), held = new HashSet<KeyCode>();
        public static bool backButtonLeavesApp { get; set; }
        static int downFrame = -1;
        /// <summary>The player presses a key: down for the next frame, held until released.</summary>
        public static void Press(KeyCode key) { down.Add(key); held.Add(key); downFrame = Time.frameCount + 1; }
        public static void Release(KeyCode key) { held.Remove(key); }
        static void Expire() { if (Time.frameCount > downFrame && down.Count > 0) { foreach (var k in down) held.Remove(k); down.Clear(); } }

        /// <summary>A named axis or button of the project's Input Manager settings, on its keys.</summary>
        public static void DefineAxis(string name, KeyCode positive, KeyCode negative) { keyAxes[name] = new[] { positive, negative }; }
        static readonly Dictionary<string, KeyCode[]> keyAxes = new Dictionary<string, KeyCode[]>();

        public static bool GetKeyDown(KeyCode key) { Expire(); return down.Contains(key); }
        public static bool GetKey(KeyCode key) { Expire(); return held.Contains(key); }
        /// <summary>
        /// Always false, unlike Unity, which returns true on the frame a key is released.
        /// </summary>
        public static bool GetKeyUp(KeyCode key) { return false; }
        public static bool GetButtonDown(string name) { KeyCode[] keys; return keyAxes.TryGetValue(name, out keys) && GetKeyDown(keys[0]); }
        public static bool GetButton(string name) { KeyCode[] keys; return keyAxes.TryGetValue(name, out keys) && GetKey(keys[0]); }
        /// <summary>
        /// An axis that was never defined gives 0 here, unlike Unity, which throws
        /// ArgumentException for an axis not set up in the Input Manager.
        /// </summary>
        public static float GetAxis(string name)
        {
            KeyCode[] keys;
            return keyAxes.TryGetValue(name, out keys) ? (GetKey(keys[0]) ? 1f : 0f) - (GetKey(keys[1]) ? 1f : 0f) : 0f;
        }

        /// <summary>A finger swipes across the touchpad by <paramref name="delta"/> in a fifth of a second from the next frame,
        /// stays there <paramref name="hold"/> seconds and lifts.</summary>
        public static void Swipe(Vector2 delta, float hold)
        {
            swipeDelta = delta;
            swipeStart = Time.frameCount + 1;
            swipeEnd = swipeStart + SwipeFrames + Mathf.RoundToInt(hold / Engine.FrameStep);
        }
        const int SwipeFrames = 12;
        static Vector2 swipeDelta;
        static int swipeStart, swipeEnd;
        internal static void Reset() { down.Clear(); held.Clear(); swipeEnd = 0; }
        /// <summary>
        /// Returns the same value as GetAxis, unlike Unity, where GetAxis is smoothed and
        /// GetAxisRaw is not.
        /// </summary>
        public static float GetAxisRaw(string name) { return GetAxis(name); }
        /// <summary>
        /// Mouse buttons always read false here, whatever the player does.
        /// </summary>
        public static bool GetMouseButtonDown(int button) { return false; }
        public static bool GetMouseButton(int button) { return false; }
        public static bool GetMouseButtonUp(int button) { return false; }
        public static Vector3 mousePosition { get; set; }
        public static int touchCount { get { return Time.frameCount >= swipeStart && Time.frameCount < swipeEnd ? 1 : 0; } }
        public static Touch GetTouch(int index)
        {
            if (index >= touchCount) throw new ArgumentException("Index out of bounds.");
            int frame = Time.frameCount - swipeStart;
            var step = frame < SwipeFrames ? swipeDelta / SwipeFrames : Vector2.zero;
            return new Touch
            {
                position = swipeDelta * Mathf.Min(frame + 1, SwipeFrames) / SwipeFrames,
                deltaPosition = step,
                phase = frame == 0 ? TouchPhase.Began : frame < SwipeFrames ? TouchPhase.Moved : TouchPhase.Stationary,
                tapCount = 1,
            };
        }
        public static Vector3 acceleration { get; set; }
        public static bool anyKeyDown { get { Expire(); return down.Count > 0; } }
        public static bool anyKey { get { Expire(); return held.Count > 0; } }
        public static bool multiTouchEnabled { get; set; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9, KeypadEnter = 271,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt, Menu = 319,
        Mouse0 = 323, Mouse1, Mouse2,
        JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4, JoystickButton5, JoystickButton6, JoystickButton7,
        JoystickButton8, JoystickButton9, JoystickButton10, JoystickButton11, JoystickButton12, JoystickButton13, JoystickButton14, JoystickButton15
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object { return Engine.LoadResource(path) as T; }
        public static Object Load(string path) { return Engine.LoadResource(path); }
        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return (ResourceRequest)Engine.Queue(new ResourceRequest(path)); }
        public static ResourceRequest LoadAsync(string path) { return (ResourceRequest)Engine.Queue(new ResourceRequest(path)); }
        public static AsyncOperation UnloadUnusedAssets() { return Engine.Queue(new AsyncOperation(null)); }
        /// <summary>
        /// Does nothing here, unlike Unity, which frees the asset's memory.
        /// </summary>
        public static void UnloadAsset(Object asset) { }
    }

    public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }

    [Serializable]
    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = outTangent = 0; }
        public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
    }

    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys;
        public WrapMode preWrapMode = WrapMode.ClampForever;
        public WrapMode postWrapMode = WrapMode.ClampForever;
        public AnimationCurve() { keys = new Keyframe[0]; }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }
        public int length { get { return keys.Length; } }
        public Keyframe this[int index] { get { return keys[index]; } }
        public int AddKey(float time, float value) { return AddKey(new Keyframe(time, value)); }
        public int AddKey(Keyframe key)
        {
            var list = keys.ToList(); list.Add(key); keys = list.OrderBy(k => k.time).ToArray();
            return Array.IndexOf(keys, key);
        }
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            float t = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0, t), new Keyframe(timeEnd, valueEnd, t, 0));
        }
        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
        }
        public static AnimationCurve Constant(float timeStart, float timeEnd, float value)
        {
            return new AnimationCurve(new Keyframe(timeStart, value), new Keyframe(timeEnd, value));
        }

        /// <summary>Hermite interpolation between keys, with the wrap modes applied outside them.</summary>
        public float Evaluate(float time)
        {
            if (keys.Length == 0) return 0;
            if (keys.Length == 1) return keys[0].value;
            float start = keys[0].time, end = keys[keys.Length - 1].time, len = end - start;
            if (time > end) time = Wrap(time, start, len, postWrapMode);
            else if (time < start) time = Wrap(time, start, len, preWrapMode);
            if (time <= start) return keys[0].value;
            if (time >= end) return keys[keys.Length - 1].value;
            int i = 0;
            while (i < keys.Length - 2 && time > keys[i + 1].time) i++;
            Keyframe a = keys[i], b = keys[i + 1];
            float dt = b.time - a.time;
            if (dt <= 0) return b.value;
            float t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
            return (2 * t3 - 3 * t2 + 1) * a.value + (t3 - 2 * t2 + t) * dt * a.outTangent + (-2 * t3 + 3 * t2) * b.value + (t3 - t2) * dt * b.inTangent;
        }
        static float Wrap(float time, float start, float len, WrapMode mode)
        {
            if (len <= 0) return start;
            if (mode == WrapMode.Loop) return start + Mathf.Repeat(time - start, len);
            if (mode == WrapMode.PingPong) return start + Mathf.PingPong(time - start, len);
            return time;
        }
    }

    // ---- inspector attributes: accepted, no effect outside the editor ----
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Property, AllowMultiple = true)]
    public class PropertyAttribute : Attribute { }
    public sealed class HeaderAttribute : PropertyAttribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }
    public sealed class SpaceAttribute : PropertyAttribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
    public sealed class TooltipAttribute : PropertyAttribute { public TooltipAttribute(string tooltip) { } }
    public sealed class RangeAttribute : PropertyAttribute { public RangeAttribute(float min, float max) { } }
    public sealed class MinAttribute : PropertyAttribute { public MinAttribute(float min) { } }
    public sealed class MultilineAttribute : PropertyAttribute { public MultilineAttribute() { } public MultilineAttribute(int lines) { } }
    public sealed class TextAreaAttribute : PropertyAttribute { public TextAreaAttribute() { } public TextAreaAttribute(int minLines, int maxLines) { } }
    public sealed class ContextMenuItemAttribute : PropertyAttribute { public ContextMenuItemAttribute(string name, string function) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Property)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)] public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } public ContextMenu(string itemName, bool isValidateFunction) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class CreateAssetMenuAttribute : Attribute { public string fileName { get; set; } public string menuName { get; set; } public int order { get; set; } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public sealed class RequireComponent : Attribute { public readonly Type type; public RequireComponent(Type requiredComponent) { type = requiredComponent; } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
    [AttributeUsage(AttributeTargets.Method)] public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute { }

    public class TextAsset : Object
    {
        readonly byte[] data;
        public TextAsset() : this("") { }
        public TextAsset(string text) { data = System.Text.Encoding.UTF8.GetBytes(text ?? ""); }
        public TextAsset(byte[] bytes) { data = bytes ?? new byte[0]; }
        public string text { get { return System.Text.Encoding.UTF8.GetString(data); } }
        public byte[] bytes { get { return data; } }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public class Texture2D : Texture
    {
        internal byte[] encoded;
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }
        /// <summary>Keeps the image and, as Unity does, takes its size (from a PNG's header).</summary>
        public bool LoadImage(byte[] data)
        {
            encoded = data;
            if (data != null && data.Length >= 24 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
                height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            }
            return data != null && data.Length > 0;
        }
        /// <summary>
        /// Gives the bytes last passed to LoadImage, or an empty array, unlike Unity, which encodes
        /// the texture's pixels.
        /// </summary>
        public byte[] EncodeToPNG() { return encoded ?? new byte[0]; }
        public void Apply() { }
        public void SetPixel(int x, int y, Color c) { }
        /// <summary>
        /// Always gives Color.clear because SetPixel stores nothing, unlike Unity, where a pixel
        /// that was set is read back.
        /// </summary>
        public Color GetPixel(int x, int y) { return Color.clear; }
        public void ReadPixels(Rect source, int destX, int destY) { }
        public static Texture2D whiteTexture { get { return new Texture2D(4, 4); } }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public Bounds bounds { get { return new Bounds(Vector3.zero, new Vector3(rect.width, rect.height, 0) / pixelsPerUnit); } }
        public float pixelsPerUnit { get; private set; } = 100;
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit };
        }
    }

    public class Font : Object { public Font() { } public Font(string name) { this.name = name; } }

    /// <summary>Stand-in for the old WWW class: file:// and plain paths are read from disk; http(s) through HttpClient.</summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        public string url { get; private set; }
        public byte[] bytes { get; private set; }
        public string error { get; private set; }
        public bool isDone { get; private set; }
        public string text { get { return bytes == null ? "" : System.Text.Encoding.UTF8.GetString(bytes); } }
        public Texture2D texture { get { var t = new Texture2D(2, 2); t.LoadImage(bytes); return t; } }
        System.Threading.Tasks.Task<byte[]> task;

        public WWW(string url)
        {
            this.url = url;
            try
            {
                if (url.StartsWith("http://") || url.StartsWith("https://"))
                {
                    var client = new System.Net.Http.HttpClient { Timeout = TimeSpan.FromSeconds(10) };
                    task = client.GetByteArrayAsync(url);
                }
                else { bytes = File.ReadAllBytes(url.StartsWith("file://") ? url.Substring(7) : url); isDone = true; }
            }
            catch (Exception ex) { error = ex.Message; isDone = true; }
        }
        public override bool keepWaiting
        {
            get
            {
                if (isDone) return false;
                // the answer is there by the frame after the request, as a local server's would be
                try { task.Wait(TimeSpan.FromSeconds(10)); } catch (AggregateException) { }
                if (task.IsFaulted || task.IsCanceled) error = task.Exception?.GetBaseException().Message ?? "cancelled";
                else bytes = task.Result;
                isDone = true;
                return false;
            }
        }
        public void LoadImageIntoTexture(Texture2D tex) { tex.LoadImage(bytes); }
        public void Dispose() { }
    }

    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public static int GetInt(string key, int defaultValue = 0) { object v; return values.TryGetValue(key, out v) ? (int)v : defaultValue; }
        public static void SetInt(string key, int value) { values[key] = value; }
        public static string GetString(string key, string defaultValue = "") { object v; return values.TryGetValue(key, out v) ? (string)v : defaultValue; }
        public static void SetString(string key, string value) { values[key] = value; }
        public static bool HasKey(string key) { return values.ContainsKey(key); }
        /// <summary>
        /// Does nothing, and values live only in memory for the process, unlike Unity, which writes
        /// them to disk.
        /// </summary>
        public static void Save() { }
    }
}
