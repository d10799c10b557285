using UnityEngine;
namespace FavelaBombDefuse {
/// <summary>A usable roof deck: world centre at the deck surface and its usable size.</summary>
[System.Serializable]
public class FavelaRoof {
  public Vector3 center;
  public float w;
  public float d;
}
}
