using System;
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace ZENDAVO.Runtime.Ranked
{
    /// <summary>
    /// LansaFen Ranked — the player's competitive record (ranked points, medal, calibration and match history)
    /// from the web backend (api_lansafen.php). Every match is ranked: when a match ends (the bl_EventHandler.onRoundEnd
    /// that ends it, inside a room) the local player's result is submitted once per map scene, CurrentRanked is refreshed,
    /// then OnRankedMatchSynced (and OnRankedPromoted on a promotion) are raised.
    /// Instanciado de forma automática após o carregamento da primeira cena e mantido entre cenas.
    /// </summary>
    public class bl_LansaFenRankedManager : MonoBehaviour
    {
        private static bl_LansaFenRankedManager instance;
        public static bl_LansaFenRankedManager Instance => instance;

        /// <summary>Null until the first successful fetch.</summary>
        public LansaFenPlayerRankedData CurrentRanked { get; private set; }

        public static Action<LansaFenPlayerRankedData> OnRankedDataReceived;
        public static Action<LansaFenRankedSyncResponse> OnRankedMatchSynced;
        public static Action<LansaFenRankedSyncResponse> OnRankedPromoted;

        private readonly Dictionary<int, Sprite> medalSprites = new Dictionary<int, Sprite>();
        private readonly HashSet<int> medalLoads = new HashSet<int>();
        private bool matchSubmitted;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void AutoInitialize()
        {
            if (instance == null)
            {
                GameObject go = new GameObject("bl_LansaFenRankedManager");
                instance = go.AddComponent<bl_LansaFenRankedManager>();
                DontDestroyOnLoad(go);
            }
        }

        private void Awake()
        {
            if (instance != null && instance != this)
            {
                Destroy(gameObject);
                return;
            }
            instance = this;
            DontDestroyOnLoad(gameObject);
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        private void OnDestroy()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
        }

        private void OnEnable()
        {
            bl_EventHandler.onRoundEnd += OnMatchEnd;
        }

        private void OnDisable()
        {
            bl_EventHandler.onRoundEnd -= OnMatchEnd;
        }

        /// <summary>Each map scene is a new match.</summary>
        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            matchSubmitted = false;
        }

        private string GetApiUrl()
        {
            bl_LoginProDataBase db = Resources.Load<bl_LoginProDataBase>("LoginDataBasePro");
            if (db != null && !string.IsNullOrEmpty(db.PhpHostPath))
            {
                return db.PhpHostPath.TrimEnd('/') + "/api_lansafen.php";
            }
            return "http://localhost/api/api_lansafen.php";
        }

        /// <summary>
        /// Busca o perfil ranqueado do jogador (by the web account id, or by the nick when the id is 0).
        /// </summary>
        public void FetchPlayerRanked(int userId, string nick)
        {
            StartCoroutine(DoFetchRanked(userId, nick));
        }

        private IEnumerator DoFetchRanked(int userId, string nick)
        {
            WWWForm form = new WWWForm();
            form.AddField("action", "get_player_ranked");
            form.AddField("user_id", userId);
            form.AddField("nick", nick ?? "");

            using (UnityWebRequest www = UnityWebRequest.Post(GetApiUrl(), form))
            {
                yield return www.SendWebRequest();

                if (!bl_UtilityHelper.IsNetworkError(www))
                {
                    LansaFenRankedApiResponse res = JsonUtility.FromJson<LansaFenRankedApiResponse>(www.downloadHandler.text);
                    if (res != null && res.status == "success" && res.data != null)
                    {
                        CurrentRanked = res.data;
                        OnRankedDataReceived?.Invoke(CurrentRanked);
                    }
                }
                else
                {
                    Debug.LogWarning("[LansaFen Ranked] Erro ao buscar perfil ranqueado: " + www.error);
                }
            }
        }

        private void OnMatchEnd()
        {
            if (matchSubmitted || !PhotonNetwork.InRoom || !ZENDAVO.Addons.Competitive.bl_RankedGamemodeController.RoundEndEndsMatch) return;
            int userId = PlayerPrefs.GetInt("lansafen_user_id", 0);
            string nick = PhotonNetwork.NickName;
            if (userId <= 0 && string.IsNullOrEmpty(nick)) return;
            matchSubmitted = true;

            Player local = PhotonNetwork.LocalPlayer;
            Room room = PhotonNetwork.CurrentRoom;
            WWWForm form = new WWWForm();
            form.AddField("action", "submit_ranked_match");
            form.AddField("user_id", userId);
            form.AddField("nick", nick ?? "");
            form.AddField("result", GetMatchResult());
            form.AddField("kills", local.CustomProperties["Kills"] is int kills ? kills : 0);
            form.AddField("deaths", local.CustomProperties["Deaths"] is int deaths ? deaths : 0);
            form.AddField("mode", room.GetGameMode().ToString());
            form.AddField("map", room.CustomProperties["rLn"] != null ? room.CustomProperties["rLn"].ToString() : SceneManager.GetActiveScene().name);
            StartCoroutine(DoSubmitMatch(userId, nick, form));
        }

        /// <summary>
        /// "win", "loss" or "draw" for the local player: by the team scores, or without teams by having the
        /// highest score.
        /// </summary>
        private static string GetMatchResult()
        {
            Team team = PhotonNetwork.LocalPlayer.GetPlayerTeam();
            if (team == Team.All)
            {
                return PhotonNetwork.PlayerList.GetPlayerWithHighestScore() == PhotonNetwork.LocalPlayer ? "win" : "loss";
            }
            int own = PhotonNetwork.CurrentRoom.GetRoomScore(team);
            int other = PhotonNetwork.CurrentRoom.GetRoomScore(team == Team.Team1 ? Team.Team2 : Team.Team1);
            return own > other ? "win" : own < other ? "loss" : "draw";
        }

        private IEnumerator DoSubmitMatch(int userId, string nick, WWWForm form)
        {
            using (UnityWebRequest www = UnityWebRequest.Post(GetApiUrl(), form))
            {
                yield return www.SendWebRequest();

                if (bl_UtilityHelper.IsNetworkError(www))
                {
                    Debug.LogWarning("[LansaFen Ranked] Erro ao enviar partida ranqueada: " + www.error);
                    yield break;
                }
                LansaFenRankedSyncResponse res = JsonUtility.FromJson<LansaFenRankedSyncResponse>(www.downloadHandler.text);
                if (res == null || res.status != "success") yield break;

                // The panels redraw from CurrentRanked when the sync is raised, so it is refreshed first.
                yield return DoFetchRanked(userId, nick);
                OnRankedMatchSynced?.Invoke(res);
                if (res.promoted) OnRankedPromoted?.Invoke(res);
            }
        }

        /// <summary>
        /// The medal's sprite: Resources/Ranked/{id}, else downloaded once from the assets host
        /// (/assets/images/ranks/ranked/{id}.png); null until it has loaded.
        /// </summary>
        public Sprite GetRankedSprite(int medalId)
        {
            if (medalSprites.TryGetValue(medalId, out Sprite cached)) return cached;
            Sprite local = Resources.Load<Sprite>($"Ranked/{medalId}");
            if (local != null)
            {
                medalSprites[medalId] = local;
                return local;
            }
            if (medalLoads.Add(medalId)) StartCoroutine(LoadMedalSprite(medalId));
            return null;
        }

        private IEnumerator LoadMedalSprite(int medalId)
        {
            bl_LoginProDataBase db = bl_LoginProDataBase.Instance;
            string url = (db != null ? db.AssetsHostPath.TrimEnd('/') : "") + $"/assets/images/ranks/ranked/{medalId}.png";
            using (UnityWebRequest www = UnityWebRequestTexture.GetTexture(url))
            {
                www.timeout = 8;
                yield return www.SendWebRequest();
                Texture2D tex = bl_UtilityHelper.IsNetworkError(www) ? null : DownloadHandlerTexture.GetContent(www);
                if (tex != null)
                    medalSprites[medalId] = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
            }
            // A failed load may be tried again by a later call.
            medalLoads.Remove(medalId);
        }
    }
}
