using UnityEngine;

/// <summary>
/// The first-person weapon. GunID is the weapon's id in the game data; skins are matched to it.
/// </summary>
public class bl_Gun : MonoBehaviour
{
    public int GunID;
}
