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

    /// <summary>The local player's character has died.</summary>
    public static event Action onLocalPlayerDeath;
    /// <summary>The local player has killed someone.</summary>
    public static event Action<KillInfo> onLocalKill;
    /// <summary>Another actor (a player or a bot) has spawned (IsAlive) or died or left.</summary>
    public static event Action<PlayerChangeData> onRemoteActorChange;

    /// <summary>What changed about another actor.</summary>
    public class PlayerChangeData
    {
        public ZENDAVOPlayer ZENDAVOActor;
        public bool IsAlive;
    }

    public static void DispatchLocalPlayerDeath()
    {
        onLocalPlayerDeath?.Invoke();
    }

    public static void DispatchLocalKillEvent(KillInfo info)
    {
        onLocalKill?.Invoke(info);
    }

    public static void DispatchRemoteActorChange(PlayerChangeData data)
    {
        onRemoteActorChange?.Invoke(data);
    }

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
