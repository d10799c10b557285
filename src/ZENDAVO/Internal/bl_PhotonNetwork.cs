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

    public static Photon.Realtime.Player LocalPlayer { get { return PhotonNetwork.LocalPlayer; } }
    public static bool IsConnected { get { return PhotonNetwork.IsConnected; } }
    public static bool IsConnectedInRoom { get { return PhotonNetwork.IsConnected && PhotonNetwork.InRoom; } }

    private readonly System.Collections.Generic.List<(byte code, System.Action<ExitGames.Client.Photon.Hashtable> callback)> eventCallbacks = new System.Collections.Generic.List<(byte, System.Action<ExitGames.Client.Photon.Hashtable>)>();
    private Photon.Realtime.LoadBalancingClient listenedClient;

    /// <summary>Raises the event for every player in the room, this one included.</summary>
    public void SendDataOverNetwork(byte code, ExitGames.Client.Photon.Hashtable data)
    {
        PhotonNetwork.RaiseEvent(code, data, new Photon.Realtime.RaiseEventOptions { Receivers = Photon.Realtime.ReceiverGroup.All }, ExitGames.Client.Photon.SendOptions.SendReliable);
    }

    /// <summary>Calls back with the content of each event of that code that arrives.</summary>
    public void AddCallback(byte code, System.Action<ExitGames.Client.Photon.Hashtable> callback)
    {
        if (listenedClient != PhotonNetwork.NetworkingClient)
        {
            listenedClient = PhotonNetwork.NetworkingClient;
            listenedClient.EventReceived += OnEventReceived;
        }
        eventCallbacks.Add((code, callback));
    }

    public void RemoveCallback(System.Action<ExitGames.Client.Photon.Hashtable> callback)
    {
        eventCallbacks.RemoveAll(x => x.callback == callback);
    }

    private void OnEventReceived(ExitGames.Client.Photon.EventData photonEvent)
    {
        foreach (var entry in eventCallbacks.ToArray())
        {
            if (entry.code == photonEvent.Code && photonEvent.CustomData is ExitGames.Client.Photon.Hashtable data) entry.callback(data);
        }
    }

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
}
