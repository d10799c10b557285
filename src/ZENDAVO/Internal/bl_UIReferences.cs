using UnityEngine;

/// <summary>
/// The in-match UI root of a map scene; there is one only while a map is being played.
/// </summary>
public class bl_UIReferences : MonoBehaviour
{
    private static bl_UIReferences _instance;
    public static bl_UIReferences Instance
    {
        get
        {
            if (_instance == null) { _instance = FindObjectOfType<bl_UIReferences>(); }
            return _instance;
        }
    }
}
