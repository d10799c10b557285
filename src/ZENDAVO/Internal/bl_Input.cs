using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's named inputs and the keys bound to them.
/// </summary>
public static class bl_Input
{
    // Default bindings; the kill-streak keys stay off 1-3, the usual weapon-slot keys.
    private static readonly Dictionary<string, KeyCode> keys = new Dictionary<string, KeyCode>()
    {
        { "KillStreak 1", KeyCode.Alpha4 },
        { "KillStreak 2", KeyCode.Alpha5 },
        { "KillStreak 3", KeyCode.Alpha6 },
    };

    /// <summary>The name of the key bound to the input, e.g. "Alpha4"; "" for an unknown input.</summary>
    public static string GetButtonName(string keyName)
    {
        KeyCode key;
        return keys.TryGetValue(keyName, out key) ? key.ToString() : "";
    }

    /// <summary>True in the frame the key bound to the input goes down.</summary>
    public static bool isButtonDown(string keyName)
    {
        KeyCode key;
        return keys.TryGetValue(keyName, out key) && Input.GetKeyDown(key);
    }
}
