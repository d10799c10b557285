// Stand-in for the Unity engine: the base Object, with the Unity null, destruction and cloning.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    public class Object
    {
        static int nextId = 1;
        /// <summary>
        /// The id serves only as the hash code here; this stub has no public GetInstanceID, which
        /// Unity's Object provides.
        /// </summary>
        readonly int instanceId;
        internal bool destroyed;
        internal bool destroyPending;
        string objectName = "";

        public Object() { instanceId = nextId++; StandIn.LoadedObjects.Track(this); }

        public virtual string name { get { return objectName; } set { objectName = value ?? ""; } }
        public HideFlags hideFlags { get; set; }
        public override int GetHashCode() { return instanceId; }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && IsNull(this); }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }

        /// <summary>Called by the engine when the object is really destroyed.</summary>
        internal virtual void DestroyNow() { destroyed = true; }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            if (t > 0f) { StandIn.EngineLoop.DestroyLater(obj, Time.time + t); return; }
            if (obj.destroyPending) return;
            obj.destroyPending = true;
            StandIn.EngineLoop.QueueDestroy(obj);
        }
        public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (IsNull(obj)) return;
            // allowDestroyingAssets is ignored and every object is destroyed, while Unity refuses
            // to destroy an asset unless that flag is true.
            obj.DestroyNow();
        }
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            // A child object here moves its whole root hierarchy to the kept scene; Unity only
            // acts on root GameObjects or their components and logs a warning for a child instead.
            go.transform.root.gameObject.scene = StandIn.EngineLoop.DontDestroyScene;
        }

        // ---------------------------------------------------------------- finding
        public static T FindObjectOfType<T>() where T : Object { return FindObjectOfType<T>(false); }
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object { return (T)FindObjectOfType(typeof(T), includeInactive); }
        public static Object FindObjectOfType(Type type) { return FindObjectOfType(type, false); }
        public static Object FindObjectOfType(Type type, bool includeInactive) { return FindObjectsOfType(type, includeInactive).FirstOrDefault(); }
        public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType<T>(false); }
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object { return FindObjectsOfType(typeof(T), includeInactive).Cast<T>().ToArray(); }
        public static Object[] FindObjectsOfType(Type type, bool includeInactive)
        {
            var list = new List<Object>();
            foreach (var go in StandIn.EngineLoop.AllGameObjects())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                // Any type that GameObject can be assigned to, Object itself included, gives only
                // the GameObjects here, while Unity's search for Object also returns components
                // and other loaded objects.
                if (type.IsAssignableFrom(typeof(GameObject))) { list.Add(go); continue; }
                foreach (var c in go.components)
                {
                    if (c.destroyed || !type.IsInstanceOfType(c)) continue;
                    if (!includeInactive && c is Behaviour b && !b.enabled) continue;
                    list.Add(c);
                }
            }
            return list.ToArray();
        }

        // ---------------------------------------------------------------- cloning
        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return Instantiate(original, parent, false); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)CloneInto(original, parent, worldPositionStays, null, null);
        }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)CloneInto(original, null, true, position, rotation);
        }
        public static Object Instantiate(Object original) { return CloneInto(original, null, true, null, null); }

        static Object CloneInto(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                // A non-GameObject original is copied member by member, so its arrays, lists and
                // [Serializable] class fields stay shared with the original, while Unity's
                // Instantiate copies serialized data into new ones.
                var copy = original.ShallowCopy();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            var clone = srcGo.CloneHierarchy(map);
            clone.name = srcGo.name + "(Clone)";
            if (parent != null) clone.transform.SetParent(parent, worldPositionStays);
            if (position.HasValue) clone.transform.position = position.Value;
            if (rotation.HasValue) clone.transform.rotation = rotation.Value;
            foreach (var pair in map) pair.Value.RemapReferences(map);
            clone.ActivateClone();
            return original is GameObject ? clone : map[original];
        }

        internal virtual Object ShallowCopy()
        {
            var copy = (Object)MemberwiseClone();
            typeof(Object).GetField("instanceId", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(copy, nextId++);
            Events.UnityEventBase.SeparateEvents(copy);
            StandIn.LoadedObjects.Track(copy);
            return copy;
        }

        /// <summary>Points the fields of a cloned object that refer inside the original hierarchy at the clone. The game's
        /// [Serializable] classes and structs in serialized fields are copied, as Unity's serialization copies them.</summary>
        internal void RemapReferences(Dictionary<Object, Object> map)
        {
            for (var t = GetType(); t != null && (t.Assembly != typeof(Object).Assembly || t.Namespace == "UnityEngine.UI" || t.Namespace == "TMPro"); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var value = f.GetValue(this);
                    var remapped = Remap(value, map, Serialized(f) ? 10 : 0);
                    if (!ReferenceEquals(remapped, value)) f.SetValue(this, remapped);
                }
            }
        }

        static bool Serialized(FieldInfo f) { return !f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)); }

        static object Remap(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out var m) ? m : value;
            if (value is Events.UnityEventBase ev)
            {
                if (depth > 0 && depth < 10) ev = ev.CloneForInstantiate();
                ev.RemapTargets(map);
                return ev;
            }
            if (value is Array arr)
            {
                var copy = (Array)arr.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map, depth - 1), i);
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType && !(value is string))
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (var item in list) copy.Add(Remap(item, map, depth - 1));
                return copy;
            }
            var type = value.GetType();
            if (depth > 0 && type.Assembly != typeof(Object).Assembly && type.Assembly != typeof(object).Assembly && type.IsDefined(typeof(SerializableAttribute), false))
            {
                var copy = type.IsValueType ? System.Runtime.CompilerServices.RuntimeHelpers.GetObjectValue(value) : typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(value, null);
                for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (Serialized(f)) f.SetValue(copy, Remap(f.GetValue(copy), map, depth - 1));
                return copy;
            }
            return value;
        }
    }
}
