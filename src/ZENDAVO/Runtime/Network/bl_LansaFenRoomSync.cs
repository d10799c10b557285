using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using Photon.Pun;
using System.Collections.Generic;

namespace ZENDAVO.Runtime.Network
{
    /// <summary>
    /// Ponte em tempo real entre o Game Client e o Backend PHP.
    /// Ouve os callbacks de rede do Photon PUN e notifica o site sobre salas abertas/fechadas
    /// e a quantidade de jogadores — para o Admin Panel exibir o mapa, modo, criador 
    /// e jogadores em tempo real.
    /// </summary>
    public class bl_LansaFenRoomSync : MonoBehaviourPunCallbacks
    {
        /// <summary>
        /// AutoInitialize creates this before the first scene loads, so no scene needs to contain
        /// it.
        /// </summary>
        private static bl_LansaFenRoomSync instance;
        public static bl_LansaFenRoomSync Instance => instance;

        [Header("Configurações Web API")]
        [Tooltip("URL base do backend PHP (se vazio, usa o configurado no LoginDataBasePro)")]
        public string customApiUrl = "";

        private string activeRoomName = "";
        private Coroutine heartbeatCoroutine;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void AutoInitialize()
        {
            if (instance == null)
            {
                GameObject syncObj = new GameObject("bl_LansaFenRoomSync");
                instance = syncObj.AddComponent<bl_LansaFenRoomSync>();
                DontDestroyOnLoad(syncObj);
            }
        }

        private void Awake()
        {
            // A copy placed in a scene finds the auto-created instance and destroys its whole
            // GameObject, including any other components on it.
            if (instance != null && instance != this)
            {
                Destroy(gameObject);
                return;
            }
            instance = this;
            DontDestroyOnLoad(gameObject);
        }

        private string GetApiUrl()
        {
            // customApiUrl is returned unchanged, so it must be the full endpoint. Otherwise a
            // trailing '/' is trimmed from PhpHostPath before the file name is appended.
            if (!string.IsNullOrEmpty(customApiUrl)) return customApiUrl;

            bl_LoginProDataBase db = Resources.Load<bl_LoginProDataBase>("LoginDataBasePro");
            if (db != null && !string.IsNullOrEmpty(db.PhpHostPath))
            {
                return db.PhpHostPath.TrimEnd('/') + "/api_lansafen.php";
            }
            return "https://fps.example/api/api_lansafen.php";
        }

        #region Photon Callbacks

        public override void OnJoinedRoom()
        {
            base.OnJoinedRoom();
            // Apenas o criador da sala (Host) é responsável por anunciar a sala ao site
            if (PhotonNetwork.IsMasterClient)
            {
                // Stored so OnLeftRoom can close this room after it has been left.
                activeRoomName = PhotonNetwork.CurrentRoom.Name;
                SyncRoomToServer("Em Partida");

                // Inicia o Heartbeat para manter a sala viva e atualizada no Painel Admin
                if (heartbeatCoroutine != null) StopCoroutine(heartbeatCoroutine);
                heartbeatCoroutine = StartCoroutine(HeartbeatLoop());
            }
        }

        public override void OnPlayerEnteredRoom(Photon.Realtime.Player newPlayer)
        {
            base.OnPlayerEnteredRoom(newPlayer);
            // Only the master reports, so the server gets a single update per player change.
            if (PhotonNetwork.IsMasterClient)
            {
                SyncRoomToServer("Em Partida");
            }
        }

        public override void OnPlayerLeftRoom(Photon.Realtime.Player otherPlayer)
        {
            base.OnPlayerLeftRoom(otherPlayer);
            if (PhotonNetwork.IsMasterClient)
            {
                SyncRoomToServer("Em Partida");
            }
        }

        public override void OnLeftRoom()
        {
            base.OnLeftRoom();
            // Every client reaches this. activeRoomName is only set while this client was master,
            // so only a current or former master sends close_room.
            if (heartbeatCoroutine != null)
            {
                StopCoroutine(heartbeatCoroutine);
                heartbeatCoroutine = null;
            }

            if (!string.IsNullOrEmpty(activeRoomName))
            {
                StartCoroutine(SendCloseRoom(activeRoomName));
                // Cleared so a later leave or quit does not close the same room twice.
                activeRoomName = "";
            }
        }

