using System;

/// <summary>
/// A weapon's data record, kept with an exported weapon (bl_WeaponExported.WeaponInfo).
/// </summary>
[Serializable]
public class bl_GunInfo
{
}
