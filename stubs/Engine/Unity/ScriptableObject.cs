// Stand-in for the Unity engine: ScriptableObject, a data asset (made by Resources, which calls its Awake and
// OnEnable once it is filled).
using System;
using System.Reflection;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        /// <summary>A new instance without messages: Resources fills it first, then calls them.</summary>
        internal static ScriptableObject Create(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            return so;
        }

        internal void Message(string name)
        {
            for (var t = GetType(); t != null && t != typeof(ScriptableObject); t = t.BaseType)
            {
                var m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m == null) continue;
                try { m.Invoke(this, null); } catch (TargetInvocationException ex) { StandIn.EngineLoop.Report(ex.InnerException ?? ex); }
                return;
            }
        }
    }
}
