using UnityEngine;
namespace FavelaBombDefuse {
/// <summary>A bomb site: id "A"/"B", display name, world centre at terrace height and radius.</summary>
[System.Serializable]
public class FavelaSite {
  public string id;
  public string name;
  public Vector3 center;
  public float radius;
}
}
