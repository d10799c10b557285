using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The kill feed of the match HUD. Besides gun icons it keeps named custom icons (for kills by abilities), whose
/// index is sent as a negative weapon id.
/// </summary>
public class bl_KillFeedBase : MonoBehaviour
{
    [System.Serializable]
    public class CustomIcon
    {
        public string Name;
        public Sprite Icon;
    }

    public List<CustomIcon> customIcons = new List<CustomIcon>();

    private static bl_KillFeedBase _instance;
    public static bl_KillFeedBase Instance
    {
        get
        {
            if (_instance == null) { _instance = FindObjectOfType<bl_KillFeedBase>(); }
            return _instance;
        }
    }

    /// <summary>Adds the icon under the name, or replaces the icon already kept under it.</summary>
    public void AddCustomIcon(string name, Sprite icon)
    {
        CustomIcon known = customIcons.Find(x => x.Name == name);
        if (known != null) known.Icon = icon;
        else customIcons.Add(new CustomIcon() { Name = name, Icon = icon });
    }

    /// <summary>1 for the first custom icon, 2 for the second...; 0 when none has that name. Counting from 1 keeps
    /// the negative weapon id apart from gun 0.</summary>
    public int GetCustomIconIndex(string name)
    {
        return customIcons.FindIndex(x => x.Name == name) + 1;
    }
}
