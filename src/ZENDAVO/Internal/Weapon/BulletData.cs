using UnityEngine;

/// <summary>
/// What a projectile or an explosion carries: its damage, flight and who fired it. A negative WeaponID is a
/// kill-feed custom icon (bl_KillFeedBase.GetCustomIconIndex).
/// </summary>
public class BulletData
{
    public int Damage;
    public float ImpactForce;
    public float Speed;
    public float Range;
    public string WeaponName;
    public int WeaponID;
    public Vector3 Position;
    public bool isNetwork;
    public int ActorViewID;
    public ZENDAVOPlayer ZENDAVOActor;
    public float Inaccuracity { get; private set; }

    /// <summary>The spread of this shot, a random value between min and max.</summary>
    public void SetInaccuracity(float min, float max)
    {
        Inaccuracity = Random.Range(min, max);
    }
}
