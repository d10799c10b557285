// Stand-in for the Unity engine: the player loop. Tests and the host run frames through EngineLoop.Frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace StandIn
{
    /// <summary>Finds and calls Unity message methods (Awake, Update, ...) at any access level.</summary>
    public static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();

        public static MethodInfo Find(Type type, string name)
        {
            lock (cache)
            {
                if (cache.TryGetValue((type, name), out var m)) return m;
                for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(x => x.Name == name && x.GetParameters().Length <= 1).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
                    if (m != null) break;
                }
                cache[(type, name)] = m;
                return m;
            }
        }

        public static bool Has(MonoBehaviour mb, string name) { return Find(mb.GetType(), name) != null; }

        /// <summary>Calls the message; an exception is logged as Unity does and the loop goes on.</summary>
        public static object Call(MonoBehaviour mb, string name, params object[] args)
        {
            var m = Find(mb.GetType(), name);
            if (m == null) return null;
            var ps = m.GetParameters();
            object[] a = ps.Length == 0 ? null : new[] { args.Length > 0 ? args[0] : (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) };
            try
            {
                var r = m.Invoke(m.IsStatic ? null : mb, a);
                if (r is IEnumerator e && name == "Start") EngineLoop.StartCoroutine(mb, e, null);
                return r;
            }
            catch (TargetInvocationException ex) { EngineLoop.Report(ex.InnerException ?? ex); return null; }
        }
    }

    public static class EngineLoop
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Behaviour> toStart = new List<Behaviour>();
        static readonly List<UnityEngine.Object> toDestroy = new List<UnityEngine.Object>();
        static readonly List<(UnityEngine.Object obj, float time)> destroyLater = new List<(UnityEngine.Object, float)>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        static readonly List<(string name, int index, LoadSceneMode mode, AsyncOperation op, Action populate)> sceneLoads = new List<(string, int, LoadSceneMode, AsyncOperation, Action)>();
        static readonly List<Scene> loadedScenes = new List<Scene>();
        static readonly List<Action> mainThreadQueue = new List<Action>();
        static int sceneHandles;
        static bool inFrame, focused;

        class InvokeEntry { public MonoBehaviour owner; public string method; public float due; public float repeat; }

        /// <summary>Scene names by build index; a scene loaded by a name not in the list is added to it.</summary>
        public static readonly List<string> BuildScenes = new List<string>();
        /// <summary>Exceptions thrown by game code inside the loop, logged as Unity does.</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();
        /// <summary>Every line written through Debug.</summary>
        public static readonly List<string> Log = new List<string>();
        /// <summary>URLs passed to Application.OpenURL.</summary>
        public static readonly List<string> OpenedUrls = new List<string>();
        public static bool QuitRequested;
        public static Scene DontDestroyScene;
        static Scene activeScene;
        internal static Scene ActiveSceneForNewObjects { get { return activeScene; } }

        public static void Report(Exception ex) { Exceptions.Add(ex); Debug.LogException(ex); }

        /// <summary>Forgets every object, scene, time, input and PlayerPrefs state. Live objects are destroyed first, as on
        /// leaving play mode (OnDisable, OnDestroy), so static events they subscribed to don't reach the next start.</summary>
        public static void Reset()
        {
            foreach (var go in objects.Where(g => !g.destroyed && g.transform.parent == null).ToArray())
                try { go.DestroyNow(); } catch (Exception ex) { Debug.LogException(ex); }
            foreach (var go in objects.ToArray()) { go.destroyed = true; foreach (var c in go.components) c.destroyed = true; }
            objects.Clear(); toStart.Clear(); toDestroy.Clear(); destroyLater.Clear(); coroutines.Clear(); invokes.Clear();
            sceneLoads.Clear(); loadedScenes.Clear(); BuildScenes.Clear(); Exceptions.Clear(); Log.Clear(); OpenedUrls.Clear();
            lock (mainThreadQueue) mainThreadQueue.Clear();
            QuitRequested = false;
            focused = false;
            sceneHandles = 0;
            DontDestroyScene = new Scene("DontDestroyOnLoad", -1, ++sceneHandles);
            activeScene = default;
            SceneManager.ClearEvents();
            Time.Reset();
            InputFeed.Reset();
            ResetHooks?.Invoke();
        }

        /// <summary>Other stand-ins (PlayerPrefs, network) clear their state here.</summary>
        public static event Action ResetHooks;

        /// <summary>Starts the game as the player does: BeforeSceneLoad methods, the first scene, then AfterSceneLoad methods.</summary>
        /// <param name="populate">Puts the scene's objects in place, as the scene file would, before AfterSceneLoad methods run.</param>
        public static void Boot(string scene, Action populate = null, params Assembly[] assemblies)
        {
            var methods = RuntimeInitMethods(assemblies);
            // The four early kinds run together in the order the methods were found, not one phase
            // after another as in Unity (SubsystemRegistration, AfterAssembliesLoaded,
            // BeforeSplashScreen, then BeforeSceneLoad).
            foreach (var m in methods.Where(x => x.type == RuntimeInitializeLoadType.BeforeSceneLoad || x.type == RuntimeInitializeLoadType.SubsystemRegistration || x.type == RuntimeInitializeLoadType.AfterAssembliesLoaded || x.type == RuntimeInitializeLoadType.BeforeSplashScreen)) Invoke(m.method);
            LoadSceneNow(scene, -1, LoadSceneMode.Single, populate);
            foreach (var m in methods.Where(x => x.type == RuntimeInitializeLoadType.AfterSceneLoad)) Invoke(m.method);
        }

        static void Invoke(MethodInfo m)
        {
            try { m.Invoke(null, null); } catch (TargetInvocationException ex) { Report(ex.InnerException); }
        }

        static List<(MethodInfo method, RuntimeInitializeLoadType type)> RuntimeInitMethods(Assembly[] assemblies)
        {
            if (assemblies == null || assemblies.Length == 0)
            {
                try { Assembly.Load("Game"); } catch (Exception) { }
                assemblies = AppDomain.CurrentDomain.GetAssemblies()
                    .Where(a => a.GetReferencedAssemblies().Any(r => r.Name == typeof(GameObject).Assembly.GetName().Name)).ToArray();
            }
            var list = new List<(MethodInfo, RuntimeInitializeLoadType)>();
            foreach (var a in assemblies)
            {
                Type[] types;
                try { types = a.GetTypes(); } catch (ReflectionTypeLoadException ex) { types = ex.Types.Where(t => t != null).ToArray(); }
                foreach (var t in types)
                    foreach (var m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var at = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                        if (at != null && m.GetParameters().Length == 0) list.Add((m, at.loadType));
                    }
            }
            return list;
        }

        // ---------------------------------------------------------------- objects
        internal static void Register(GameObject go) { objects.Add(go); }
        internal static void Unregister(GameObject go) { objects.Remove(go); }
        public static IEnumerable<GameObject> AllGameObjects() { return objects.Where(g => !g.destroyed).ToList(); }
        public static GameObject[] RootObjects(Scene scene) { return objects.Where(g => !g.destroyed && g.transform.parent == null && g.scene == scene).ToArray(); }
        internal static int RootIndex(GameObject go) { return Array.IndexOf(RootObjects(go.scene), go); }
        internal static void QueueStart(Behaviour b) { if (!toStart.Contains(b)) toStart.Add(b); }
        internal static void QueueDestroy(UnityEngine.Object o) { toDestroy.Add(o); }
        internal static void DestroyLater(UnityEngine.Object o, float time) { destroyLater.Add((o, time)); }

        /// <summary>Runs an action on the frame loop's thread at the start of the next frame.</summary>
        public static void Post(Action a) { lock (mainThreadQueue) mainThreadQueue.Add(a); }

        /// <summary>Runs the actions posted so far: at the start of each frame, or at once where a stand-in must have the answers now.</summary>
        public static void RunPosted()
        {
            Action[] posted;
            lock (mainThreadQueue) { posted = mainThreadQueue.ToArray(); mainThreadQueue.Clear(); }
            foreach (var a in posted) try { a(); } catch (Exception ex) { Report(ex); }
        }

        // ---------------------------------------------------------------- frames
        public static void Frames(int n) { for (int i = 0; i < n; i++) Frame(); }

        /// <summary>Runs frames until the condition holds or the frame count runs out; returns whether it held.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames = 600, int sleepMs = 0)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                Frame();
                if (sleepMs > 0) System.Threading.Thread.Sleep(sleepMs);
            }
            return condition();
        }

        public static void Frame()
        {
            if (inFrame) throw new InvalidOperationException("Frame() re-entered");
            inFrame = true;
            try
            {
                Time.Advance();
                InputFeed.BeginFrame();
                RunPosted();
                // No FixedUpdate message is ever sent, and physics advances once per frame by
                // deltaTime; Unity calls FixedUpdate and steps physics at fixedDeltaTime
                // intervals, zero or more times per frame.
                Physics.Simulate(Time.deltaTime);
                // As in Unity, a behaviour's Start comes before the frame's coroutines and invokes resume.
                RunStarts();
                RunInvokes();
                // Coroutines waiting on null, WaitForSeconds, another coroutine or an operation
                // resume here, before Update, while Unity resumes them after every Update and
                // before LateUpdate.
                RunCoroutines(false);
                // The player's window has focus from the first frame on.
                if (!focused) { focused = true; foreach (var b in Behaviours()) if (b is MonoBehaviour mb) Messages.Call(mb, "OnApplicationFocus", true); }
                foreach (var b in Behaviours()) if (b.started && b.isActiveAndEnabled && b is MonoBehaviour mb) Messages.Call(mb, "Update");
                foreach (var b in Behaviours()) if (b.started && b.isActiveAndEnabled && b is MonoBehaviour mb) Messages.Call(mb, "LateUpdate");
                // Nothing is rendered: a behaviour on a Camera object gets OnPreRender and
                // OnPostRender back to back, where in Unity the camera draws the scene between
                // them.
                foreach (var b in Behaviours()) if (b.started && b.isActiveAndEnabled && b is MonoBehaviour mb && (Messages.Has(mb, "OnPreRender") || Messages.Has(mb, "OnPostRender")) && b.GetComponent<Camera>() != null) { Messages.Call(mb, "OnPreRender"); Messages.Call(mb, "OnPostRender"); }
                RunCoroutines(true);
                RunDestroys();
                RunSceneLoads();
                InputFeed.EndFrame();
            }
            finally { inFrame = false; }
        }

        /// <summary>The player quits: OnApplicationQuit on every behaviour of the live objects.</summary>
        public static void Quit() { foreach (var b in Behaviours()) if (b is MonoBehaviour mb) Messages.Call(mb, "OnApplicationQuit"); }

        static List<Behaviour> Behaviours()
        {
            var list = new List<Behaviour>();
            foreach (var go in objects.ToArray())
                if (!go.destroyed && go.activeInHierarchy)
                    foreach (var c in go.components) if (c is Behaviour b && !b.destroyed) list.Add(b);
            return list;
        }

        static void RunStarts()
        {
            while (toStart.Count > 0)
            {
                var batch = toStart.ToArray();
                toStart.Clear();
                foreach (var b in batch)
                {
                    if (b.destroyed || b.started) continue;
                    if (!b.isActiveAndEnabled) continue;
                    b.started = true;
                    b.OnEngineStart();
                }
            }
        }

        static void RunDestroys()
        {
            for (int i = destroyLater.Count - 1; i >= 0; i--)
                if (destroyLater[i].time <= Time.time) { UnityEngine.Object.Destroy(destroyLater[i].obj); destroyLater.RemoveAt(i); }
            while (toDestroy.Count > 0)
            {
                var batch = toDestroy.ToArray();
                toDestroy.Clear();
                foreach (var o in batch) if (!o.destroyed) o.DestroyNow();
            }
        }

        // ---------------------------------------------------------------- coroutines
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var c = new Coroutine(owner, routine) { methodName = methodName };
            coroutines.Add(c);
            c.Step();
            return c;
        }

        internal static void StopCoroutine(Coroutine c) { c.done = true; coroutines.Remove(c); }
        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> match)
        {
            foreach (var c in coroutines.Where(x => x.owner == (object)owner && (match == null || match(x))).ToList()) StopCoroutine(c);
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var c in coroutines.ToArray())
            {
                if (c.done) continue;
                if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) { StopCoroutine(c); continue; }
                if (c.Ready(endOfFrame)) c.Step();
                if (c.done) coroutines.Remove(c);
            }
        }

        // ---------------------------------------------------------------- invokes
        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
        {
            invokes.Add(new InvokeEntry { owner = owner, method = method, due = Time.time + Math.Max(0f, time), repeat = repeat });
        }
        internal static void CancelInvokes(MonoBehaviour owner, string method) { invokes.RemoveAll(i => i.owner == (object)owner && (method == null || i.method == method)); }

        static void RunInvokes()
        {
            foreach (var i in invokes.ToArray())
            {
                if (!invokes.Contains(i) || i.due > Time.time) continue;
                if (i.owner.destroyed) { invokes.Remove(i); continue; }
                if (i.repeat > 0f) i.due += i.repeat; else invokes.Remove(i);
                if (i.owner.gameObject.activeInHierarchy || i.repeat <= 0f) Messages.Call(i.owner, i.method);
            }
        }

        // ---------------------------------------------------------------- scenes
        internal static Scene ActiveScene { get { return activeScene; } set { activeScene = value; } }

        internal static AsyncOperation QueueSceneLoad(string name, int index, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            sceneLoads.Add((name, index, mode, op, null));
            return op;
        }

        /// <summary>Puts parts in the scene as a scene file holding them would: each component type on a new GameObject of its
        /// name, an instance of each prefab path of Resources.</summary>
        public static void Place(IEnumerable<object> parts)
        {
            foreach (var p in parts)
            {
                if (p is Type t) new GameObject(t.Name).AddComponent(t);
                else UnityEngine.Object.Instantiate(Resources.Load<GameObject>((string)p)).name = System.IO.Path.GetFileName((string)p);
            }
        }

        /// <summary>Loads the scene at the end of the frame as SceneManager.LoadScene does, with the scene's own objects (populate).</summary>
        public static void LoadScene(string name, Action populate) { sceneLoads.Add((name, -1, LoadSceneMode.Single, new AsyncOperation(), populate)); }

        static void RunSceneLoads()
        {
            while (sceneLoads.Count > 0)
            {
                var l = sceneLoads[0];
                sceneLoads.RemoveAt(0);
                LoadSceneNow(l.name, l.index, l.mode, l.populate);
                l.op.Complete();
            }
        }

        public static int IndexOfScene(string name)
        {
            int i = BuildScenes.IndexOf(name);
            // Unity will not load a scene that is missing from the build settings, but here an
            // unknown name is appended and takes the next index.
            if (i < 0) { BuildScenes.Add(name); i = BuildScenes.Count - 1; }
            return i;
        }

        /// <summary>As in Unity, sceneLoaded comes after the scene's own objects (populate) are in place.</summary>
        static void LoadSceneNow(string name, int index, LoadSceneMode mode, Action populate = null)
        {
            // An index out of range gives a scene named Scene followed by the index, where Unity
            // reports an error.
            if (name == null) name = index >= 0 && index < BuildScenes.Count ? BuildScenes[index] : "Scene" + index;
            index = IndexOfScene(name);
            if (mode == LoadSceneMode.Single)
            {
                foreach (var s in loadedScenes.ToArray())
                {
                    foreach (var go in RootObjects(s)) go.DestroyNow();
                    loadedScenes.Remove(s);
                    SceneManager.RaiseUnloaded(s);
                }
            }
            var scene = new Scene(name, index, ++sceneHandles);
            loadedScenes.Add(scene);
            var old = activeScene;
            if (mode == LoadSceneMode.Single || !old.IsValid()) { activeScene = scene; SceneManager.RaiseActiveChanged(old, scene); }
            if (populate != null) try { populate(); } catch (Exception ex) { Report(ex); }
            SceneManager.RaiseLoaded(scene, mode);
        }
    }
}

