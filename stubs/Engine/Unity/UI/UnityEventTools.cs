// Stand-in for the Unity engine (UI): the editor's way to give a UnityEvent persistent listeners, as a scene or
// prefab set in the inspector holds them.
using UnityEngine.Events;

namespace UnityEditor.Events
{
    public static class UnityEventTools
    {
        public static void AddPersistentListener(UnityEvent unityEvent, UnityAction call) { unityEvent.persistent.Add(call); }
        public static void AddPersistentListener<T0>(UnityEvent<T0> unityEvent, UnityAction<T0> call) { unityEvent.persistent.Add(call); }
    }
}
