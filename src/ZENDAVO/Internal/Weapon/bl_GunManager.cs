using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The weapons a player carries in first person. The equipped one is the weapon whose object is active.
/// </summary>
public class bl_GunManager : MonoBehaviour
{
    public List<bl_Gun> AllGuns = new List<bl_Gun>();

    /// <summary>The equipped weapon, or null when none is out.</summary>
    public bl_Gun CurrentGun
    {
        get { return AllGuns.Find(g => g != null && g.gameObject.activeSelf); }
    }
}
