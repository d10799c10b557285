using UnityEngine;

/// <summary>
/// The lobby's window manager.
/// </summary>
public partial class bl_LobbyUI : MonoBehaviour
{
    /// <summary>Full-screen loading overlay, shown while a lobby request is on its way.</summary>
    public GameObject overAllEmptyLoading;

    private static bl_LobbyUI _instance;
    public static bl_LobbyUI Instance
    {
        get
        {
            if (_instance == null) { _instance = FindObjectOfType<bl_LobbyUI>(); }
            return _instance;
        }
    }
}