        public override void OnMasterClientSwitched(Photon.Realtime.Player newMasterClient)
        {
            base.OnMasterClientSwitched(newMasterClient);
            if (PhotonNetwork.IsMasterClient)
            {
                // The new master takes over reporting. The null check keeps a second heartbeat
                // from starting.
                activeRoomName = PhotonNetwork.CurrentRoom.Name;
                SyncRoomToServer("Em Partida");
                if (heartbeatCoroutine == null)
                {
                    heartbeatCoroutine = StartCoroutine(HeartbeatLoop());
                }
            }
        }

        private void OnApplicationQuit()
        {
            // This only starts the request; nothing waits for it to finish.
            if (PhotonNetwork.IsMasterClient && !string.IsNullOrEmpty(activeRoomName))
            {
                StartCoroutine(SendCloseRoom(activeRoomName));
            }
        }

        #endregion

        #region Server Requests

        /// <summary>
        /// Coleta os dados atuais da sala Photon e envia para o banco de dados web
        /// </summary>
        private void SyncRoomToServer(string status)
        {
            // Needed because the heartbeat checks InRoom only before its 20 s wait, so it can call
            // this after the room is left.
            if (!PhotonNetwork.InRoom) return;

            string roomName = PhotonNetwork.CurrentRoom.Name;
            string mapName = "Normal"; // Mapa padrão
            string gameMode = "TDM";   // Modo padrão

            // Tenta recuperar as configurações passadas pelo criador na CreateRoom
            if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("rLn"))
            {
                // A missing key keeps the defaults above. A key holding null gives "Normal".
                mapName = PhotonNetwork.CurrentRoom.CustomProperties["rLn"]?.ToString() ?? "Normal";
            }
            if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("rGm"))
            {
                // The room keeps the mode as a GameMode number; the panel gets its name (a missing one stays TDM).
                object mode = PhotonNetwork.CurrentRoom.CustomProperties["rGm"];
                gameMode = mode is int modeNumber ? ((GameMode)modeNumber).ToString() : mode?.ToString() ?? "TDM";
            }

            int currentPlayers = PhotonNetwork.CurrentRoom.PlayerCount;
            int maxPlayers = PhotonNetwork.CurrentRoom.MaxPlayers;
            // Falls back to "Host" when no master client is known.
            string hostNick = PhotonNetwork.MasterClient != null ? PhotonNetwork.MasterClient.NickName : "Host";

            StartCoroutine(SendUpdateRoom(roomName, mapName, gameMode, hostNick, currentPlayers, maxPlayers, status));
        }

        private IEnumerator HeartbeatLoop()
        {
            while (PhotonNetwork.InRoom && PhotonNetwork.IsMasterClient)
            {
                // The wait comes before the sync, so the first heartbeat update arrives 20 s after
                // the join-time sync.
                yield return new WaitForSeconds(20f); // Atualiza a sala a cada 20 segundos
                SyncRoomToServer("Em Partida");
            }
            // Cleared so the master role coming back to this client starts a new heartbeat.
            heartbeatCoroutine = null;
        }

        private IEnumerator SendUpdateRoom(string room, string map, string mode, string host, int players, int maxPlayers, string status)
        {
            WWWForm form = new WWWForm();
            form.AddField("action", "update_room");
            form.AddField("room_name", room);
            form.AddField("map_name", map);
            form.AddField("game_mode", mode);
            form.AddField("host_nick", host);
            form.AddField("current_players", players);
            form.AddField("max_players", maxPlayers);
            form.AddField("room_status", status);

            using (UnityWebRequest www = UnityWebRequest.Post(GetApiUrl(), form))
            {
                yield return www.SendWebRequest();
                // Failures are only logged, with no retry. The next player change or heartbeat
                // sends fresh state.
                if (!bl_UtilityHelper.IsNetworkError(www))
                {
                    Debug.Log("[LansaFen RoomSync] Sala '" + room + "' sincronizada no Painel Admin: " + www.downloadHandler.text);
                }
                else
                {
                    Debug.LogWarning("[LansaFen RoomSync] Erro ao sincronizar sala: " + www.error);
                }
            }
        }

        private IEnumerator SendCloseRoom(string room)
        {
            WWWForm form = new WWWForm();
            form.AddField("action", "close_room");
            form.AddField("room_name", room);

            // The response and any error are ignored.
            using (UnityWebRequest www = UnityWebRequest.Post(GetApiUrl(), form))
            {
                yield return www.SendWebRequest();
            }
        }

        #endregion
    }
}
