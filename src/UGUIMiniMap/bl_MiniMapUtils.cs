using UnityEngine;

/// <summary>
/// Helpers to reach the map's minimap.
/// </summary>
public static class bl_MiniMapUtils
{
    /// <summary>The scene's minimap; null in a map without one.</summary>
    public static bl_MiniMap GetMiniMap()
    {
        return Object.FindObjectOfType<bl_MiniMap>();
    }
}
