using UnityEngine;

/// <summary>
/// The third-person copy of a weapon that other players see; LocalGun is the first-person weapon it mirrors.
/// </summary>
public class bl_NetworkGun : MonoBehaviour
{
    public bl_Gun LocalGun;
}
