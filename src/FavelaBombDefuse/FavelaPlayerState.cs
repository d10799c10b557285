using UnityEngine;
namespace FavelaBombDefuse {
/// <summary>Snapshot of the player for scenario scripts and the HUD.</summary>
[System.Serializable]
public struct FavelaPlayerState {
  public Vector3 pos;
  public float yaw;
  public float pitch;
  public bool onGround;
  public bool crouching;
  public bool sprinting;
  public bool enabled;
}
}
