using UnityEngine;

/// <summary>
/// An explosion: it takes the data of what caused it and its owner, and removes itself after lifeTime seconds.
/// </summary>
public class bl_ExplosionBase : MonoBehaviour
{
    public float lifeTime = 5;
    public BulletData Data { get; private set; }
    public ZENDAVOPlayer Owner { get; private set; }

    public virtual void InitExplosion(BulletData data, ZENDAVOPlayer owner)
    {
        Data = data;
        Owner = owner;
        Destroy(gameObject, lifeTime);
    }
}
