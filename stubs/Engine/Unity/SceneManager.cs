// Stand-in for the Unity engine: scenes. A load makes an empty scene of that name at the end of the frame.
using System;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene : IEquatable<Scene>
    {
        readonly string sceneName;
        readonly int index;
        readonly int sceneHandle;

        internal Scene(string name, int buildIndex, int handle) { sceneName = name; index = buildIndex; sceneHandle = handle; }

        public string name { get { return sceneName; } }
        public int buildIndex { get { return index; } }
        public bool IsValid() { return sceneHandle != 0; }
        public GameObject[] GetRootGameObjects() { return StandIn.EngineLoop.RootObjects(this); }

        public bool Equals(Scene other) { return sceneHandle == other.sceneHandle; }
        public override bool Equals(object obj) { return obj is Scene s && Equals(s); }
        public override int GetHashCode() { return sceneHandle; }
        public static bool operator ==(Scene a, Scene b) { return a.sceneHandle == b.sceneHandle; }
        public static bool operator !=(Scene a, Scene b) { return a.sceneHandle != b.sceneHandle; }
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        internal static void ClearEvents() { sceneLoaded = null; sceneUnloaded = null; activeSceneChanged = null; }
        internal static void RaiseLoaded(Scene s, LoadSceneMode m) { sceneLoaded?.Invoke(s, m); }
        internal static void RaiseUnloaded(Scene s) { sceneUnloaded?.Invoke(s); }
        internal static void RaiseActiveChanged(Scene a, Scene b) { activeSceneChanged?.Invoke(a, b); }
        public static Scene GetActiveScene() { return StandIn.EngineLoop.ActiveScene; }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        /// <summary>
        /// The name is not checked against any build list, so an unknown name still loads, where
        /// Unity logs an error.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode) { StandIn.EngineLoop.QueueSceneLoad(sceneName, -1, mode); }
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { StandIn.EngineLoop.QueueSceneLoad(null, sceneBuildIndex, mode); }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}
