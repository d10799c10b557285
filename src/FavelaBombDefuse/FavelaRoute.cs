using UnityEngine;
namespace FavelaBombDefuse {
/// <summary>A named route drawn in the aerial overlay, points in world space.</summary>
[System.Serializable]
public class FavelaRoute {
  public string id;
  public string name;
  public Color color;
  public Vector3[] points;
}
}
