using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

/// <summary>
/// Base of the game's behaviours. While registered (from OnEnable to OnDisable) OnUpdate runs once a frame in
/// place of Update; a subclass that overrides OnEnable or OnDisable calls the base method to (un)register.
/// </summary>
public class bl_MonoBehaviour : MonoBehaviour
{
    private static readonly HashSet<bl_MonoBehaviour> registered = new HashSet<bl_MonoBehaviour>(ReferenceEqualityComparer.Instance);
    private PhotonView m_PhotonView;

    /// <summary>The PhotonView on this object or a parent; null when there is none.</summary>
    public PhotonView photonView
    {
        get
        {
            if (m_PhotonView == null) m_PhotonView = PhotonView.Get(this);
            return m_PhotonView;
        }
    }

    protected virtual void Awake()
    {
    }

    protected virtual void OnEnable()
    {
        registered.Add(this);
    }

    protected virtual void OnDisable()
    {
        registered.Remove(this);
    }

    public virtual void OnUpdate()
    {
    }

    private void Update()
    {
        if (registered.Contains(this)) OnUpdate();
    }

    private void OnDestroy()
    {
        registered.Remove(this);
    }
}
