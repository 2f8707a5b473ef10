// Stand-in for the Unity player's runtime (not Unity API): the object registry, the lifecycle messages in
// Unity's order, coroutines, the simulated frame loop and clock, end-of-frame Destroy, Instantiate's deep
// clone, the inspector's serialized defaults, scenes built by registered builders and Resources entries.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Keeps all player state in static collections: live objects, behaviours listed per frame
    /// message, unstarted behaviours, coroutines, pending destroys and operations, and loaded
    /// scenes. Reset clears them. Frame advances the clock, completes queued operations and calls
    /// Start. It then runs the fixed steps, Update, coroutines, LateUpdate, OnGUI, end-of-frame
    /// coroutines and due destroys, in that order. Scene building and Instantiate raise a defer
    /// depth, so Awake and OnEnable reach a new tree only once the whole tree exists. Clone copies
    /// serialized fields and remaps references that point inside the copied tree to their copies.
    /// </summary>
    internal sealed class SceneSlot
    {
        public string name;
        public int buildIndex;
        public bool loaded = true;
    }

    public static class Engine
    {
        /// <summary>Simulated seconds that one frame advances the clocks.</summary>
        public static float FrameStep = 1f / 60f;
        public static float FixedStep = 0.02f;

        static readonly List<GameObject> objects = new List<GameObject>();
        /// <summary>The behaviours whose type has each per-frame message, in the order they were added.</summary>
        static readonly Dictionary<string, List<MonoBehaviour>> receivers = new[] { "FixedUpdate", "Update", "LateUpdate", "OnGUI" }.ToDictionary(m => m, m => new List<MonoBehaviour>());
        static readonly HashSet<MonoBehaviour> unstarted = new HashSet<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();
        static readonly List<AsyncOperation> pendingOperations = new List<AsyncOperation>();
        static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
        static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();
        static readonly List<SceneSlot> scenes = new List<SceneSlot>();
        static int deferDepth;
        static readonly List<GameObject> deferred = new List<GameObject>();
        static float fixedTime;

        internal static readonly SceneSlot DontDestroyScene = new SceneSlot { name = "DontDestroyOnLoad", buildIndex = -1 };
        internal static SceneSlot SceneForNewObjects { get { return loadingScene ?? (scenes.Count > 0 ? scenes[scenes.Count - 1] : DefaultScene()); } }
        static SceneSlot loadingScene;
        internal static bool PrefabBuilding { get { return prefabDepth > 0; } }
        static int prefabDepth;

        static SceneSlot DefaultScene()
        {
            var s = new SceneSlot { name = "Untitled", buildIndex = 0 };
            scenes.Add(s);
            return s;
        }

        // ---- registration (used by the player) ----
        public static void RegisterScene(string name, Action builder) { sceneBuilders[name] = builder; }
        public static bool HasScene(string name) { return sceneBuilders.ContainsKey(name); }
        public static void RegisterResource(string path, Object asset) { resources[path] = asset; }
        internal static Object LoadResource(string path) { Object o; return resources.TryGetValue(path, out o) ? o : null; }

        /// <summary>Builds a prefab asset: objects made inside <paramref name="build"/> are assets, outside every scene, with no lifecycle.</summary>
        public static GameObject Prefab(string name, Action<GameObject> build)
        {
            prefabDepth++;
            try
            {
                var go = new GameObject(name);
                build?.Invoke(go);
                return go;
            }
            finally { prefabDepth--; }
        }

        /// <summary>Forgets every object, scene, coroutine and the clocks: a fresh player.</summary>
        public static void Reset()
        {
            foreach (var go in objects) { go.destroyed = true; foreach (var c in go.components) c.destroyed = true; }
            objects.Clear(); foreach (var r in receivers.Values) r.Clear(); unstarted.Clear(); coroutines.Clear(); pendingDestroys.Clear(); pendingOperations.Clear();
            scenes.Clear(); deferred.Clear(); deferDepth = 0; fixedTime = 0; loadingScene = null;
            Time.Reset();
            Input.Reset();
            Random.InitState(Random.StartSeed);
        }

        internal static void Register(GameObject go) { objects.Add(go); }
        internal static IEnumerable<GameObject> LiveObjects() { return objects.Where(o => !o.destroyed).ToList(); }

        // ---- scenes ----
        internal static int SceneCount { get { return scenes.Count(s => s.loaded); } }
        internal static SceneSlot SceneAt(int index) { return scenes.Where(s => s.loaded).ElementAt(index); }
        internal static SceneSlot SceneByName(string name) { return scenes.LastOrDefault(s => s.loaded && s.name == name); }
        internal static SceneSlot ActiveScene { get { return scenes.FirstOrDefault(s => s.loaded) ?? DefaultScene(); } }

        /// <summary>
        /// The builder runs to completion inside this call, so the scene's objects exist when it
        /// returns. Unity's SceneManager.LoadScene instead finishes loading in the following frame.
        /// </summary>
        public static void LoadScene(string name, bool additive)
        {
            Action builder;
            if (!sceneBuilders.TryGetValue(name, out builder))
                throw new ArgumentException("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
            if (!additive)
                foreach (var s in scenes.Where(s => s.loaded).ToList()) UnloadScene(s);
            var slot = new SceneSlot { name = name, buildIndex = sceneBuilders.Keys.ToList().IndexOf(name) };
            scenes.Add(slot);
            var before = loadingScene;
            loadingScene = slot;
            BeginDefer();
            try { builder(); }
            finally { loadingScene = before; EndDefer(); }
        }

        internal static void UnloadScene(SceneSlot slot)
        {
            if (slot == null) return;
            slot.loaded = false;
            foreach (var go in objects.Where(o => !o.destroyed && o.transform.parent == null && o.sceneSlot == slot).ToList()) DestroyNow(go);
            scenes.Remove(slot);
        }

        internal static AsyncOperation Queue(AsyncOperation op) { pendingOperations.Add(op); return op; }

        // ---- lifecycle ----
        internal static void BeginDefer() { deferDepth++; }
        internal static void EndDefer()
        {
            if (--deferDepth > 0) return;
            var list = deferred.ToList();
            deferred.Clear();
            foreach (var go in list) Activate(go);
        }

        internal static Component NewComponent(Type type, GameObject go)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.owner = go;
            ApplySerializedDefaults(c);
            return c;
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (type == typeof(RectTransform) || typeof(EventSystems.UIBehaviour).IsAssignableFrom(type)
                || type.GetCustomAttributes<RequireComponent>(true).Any(r => r.type == typeof(RectTransform)))
                EnsureRectTransform(go);
            if (type == typeof(RectTransform)) return go.transform;
            var c = NewComponent(type, go);
            go.components.Add(c);
            foreach (var required in type.GetCustomAttributes<RequireComponent>(true))
                if (go.GetComponent(required.type) == null) AddComponent(go, required.type);
            if (c is MonoBehaviour mb) AddBehaviour(mb);
            if (go.activeInHierarchy)
            {
                if (deferDepth > 0) deferred.Add(go);
                else if (c is Behaviour b) Wake(b);
            }
            return c;
        }

        static void EnsureRectTransform(GameObject go)
        {
            var old = go.transform;
            if (old is RectTransform) return;
            var rt = (RectTransform)NewComponent(typeof(RectTransform), go);
            rt.parentTransform = old.parentTransform;
            if (old.parentTransform != null) old.parentTransform.children[old.parentTransform.children.IndexOf(old)] = rt;
            foreach (var c in old.children) { c.parentTransform = rt; rt.children.Add(c); }
            rt.localPosition = old.localPosition; rt.localRotation = old.localRotation; rt.localScale = old.localScale;
            go.components[0] = rt;
            old.destroyed = true;
        }

        static void Wake(Behaviour b)
        {
            if (b.destroyed || !b.gameObject.activeInHierarchy) return;
            if (!b.awoken) { b.awoken = true; SendMessage(b, "Awake"); }
            if (b.enabled && !b.enabledCalled && !b.destroyed && b.gameObject.activeInHierarchy) { b.enabledCalled = true; SendMessage(b, "OnEnable"); }
        }

        static void Sleep(Behaviour b)
        {
            if (b.enabledCalled) { b.enabledCalled = false; SendMessage(b, "OnDisable"); }
            if (b is MonoBehaviour mb) StopAllCoroutines(mb);
        }

        static void Activate(GameObject go)
        {
            if (go.destroyed || !go.activeInHierarchy) return;
            foreach (var c in go.components.ToList()) if (c is Behaviour b) Wake(b);
            foreach (Transform child in go.transform) Activate(child.gameObject);
        }

        static void Deactivate(GameObject go)
        {
            foreach (var c in go.components.ToList()) if (c is Behaviour b) Sleep(b);
            foreach (Transform child in go.transform) Deactivate(child.gameObject);
        }

        internal static void ActivationChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (now == wasActive) return;
            if (now) { if (deferDepth > 0) deferred.Add(go); else Activate(go); }
            else Deactivate(go);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!b.gameObject || !b.gameObject.activeInHierarchy) return;
            if (b.enabled) { if (deferDepth > 0) deferred.Add(b.gameObject); else Wake(b); }
            else if (b.enabledCalled) { b.enabledCalled = false; SendMessage(b, "OnDisable"); }
        }

        static readonly Dictionary<(Type, string), MethodInfo> messageCache = new Dictionary<(Type, string), MethodInfo>();
        internal static MethodInfo FindMessage(Type type, string name)
        {
            MethodInfo m;
            if (messageCache.TryGetValue((type, name), out m)) return m;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && m == null; t = t.BaseType)
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            messageCache[(type, name)] = m;
            return m;
        }

        /// <summary>Calls a message such as Awake or Update as Unity does; an IEnumerator Start runs as a coroutine. Exceptions are logged.</summary>
        public static void SendMessage(Object target, string name)
        {
            var m = FindMessage(target.GetType(), name);
            if (m == null) return;
            try
            {
                var result = m.Invoke(target, null);
                if (result is IEnumerator e && target is MonoBehaviour mb) StartCoroutine(mb, e);
            }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException); }
        }

        // ---- the frame loop ----
        /// <summary>Runs one frame: Start, FixedUpdate, Update, coroutines, LateUpdate, OnGUI, end of frame, Destroy.</summary>
        public static void Frame()
        {
            Time.Advance(FrameStep);
            foreach (var op in pendingOperations.ToList()) { pendingOperations.Remove(op); op.Complete(); }

            foreach (var b in unstarted.ToList())
                if (b.destroyed) unstarted.Remove(b);
                else if (!b.started && b.isActiveAndEnabled) { b.started = true; unstarted.Remove(b); SendMessage(b, "Start"); }
            while (fixedTime + FixedStep <= Time.time)
            {
                fixedTime += FixedStep;
                Time.inFixed = true;
                Send("FixedUpdate");
                Time.inFixed = false;
                RunCoroutines(CoroutinePhase.Fixed);
            }
            Send("Update");
            RunCoroutines(CoroutinePhase.Update);
            Send("LateUpdate");
            GUI.Labels.Clear();
            // OnGUI is sent exactly once per frame here. Unity calls OnGUI several times per
            // frame, once for each GUI event such as layout and repaint.
            Send("OnGUI");
            RunCoroutines(CoroutinePhase.EndOfFrame);
            ProcessDestroys();
        }

        /// <summary>Runs frames until <paramref name="seconds"/> of simulated time have passed.</summary>
        public static void Run(float seconds)
        {
            float end = Time.unscaledTime + seconds - FrameStep * 0.5f;
            do Frame(); while (Time.unscaledTime < end);
        }

        /// <summary>Sends a per-frame message to the started, active behaviours that have it.</summary>
        static void Send(string message)
        {
            foreach (var b in receivers[message].ToArray())
                if (!b.destroyed && b.started && b.isActiveAndEnabled) SendMessage(b, message);
        }

        static void AddBehaviour(MonoBehaviour mb)
        {
            unstarted.Add(mb);
            foreach (var r in receivers) if (FindMessage(mb.GetType(), r.Key) != null) r.Value.Add(mb);
        }

        // ---- coroutines ----
        internal enum CoroutinePhase { Update, Fixed, EndOfFrame }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            var co = new Coroutine(owner, routine);
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                co.done = true;
                return co;
            }
            coroutines.Add(co);
            Step(co);
            return co;
        }

        static void Step(Coroutine co)
        {
            while (!co.done)
            {
                var top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); Finish(co); return; }
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) { Finish(co); return; }
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
                co.Wait(y);
                return;
            }
        }

        static void Finish(Coroutine co) { co.done = true; coroutines.Remove(co); }

        static void RunCoroutines(CoroutinePhase phase)
        {
            foreach (var co in coroutines.ToList())
                if (!co.done && co.Ready(phase)) Step(co);
        }

        internal static void StopCoroutine(MonoBehaviour owner, Coroutine co) { if (co != null && co.owner == owner) Finish(co); }
        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var co in coroutines.Where(c => c.owner == owner && c.root == routine).ToList()) Finish(co);
        }
        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (var co in coroutines.Where(c => c.owner == owner).ToList()) Finish(co);
        }

        // ---- destroy ----
        internal static void ScheduleDestroy(Object obj, float delay) { pendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay)); }

        static void ProcessDestroys()
        {
            foreach (var pair in pendingDestroys.ToList())
            {
                if (pair.Value > Time.time) continue;
                pendingDestroys.Remove(pair);
                if (pair.Key) DestroyNow(pair.Key);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is GameObject go)
            {
                bool was = go.activeInHierarchy;
                foreach (Transform child in go.transform) DestroyNow(child.gameObject);
                foreach (var c in go.components.Skip(1).ToList()) DestroyComponent(c, was);
                var t = go.transform;
                if (t.parentTransform != null) t.parentTransform.children.Remove(t);
                t.destroyed = true;
                go.destroyed = true;
                objects.Remove(go);
            }
            else if (obj is Component c) { if (c is Transform) throw new InvalidOperationException("Can't destroy Transform component"); DestroyComponent(c, c.gameObject.activeInHierarchy); c.gameObject.components.Remove(c); }
            else obj.destroyed = true;
        }

        static void DestroyComponent(Component c, bool wasActive)
        {
            if (c is Behaviour b)
            {
                if (wasActive) Sleep(b);
                if (b.awoken) SendMessage(b, "OnDestroy");
                if (b is MonoBehaviour mb) { StopAllCoroutines(mb); foreach (var r in receivers.Values) r.Remove(mb); unstarted.Remove(mb); }
            }
            c.destroyed = true;
        }

        // ---- Instantiate ----
        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is ScriptableObject so)
            {
                var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                CopyFields(so, copy, new Dictionary<object, object>());
                copy.name = so.name + "(Clone)";
                return copy;
            }
            var sourceGo = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            BeginDefer();
            GameObject clone;
            try
            {
                clone = CloneTree(sourceGo, map);
                clone.name = sourceGo.name + "(Clone)";
                foreach (var pair in map.ToList())
                    if (pair.Key is Component src) CopyFields(src, (Component)pair.Value, map);
                var t = clone.transform;
                if (parent != null) t.SetParent(parent, worldPositionStays);
                if (position.HasValue) t.position = position.Value;
                if (rotation.HasValue) t.rotation = rotation.Value;
                if (clone.activeInHierarchy) deferred.Add(clone);
            }
            finally { EndDefer(); }
            return original is GameObject ? (Object)clone : (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name, false) { tag = src.tag, layer = src.layer };
            if (!src.activeSelf) go.SetActive(false);
            map[src] = go;
            if (src.transform is RectTransform) EnsureRectTransform(go);
            var st = src.transform; var dt = go.transform;
            map[st] = dt;
            dt.localPosition = st.localPosition; dt.localRotation = st.localRotation; dt.localScale = st.localScale;
            if (st is RectTransform sr && dt is RectTransform dr)
            { dr.anchorMin = sr.anchorMin; dr.anchorMax = sr.anchorMax; dr.pivot = sr.pivot; dr.sizeDelta = sr.sizeDelta; }
            foreach (var c in src.components.Skip(1))
            {
                if (c.destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.owner = go;
                go.components.Add(copy);
                if (copy is MonoBehaviour mb) AddBehaviour(mb);
                if (c is Behaviour sb && !sb.enabled) ((Behaviour)copy).enabled = false;
                map[c] = copy;
            }
            foreach (Transform child in st)
            {
                var cc = CloneTree(child.gameObject, map);
                cc.transform.parentTransform = dt;
                dt.children.Add(cc.transform);
            }
            return go;
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            foreach (var f in AllFields(src.GetType()))
            {
                if (f.IsInitOnly) continue;
                if (IsSerialized(f) || IsEngineState(f)) f.SetValue(dst, CopyValue(f.GetValue(src), f.FieldType, map, 0, f.GetValue(dst)));
            }
        }

        static bool IsEngineState(FieldInfo f)
        {
            // the stand-ins' own state (a text's string, an image's sprite) travels with the clone
            var asm = f.DeclaringType.Assembly;
            return asm == typeof(Engine).Assembly && f.DeclaringType != typeof(Object) && f.DeclaringType != typeof(Component)
                && f.DeclaringType != typeof(Behaviour) && f.DeclaringType != typeof(Transform) && f.DeclaringType != typeof(GameObject);
        }

        static object CopyValue(object value, Type declared, Dictionary<object, object> map, int depth, object existing = null)
        {
            if (value == null) return null;
            if (value is Object uo)
            {
                object mapped;
                return map.TryGetValue(uo, out mapped) ? mapped : uo;
            }
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string || depth > 10) return value;
            if (value is Array arr)
            {
                var copy = Array.CreateInstance(type.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) copy.SetValue(CopyValue(arr.GetValue(i), type.GetElementType(), map, depth + 1), i);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)value) list.Add(CopyValue(item, type.GetGenericArguments()[0], map, depth + 1));
                return list;
            }
            if (type.IsValueType || IsSerializableClass(type))
            {
                if (type.IsValueType && type.Assembly == typeof(Engine).Assembly) return value;
                var copy = type.IsValueType ? RuntimeHelpers.GetObjectValue(value) : existing != null && existing.GetType() == type ? existing : CreateUninitialised(type);
                foreach (var f in AllFields(type))
                    if (!f.IsInitOnly && (IsSerialized(f) || type.IsValueType)) f.SetValue(copy, CopyValue(f.GetValue(value), f.FieldType, map, depth + 1, type.IsValueType ? null : f.GetValue(copy)));
                return copy;
            }
            return value;
        }

        static object CreateUninitialised(Type type)
        {
            var ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(type);
        }

        internal static bool IsSerializableClass(Type t)
        {
            return t.IsClass && t.IsSerializable && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
                && !(t.Namespace ?? "").StartsWith("System") && t != typeof(string);
        }

        internal static IEnumerable<FieldInfo> AllFields(Type type)
        {
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                list.InsertRange(0, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
            return list;
        }

        internal static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsNotSerialized || f.IsInitOnly) return false;
            if (f.DeclaringType.Assembly == typeof(Engine).Assembly && f.DeclaringType.Namespace == "UnityEngine" && typeof(Object).IsAssignableFrom(f.DeclaringType)) return false;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) return false;
            var t = f.FieldType;
            return !typeof(Delegate).IsAssignableFrom(t) && !t.IsPointer && !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>));
        }

        /// <summary>What the inspector leaves in serialized fields: strings "", lists and arrays empty, [Serializable] classes constructed.</summary>
        internal static void ApplySerializedDefaults(object target) { ApplyDefaults(target, 0); }

        static void ApplyDefaults(object target, int depth)
        {
            if (depth > 7) return;
            foreach (var f in AllFields(target.GetType()))
            {
                if (!IsSerialized(f) || f.GetValue(target) != null) continue;
                var t = f.FieldType;
                if (t == typeof(string)) f.SetValue(target, "");
                else if (t.IsArray) f.SetValue(target, Array.CreateInstance(t.GetElementType(), 0));
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(target, Activator.CreateInstance(t));
                else if (IsSerializableClass(t) && !t.IsAbstract)
                {
                    var value = CreateUninitialised(t);
                    ApplyDefaults(value, depth + 1);
                    f.SetValue(target, value);
                }
            }
        }
    }

    public class YieldInstruction { public YieldInstruction() { } }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        object waitingOn;
        int yieldFrame;
        float resumeAt;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; root = routine; stack.Push(routine); }

        internal void Wait(object y)
        {
            waitingOn = y;
            yieldFrame = Time.frameCount;
            if (y is WaitForSeconds w) resumeAt = Time.time + w.seconds;
            else if (y is WaitForSecondsRealtime r) resumeAt = Time.realtimeSinceStartup + r.waitTime;
        }

        internal bool Ready(Engine.CoroutinePhase phase)
        {
            var y = waitingOn;
            if (y is WaitForEndOfFrame) return phase == Engine.CoroutinePhase.EndOfFrame;
            if (y is WaitForFixedUpdate) return phase == Engine.CoroutinePhase.Fixed;
            if (phase != Engine.CoroutinePhase.Update || Time.frameCount == yieldFrame && !(y is Coroutine)) return false;
            if (y is WaitForSeconds) return Time.time >= resumeAt;
            if (y is WaitForSecondsRealtime) return Time.realtimeSinceStartup >= resumeAt;
            if (y is Coroutine c) return c.done && Time.frameCount > yieldFrame;
            if (y is CustomYieldInstruction custom) return !custom.keepWaiting;
            if (y is AsyncOperation op) return op.isDone;
            return true;
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }
    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        public float waitTime;
        readonly float until;
        public WaitForSecondsRealtime(float time) { waitTime = time; until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting { get { return Time.realtimeSinceStartup < until; } }
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return predicate(); } }
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return !predicate(); } }
    }

    public class AsyncOperation : YieldInstruction
    {
        readonly Action work;
        public bool isDone { get; private set; }
        /// <summary>
        /// Progress jumps straight from 0 to 1 on completion here. Unity reports intermediate
        /// values while an operation runs.
        /// </summary>
        public float progress { get { return isDone ? 1f : 0f; } }
        /// <summary>
        /// Nothing here reads this flag, so a scene operation completes whether it is true or
        /// false. In Unity, setting it to false holds a scene load at 0.9 progress with isDone
        /// still false.
        /// </summary>
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }
        /// <summary>
        /// Complete raises this event only once. A handler added after that is never called here,
        /// whereas Unity calls a handler added after completion right away.
        /// </summary>
        public event Action<AsyncOperation> completed;
        internal AsyncOperation(Action work) { this.work = work; }
        internal void Complete()
        {
            try { work?.Invoke(); }
            finally { isDone = true; completed?.Invoke(this); }
        }
    }

    public sealed class ResourceRequest : AsyncOperation
    {
        internal Object loaded;
        internal ResourceRequest(string path) : base(null) { loaded = Engine.LoadResource(path); }
        public Object asset { get { return loaded; } }
    }
}
