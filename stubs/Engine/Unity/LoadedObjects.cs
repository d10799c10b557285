// Stand-in for the Unity engine: the objects loaded so far (fonts, sprites, materials, assets...), for
// Resources.FindObjectsOfTypeAll. Scene objects and their components come from the engine's object list.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace StandIn
{
    internal static class LoadedObjects
    {
        static readonly List<WeakReference<UnityEngine.Object>> all = new List<WeakReference<UnityEngine.Object>>();
        static int purgeAt = 1024;

        static LoadedObjects() { EngineLoop.ResetHooks += () => { lock (all) all.Clear(); }; }

        internal static void Track(UnityEngine.Object o)
        {
            if (o is Component || o is GameObject) return;
            lock (all)
            {
                all.Add(new WeakReference<UnityEngine.Object>(o));
                if (all.Count < purgeAt) return;
                all.RemoveAll(w => !w.TryGetTarget(out var t) || t.destroyed);
                purgeAt = Math.Max(1024, all.Count * 2);
            }
        }

        internal static UnityEngine.Object[] Find(Type type)
        {
            var found = new List<UnityEngine.Object>();
            lock (all)
                foreach (var w in all)
                    if (w.TryGetTarget(out var o) && !o.destroyed && type.IsInstanceOfType(o)) found.Add(o);
            foreach (var go in EngineLoop.AllGameObjects())
            {
                if (type.IsInstanceOfType(go)) found.Add(go);
                foreach (var c in go.components) if (!c.destroyed && type.IsInstanceOfType(c)) found.Add(c);
            }
            return found.ToArray();
        }
    }
}

namespace UnityEngine
{
    public static partial class Resources
    {
        /// <summary>Every object of the type loaded so far, including inactive objects' components.</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object { return StandIn.LoadedObjects.Find(typeof(T)).Cast<T>().ToArray(); }
    }
}