namespace UnityEngine
{
    public enum RuntimeInitializeLoadType { AfterSceneLoad, BeforeSceneLoad, AfterAssembliesLoaded, BeforeSplashScreen, SubsystemRegistration }

    [AttributeUsage(AttributeTargets.Method)]
    public class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeOnLoadMethodAttribute() { loadType = RuntimeInitializeLoadType.AfterSceneLoad; }
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { this.loadType = loadType; }
        public RuntimeInitializeLoadType loadType { get; private set; }
    }

    public static class Time
    {
        public const float Step = 1f / 60f;
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; private set; }

        internal static void Reset() { time = deltaTime = unscaledTime = unscaledDeltaTime = realtimeSinceStartup = 0f; frameCount = 0; fixedDeltaTime = 0.02f; }
        internal static void Advance()
        {
            frameCount++;
            // Every frame lasts exactly 1/60 s, and realtimeSinceStartup grows by the same step
            // instead of following the wall clock as in Unity; there is no timeScale, so deltaTime
            // always equals unscaledDeltaTime.
            unscaledDeltaTime = Step;
            deltaTime = Step;
            time += deltaTime;
            unscaledTime += Step;
            realtimeSinceStartup += Step;
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        internal string methodName;
        internal bool done;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object waitingOn;
        int yieldFrame;
        float waitUntil;
        bool realtime;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; root = routine; stack.Push(routine); }

        internal bool Ready(bool endOfFrame)
        {
            if (waitingOn is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            switch (waitingOn)
            {
                case null: return Time.frameCount > yieldFrame;
                case WaitForSeconds _: return (realtime ? Time.realtimeSinceStartup : Time.time) >= waitUntil;
                case Coroutine c: return c.done;
                case AsyncOperation op: return op.isDone;
                case CustomYieldInstruction cy: return !cy.keepWaiting;
                default: return Time.frameCount > yieldFrame;
            }
        }

        internal void Step()
        {
            while (!done && stack.Count > 0)
            {
                var top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception ex) { StandIn.EngineLoop.Report(ex); done = true; return; }
                if (!more) { stack.Pop(); waitingOn = null; continue; }
                var cur = top.Current;
                yieldFrame = Time.frameCount;
                realtime = false;
                if (cur is IEnumerator nested && !(cur is CustomYieldInstruction)) { stack.Push(nested); continue; }
                if (cur is WaitForSeconds ws) { waitUntil = Time.time + ws.seconds; }
                waitingOn = cur;
                if (cur is CustomYieldInstruction cy && !cy.keepWaiting) { waitingOn = null; }
                return;
            }
            done = true;
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return predicate(); } }
    }

    public class AsyncOperation : YieldInstruction
    {
        volatile bool finished;
        public bool isDone { get { return finished; } }
        /// <summary>
        /// A handler added after Complete is never called here, whereas Unity calls a handler
        /// registered on a finished operation at once.
        /// </summary>
        public event Action<AsyncOperation> completed;
        internal void Complete() { finished = true; completed?.Invoke(this); }
    }
}
