// Stand-in for the Unity engine (UI): UnityEvent with persistent (scene-set) and runtime (script-added) listeners.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    // The UnityAction delegates are declared with the scene manager.
    [Serializable]
    public abstract class UnityEventBase
    {
        // Persistent listeners are the ones a scene or prefab sets in the inspector; a clone keeps them.
        internal List<Delegate> persistent = new List<Delegate>();
        internal List<Delegate> runtime = new List<Delegate>();

        public int GetPersistentEventCount() { return persistent.Count; }
        public void RemoveAllListeners() { runtime.Clear(); }

        protected void AddCall(Delegate call) { if (call != null) runtime.Add(call); }
        protected void RemoveCall(Delegate call) { if (call != null) runtime.RemoveAll(d => d.Equals(call)); }

        /// <summary>Calls the persistent listeners, then the runtime ones; a listener's exception goes to the caller.</summary>
        protected void InvokeAll(params object[] args)
        {
            var calls = new List<Delegate>(persistent);
            calls.AddRange(runtime);
            foreach (var d in calls)
            {
                try { d.DynamicInvoke(d.Method.GetParameters().Length == 0 ? null : args); }
                catch (TargetInvocationException ex) when (ex.InnerException != null) { ExceptionDispatchInfo.Capture(ex.InnerException).Throw(); }
            }
        }

        /// <summary>Copies the event for a cloned object, as Unity's serialization does: persistent listeners only.</summary>
        internal UnityEventBase CloneForInstantiate()
        {
            var copy = (UnityEventBase)MemberwiseClone();
            copy.persistent = new List<Delegate>(persistent);
            copy.runtime = new List<Delegate>();
            return copy;
        }

        /// <summary>Points the persistent calls of a cloned object's event at the clones of their targets (Instantiate).</summary>
        internal void RemapTargets(Dictionary<Object, Object> map)
        {
            for (int i = 0; i < persistent.Count; i++)
                if (persistent[i].Target is Object o && map.TryGetValue(o, out var clone))
                    persistent[i] = Delegate.CreateDelegate(persistent[i].GetType(), clone, persistent[i].Method);
                else if (persistent[i].Target is ArgumentCall call)
                    persistent[i] = Delegate.CreateDelegate(typeof(UnityAction), call.Remap(map), persistent[i].Method);
        }

        /// <summary>Gives each UnityEvent field of a freshly copied object its own event (Instantiate).</summary>
        internal static void SeparateEvents(object copy)
        {
            for (var t = copy.GetType(); t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (typeof(UnityEventBase).IsAssignableFrom(f.FieldType) && f.GetValue(copy) is UnityEventBase e)
                        f.SetValue(copy, e.CloneForInstantiate());
        }
    }

    /// <summary>A persistent call with the fixed argument the inspector stores for it.</summary>
    internal sealed class ArgumentCall
    {
        readonly Object target;
        readonly MethodInfo method;
        readonly object argument;

        internal ArgumentCall(Object target, MethodInfo method, object argument) { this.target = target; this.method = method; this.argument = argument; }

        internal ArgumentCall Remap(Dictionary<Object, Object> map)
        {
            Object Map(object o) { return o is Object x && map.TryGetValue(x, out var clone) ? clone : o as Object; }
            return new ArgumentCall(Map(target), method, argument is Object ? Map(argument) : argument);
        }

        public void Invoke()
        {
            try { method.Invoke(target, new[] { argument }); }
            catch (TargetInvocationException ex) when (ex.InnerException != null) { ExceptionDispatchInfo.Capture(ex.InnerException).Throw(); }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { AddCall(call); }
        public void RemoveListener(UnityAction call) { RemoveCall(call); }
        public void Invoke() { InvokeAll(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0> call) { RemoveCall(call); }
        public void Invoke(T0 arg0) { InvokeAll(arg0); }
    }
}
