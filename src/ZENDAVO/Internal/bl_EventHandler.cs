using System;
using UnityEngine.Events;

public static class bl_EventHandler
{
    /// <summary>
    /// A UnityEvent that can be filled in the inspector.
    /// </summary>
    [Serializable]
    public class UEvent : UnityEvent { }
}
