using UnityEngine;
namespace FavelaBombDefuse {
/// <summary>A terrace band: ground height and its design-z range.</summary>
[System.Serializable]
public struct FavelaTerrace {
  public float y;
  public float zMin;
  public float zMax;
}
}
