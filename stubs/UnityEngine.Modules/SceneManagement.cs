// Stand-in for UnityEngine.SceneManagement: a scene is built by the builder that the player registered under its
// name (Engine.RegisterScene); Single loads unload the other scenes, async loads complete on the next frame.
using System;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Subscribing to sceneLoaded does nothing here, so its handlers never run, and SetActiveScene
    /// changes no scene and only reports whether the scene is valid. Unity raises the event on each
    /// load and switches the active scene.
    /// </summary>
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        readonly SceneSlot slot;
        internal Scene(SceneSlot slot) { this.slot = slot; }
        public string name { get { return slot != null ? slot.name : null; } }
        public int buildIndex { get { return slot != null ? slot.buildIndex : -1; } }
        public bool isLoaded { get { return slot != null && slot.loaded; } }
        public bool IsValid() { return slot != null; }
        public GameObject[] GetRootGameObjects()
        {
            var s = slot;
            return System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Where(Engine.LiveObjects(), g => g.transform.parent == null && g.sceneSlot == s));
        }
        public static bool operator ==(Scene a, Scene b) { return a.slot == b.slot; }
        public static bool operator !=(Scene a, Scene b) { return a.slot != b.slot; }
        public override bool Equals(object o) { return o is Scene s && s.slot == slot; }
        public override int GetHashCode() { return slot != null ? slot.GetHashCode() : 0; }
    }

    public static class SceneManager
    {
        public static int sceneCount { get { return Engine.SceneCount; } }
        public static Scene GetSceneAt(int index) { return new Scene(Engine.SceneAt(index)); }
        public static Scene GetSceneByName(string name) { return new Scene(Engine.SceneByName(name)); }
        public static Scene GetActiveScene() { return new Scene(Engine.ActiveScene); }
        public static bool SetActiveScene(Scene scene) { return scene.IsValid(); }
        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { Engine.LoadScene(sceneName, mode == LoadSceneMode.Additive); }
        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            return Engine.Queue(new AsyncOperation(() => Engine.LoadScene(sceneName, mode == LoadSceneMode.Additive)));
        }
        public static AsyncOperation UnloadSceneAsync(string sceneName) { return Engine.Queue(new AsyncOperation(() => Engine.UnloadScene(Engine.SceneByName(sceneName)))); }
        public static AsyncOperation UnloadSceneAsync(Scene scene) { return UnloadSceneAsync(scene.name); }
        public static event Action<Scene, LoadSceneMode> sceneLoaded { add { } remove { } }
    }
}
