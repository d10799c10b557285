using UnityEngine;
namespace FavelaBombDefuse {
/// <summary>A spawn point in world space; yaw in degrees, 0 faces +Z.</summary>
[System.Serializable]
public class FavelaSpawn {
  public Vector3 pos;
  public float yaw;
}
}
