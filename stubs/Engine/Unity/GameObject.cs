// Stand-in for the Unity engine: GameObject, Component, Behaviour and MonoBehaviour with Unity's lifecycle.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public partial class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        Transform trans;
        bool active = true;
        internal Scene rootScene;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Type[0]) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = components.Any(t => typeof(RectTransform).IsAssignableFrom(t));
            trans = rect ? new RectTransform() : new Transform();
            trans.gameObject = this;
            this.components.Add(trans);
            rootScene = StandIn.EngineLoop.ActiveSceneForNewObjects;
            StandIn.EngineLoop.Register(this);
            foreach (var t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public Transform transform { get { return trans; } }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy { get { return !destroyed && !isAsset && active && (trans.parent == null || trans.parent.gameObject.activeInHierarchy); } }
        public bool isStatic { get; set; }
        /// <summary>
        /// Any int is stored here, while Unity rejects a layer outside 0 to 31 with an error.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is stored without checking it against the project's defined tags, unlike
        /// Unity, which throws when the tag is not defined.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public Scene scene { get { return trans.root.gameObject.rootScene; } internal set { trans.root.gameObject.rootScene = value; } }

        public void SetActive(bool value)
        {
            if (value == active) return;
            var before = Subtree().Select(g => g.activeInHierarchy).ToList();
            active = value;
            var all = Subtree().ToList();
            for (int i = 0; i < all.Count; i++)
            {
                bool now = all[i].activeInHierarchy;
                if (now == before[i]) continue;
                if (now) all[i].OnBecameActive(); else all[i].OnBecameInactive();
            }
        }

        internal IEnumerable<GameObject> Subtree()
        {
            yield return this;
            for (int i = 0; i < trans.childCount; i++)
                foreach (var g in trans.GetChild(i).gameObject.Subtree()) yield return g;
        }

        internal void OnBecameActive()
        {
            foreach (var c in components.ToArray())
                if (c is Behaviour b && !c.destroyed) b.Activate();
        }

        internal void OnBecameInactive()
        {
            foreach (var c in components.ToArray())
                if (c is Behaviour b && !c.destroyed) b.Deactivate();
        }

        // ---------------------------------------------------------------- components
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(trans is RectTransform)) ReplaceTransform(new RectTransform());
                return trans;
            }
            if (type.GetCustomAttributes(typeof(DisallowMultipleComponent), true).Length > 0 && GetComponent(type) != null)
            {
                Debug.LogWarning("Can't add component '" + type.Name + "' to " + name + " because such a component is already added to the game object!");
                return null;
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var rt in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (rt != null && GetComponent(rt) == null) AddComponent(rt);
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            c.OnAttached();
            if (c is Behaviour b && activeInHierarchy) b.Activate();
            return c;
        }

        void ReplaceTransform(Transform nt)
        {
            var old = trans;
            nt.gameObject = this;
            nt.CopyFrom(old);
            components[components.IndexOf(old)] = nt;
            trans = nt;
            old.destroyed = true;
        }

        internal IEnumerable<Component> Live(Type type)
        {
            foreach (var c in components) if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type) { return Live(type).FirstOrDefault(); }
        public T[] GetComponents<T>() { return Live(typeof(T)).Cast<T>().ToArray(); }
        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
        public Component GetComponentInChildren(Type type, bool includeInactive) { return ComponentsInChildren(type, includeInactive).FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return ComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }
        public T GetComponentInParent<T>() { return GetComponentInParent<T>(false); }
        public T GetComponentInParent<T>(bool includeInactive) { return (T)(object)ComponentsInParent(typeof(T), includeInactive).FirstOrDefault(); }

        internal IEnumerable<Component> ComponentsInChildren(Type type, bool includeInactive)
        {
            foreach (var g in Subtree())
            {
                if (!includeInactive && !g.activeInHierarchy) continue;
                foreach (var c in g.Live(type)) yield return c;
            }
        }

        internal IEnumerable<Component> ComponentsInParent(Type type, bool includeInactive)
        {
            for (var t = trans; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                foreach (var c in t.gameObject.Live(type)) yield return c;
            }
        }

        // ---------------------------------------------------------------- finding
        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                var path = name.TrimStart('/');
                var first = path.Split('/')[0];
                foreach (var g in StandIn.EngineLoop.AllGameObjects())
                {
                    if (g.transform.parent != null || g.name != first || !g.activeInHierarchy) continue;
                    var t = path.Length == first.Length ? g.transform : g.transform.Find(path.Substring(first.Length + 1));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return StandIn.EngineLoop.AllGameObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        // ---------------------------------------------------------------- lifetime
        internal override void DestroyNow()
        {
            if (destroyed) return;
            if (activeInHierarchy) foreach (var g in Subtree().ToList()) g.OnBecameInactive();
            foreach (var g in Subtree().Reverse().ToList())
            {
                foreach (var c in g.components.ToArray()) if (!c.destroyed) c.DestroyNow();
                g.destroyed = true;
                StandIn.EngineLoop.Unregister(g);
            }
            trans.DetachFromParent();
        }

        internal GameObject CloneHierarchy(Dictionary<Object, Object> map)
        {
            bool wasActive = active;
            var clone = new GameObject(name);
            clone.active = false;
            clone.pendingActive = wasActive;
            clone.tag = tag; clone.layer = layer; clone.isStatic = isStatic;
            if (trans is RectTransform) clone.ReplaceTransform(new RectTransform());
            clone.trans.CopyFrom(trans);
            map[this] = clone; map[trans] = clone.trans;
            foreach (var c in components)
            {
                if (c.destroyed || c is Transform) continue;
                var cc = (Component)c.ShallowCopy();
                cc.gameObject = clone;
                cc.ResetForClone();
                clone.components.Add(cc);
                map[c] = cc;
            }
            for (int i = 0; i < trans.childCount; i++)
            {
                var child = trans.GetChild(i).gameObject.CloneHierarchy(map);
                child.trans.SetParent(clone.trans, false);
            }
            return clone;
        }

        bool pendingActive;
        internal void ActivateClone()
        {
            var all = Subtree().ToList();
            foreach (var g in all) { g.active = g.pendingActive; }
            foreach (var g in all) foreach (var c in g.components) c.OnCloned();
            foreach (var g in all) if (g.activeInHierarchy) g.OnBecameActive();
        }
    }

    public class Component : Object
    {
        GameObject owner;
        public GameObject gameObject { get { return owner; } internal set { owner = value; } }
        public Transform transform { get { return owner?.transform; } }
        public override string name { get { return owner != null ? owner.name : base.name; } set { if (owner != null) owner.name = value; else base.name = value; } }
        /// <summary>
        /// Compares the strings only, so a tag that is not defined just gives false here, while
        /// Unity reports an error for it.
        /// </summary>
        public bool CompareTag(string t) { return owner.tag == t; }

        internal virtual void OnAttached() { }
        internal virtual void ResetForClone() { }
        internal virtual void OnCloned() { }

        public T GetComponent<T>() { return owner.GetComponent<T>(); }
        public Component GetComponent(Type type) { return owner.GetComponent(type); }
        public T[] GetComponents<T>() { return owner.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return owner.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return owner.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>() { return owner.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return owner.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return owner.GetComponentInParent<T>(); }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            if (this is Behaviour b) b.Deactivate();
            if (this is MonoBehaviour mb && mb.awoken) StandIn.Messages.Call(mb, "OnDestroy");
            destroyed = true;
            owner?.components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;
        internal bool awoken, started, running;

        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (gameObject == null || !gameObject.activeInHierarchy || destroyed) return;
                if (value) Activate(); else Deactivate();
            }
        }
        public bool isActiveAndEnabled { get { return isEnabled && !destroyed && gameObject != null && gameObject.activeInHierarchy; } }

        /// <summary>Awake the first time, then OnEnable when enabled.</summary>
        internal void Activate()
        {
            if (!awoken)
            {
                awoken = true;
                OnEngineAwake();
                if (destroyed || !gameObject.activeInHierarchy) return;
            }
            if (isEnabled && !running)
            {
                running = true;
                OnEngineEnable();
                if (!started) StandIn.EngineLoop.QueueStart(this);
            }
        }

        internal void Deactivate()
        {
            if (!running) return;
            running = false;
            OnEngineDisable();
        }

        internal override void ResetForClone() { awoken = false; started = false; running = false; }
        internal virtual void OnEngineAwake() { }
        internal virtual void OnEngineEnable() { }
        internal virtual void OnEngineDisable() { }
        internal virtual void OnEngineStart() { }
    }

    public class MonoBehaviour : Behaviour
    {
        internal override void OnEngineAwake() { StandIn.Messages.Call(this, "Awake"); }
        internal override void OnEngineEnable() { StandIn.Messages.Call(this, "OnEnable"); }
        internal override void OnEngineDisable()
        {
            StandIn.Messages.Call(this, "OnDisable");
            if (!gameObject.activeInHierarchy || destroyPending || destroyed) StandIn.EngineLoop.StopCoroutines(this, null);
        }
        internal override void OnEngineStart() { StandIn.Messages.Call(this, "Start"); }
        internal override void DestroyNow()
        {
            base.DestroyNow();
            StandIn.EngineLoop.StopCoroutines(this, null);
            StandIn.EngineLoop.CancelInvokes(this, null);
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (gameObject == null || !gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return StandIn.EngineLoop.StartCoroutine(this, routine, null);
        }
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = StandIn.Messages.Find(GetType(), methodName);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            var e = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 1 ? new[] { value } : null);
            var c = StartCoroutine(e);
            if (c != null) c.methodName = methodName;
            return c;
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) StandIn.EngineLoop.StopCoroutine(routine); }
        public void StopCoroutine(string methodName) { StandIn.EngineLoop.StopCoroutines(this, c => c.methodName == methodName); }
        public void StopAllCoroutines() { StandIn.EngineLoop.StopCoroutines(this, null); }

        public void Invoke(string methodName, float time) { StandIn.EngineLoop.AddInvoke(this, methodName, time, -1f); }
        public void InvokeRepeating(string methodName, float time, float repeatRate) { StandIn.EngineLoop.AddInvoke(this, methodName, time, repeatRate); }
        public void CancelInvoke() { StandIn.EngineLoop.CancelInvokes(this, null); }
        public void CancelInvoke(string methodName) { StandIn.EngineLoop.CancelInvokes(this, methodName); }
    }
}
