using UnityEngine;

/// <summary>
/// A pooled projectile: once given its data it flies forward at its speed and goes back to the pool (inactive)
/// after its range.
/// </summary>
public class bl_ProjectileBase : MonoBehaviour
{
    public BulletData Data { get; private set; }
    private float travelled;

    public virtual void InitProjectile(BulletData data)
    {
        Data = data;
        travelled = 0;
    }

    void Update()
    {
        if (Data == null) return;
        float step = Data.Speed * Time.deltaTime;
        transform.position += transform.forward * step;
        travelled += step;
        if (travelled >= Data.Range) gameObject.SetActive(false);
    }
}
