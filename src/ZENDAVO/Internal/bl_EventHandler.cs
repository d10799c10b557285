using System;
using UnityEngine.Events;

/// <summary>
/// Game-wide events; the game's parts raise them through the Dispatch methods.
/// </summary>
public static class bl_EventHandler
{
    /// <summary>A match (or, in round-based modes, a round) has started.</summary>
    public static event Action onMatchStart;
    /// <summary>A round has ended; in modes without rounds this is the end of the match.</summary>
    public static event Action onRoundEnd;
    /// <summary>The local player has spawned (at the match start and after each death).</summary>
    public static event Action onLocalPlayerSpawn;

    public static void DispatchMatchStartEvent()
    {
        onMatchStart?.Invoke();
    }

    public static void DispatchRoundEndEvent()
    {
        onRoundEnd?.Invoke();
    }

    public static void DispatchLocalPlayerSpawn()
    {
        onLocalPlayerSpawn?.Invoke();
    }

    /// <summary>
    /// A UnityEvent that can be filled in the inspector.
    /// </summary>
    [Serializable]
    public class UEvent : UnityEvent { }

    /// <summary>The local player chose another class.</summary>
    public static event Action<ZENDAVO.Internal.Structures.PlayerClass> onPlayerClassChange;

    public static void DispatchPlayerClassChange(ZENDAVO.Internal.Structures.PlayerClass playerClass)
    {
        onPlayerClassChange?.Invoke(playerClass);
    }
}
