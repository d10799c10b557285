using UnityEngine;

/// <summary>
/// The match of the current map scene: there is one only while a map is being played.
/// </summary>
public class bl_GameManager : MonoBehaviour
{
    private static bl_GameManager _instance;
    public static bl_GameManager Instance
    {
        get
        {
            if (_instance == null) { _instance = FindObjectOfType<bl_GameManager>(); }
            return _instance;
        }
    }

    public MatchState GameMatchState { get; set; } = MatchState.Waiting;
}
