using Photon.Pun;
using UnityEngine;

/// <summary>
/// The game's hold on the Photon connection: made before the first scene loads and kept across
/// scenes, it connects with the project's settings, so the lobby and the matchmaking find the
/// client connected.
/// </summary>
public class bl_PhotonNetwork : MonoBehaviour
{
    public static bl_PhotonNetwork Instance { get; private set; }

    public static bool InRoom => PhotonNetwork.InRoom;
    public static string NickName => PhotonNetwork.NickName;

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void Initialize()
    {
        if (Instance != null) return;
        GameObject go = new GameObject("bl_PhotonNetwork");
        go.AddComponent<bl_PhotonNetwork>();
        DontDestroyOnLoad(go);
    }

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        if (!PhotonNetwork.IsConnected) PhotonNetwork.ConnectUsingSettings();
    }

    /// <summary>True while the client is connected (or playing offline).</summary>
    public static bool IsConnected => PhotonNetwork.IsConnected;

    /// <summary>The local player of the Photon client.</summary>
    public static Photon.Realtime.Player LocalPlayer => PhotonNetwork.LocalPlayer;
}
