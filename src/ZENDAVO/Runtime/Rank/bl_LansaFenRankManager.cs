/*
 * Keeps one persistent manager that fetches the signed-in player's rank from the web API whenever
 * a menu or lobby scene loads, and posts end-of-match score changes. The instance is created after
 * the first scene loads, subscribes to sceneLoaded in Awake, and replays the check for the current
 * scene in Start. Results come back as JsonUtility-parsed responses. Listeners learn of them only
 * through the static OnRankDataReceived and OnPlayerLeveledUp actions, fired only on a "success"
 * status.
 */
using System;
using System.Collections;
using ZENDAVO.Runtime.UI;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace ZENDAVO.Runtime.Rank
{
    /// <summary>
    /// Modelo de Ranque de patente do jogador.
    /// </summary>
    [Serializable]
    public class LansaFenPlayerRankData
    {
        public int id;
        public string nick;
        public int score;
        public int level;
        public string rank_name;
        public string rank_url;
        public string class_url;
        public float progress;
        public string next_rank;
        public int next_score;
    }

    /// <summary>
    /// Resposta genérica de consultas da API de Rank.
    /// </summary>
    [Serializable]
    public class LansaFenRankApiResponse
    {
        public string status;
        public string message;
        public LansaFenPlayerRankData player;
    }

    /// <summary>
    /// Resposta de sincronização de pontuação ao fim da partida.
    /// </summary>
    [Serializable]
    public class LansaFenScoreSyncResponse
    {
        public string status;
        public int new_score;
        public int new_level;
        public string rank_name;
        public bool level_up;
        public int coins_bonus;
        public string rank_url;
        public string class_url;
    }

    /// <summary>
    /// Gerenciador Singleton em Tempo de Execução do Lobby e Patentes do ZENDAVO.
    /// Integra-se diretamente com o Backend PHP para persistir ranks competitivos.
    /// Instanciado de forma automática após o carregamento da primeira cena.
    /// </summary>
    public class bl_LansaFenRankManager : MonoBehaviour
    {
        private static bl_LansaFenRankManager instance;
        public static bl_LansaFenRankManager Instance => instance;

        public LansaFenPlayerRankData CurrentRankData { get; private set; }

        /// <summary>
        /// Static, so listeners can subscribe before the instance exists. They are invoked only
        /// after a successful response.
        /// </summary>
        public static Action<LansaFenPlayerRankData> OnRankDataReceived;
        public static Action<LansaFenScoreSyncResponse> OnPlayerLeveledUp;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void AutoInitialize()
        {
            // AddComponent runs Awake immediately, which already sets instance and subscribes to
            // sceneLoaded; the assignment then stores the same object.
            if (instance == null)
            {
                GameObject go = new GameObject("bl_LansaFenRankManager");
                instance = go.AddComponent<bl_LansaFenRankManager>();
                DontDestroyOnLoad(go);
            }
        }

        private void Awake()
        {
            // Any second copy, such as one placed in a scene, destroys itself, so only one object
            // reacts to scene loads.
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
            // Also runs for a copy destroyed in Awake; removing a handler that was never added is
            // a no-op.
            SceneManager.sceneLoaded -= OnSceneLoaded;
        }

        private void Start()
        {
            // The sceneLoaded event for the scene active at creation has already fired, so Start
            // replays the check for it.
            OnSceneLoaded(SceneManager.GetActiveScene(), LoadSceneMode.Single);
        }

        /// <summary>
        /// When the signed-in player reaches the lobby (a menu/lobby scene, or one with bl_LobbyUI), the
        /// patente is fetched for the lobby.
        /// </summary>
        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            // A stored user id of 0 (the default) means no signed-in player, and nothing is
            // fetched. Scene names are lowercased, so "MainMenu" matches "menu".
            int userId = PlayerPrefs.GetInt("lansafen_user_id", 0);
            string sceneName = scene.name.ToLower();
            if (userId > 0 && (sceneName.Contains("menu") || sceneName.Contains("lobby") || FindObjectOfType<bl_LobbyUI>() != null))
            {
                FetchPlayerRank(userId);
            }
        }

        private string GetApiUrl()
        {
            bl_LoginProDataBase db = Resources.Load<bl_LoginProDataBase>("LoginDataBasePro");
            if (db != null && !string.IsNullOrEmpty(db.PhpHostPath))
            {
                // Trailing slashes are trimmed so exactly one slash precedes api_lansafen.php.
                return db.PhpHostPath.TrimEnd('/') + "/api_lansafen.php";
            }
            return "http://localhost/api/api_lansafen.php";
        }

        /// <summary>
        /// Busca os dados de patente do jogador na hospedagem web do LoginPro.
        /// </summary>
        public void FetchPlayerRank(int userId)
        {
            StartCoroutine(DoFetchRank(userId));
        }

        private IEnumerator DoFetchRank(int userId)
        {
            WWWForm form = new WWWForm();
            form.AddField("action", "get_player_rank");
            form.AddField("user_id", userId);

            using (UnityWebRequest www = UnityWebRequest.Post(GetApiUrl(), form))
            {
                // The coroutine resumes once the request finishes, and the using block disposes it
                // afterwards.
                yield return www.SendWebRequest();

                // On a network error or a status other than "success", CurrentRankData keeps its
                // previous value and no event fires.
                if (!bl_UtilityHelper.IsNetworkError(www))
                {
                    string json = www.downloadHandler.text;
                    LansaFenRankApiResponse res = JsonUtility.FromJson<LansaFenRankApiResponse>(json);

                    if (res != null && res.status == "success")
                    {
                        CurrentRankData = res.player;
                        OnRankDataReceived?.Invoke(CurrentRankData);
                        Debug.Log($"[LansaFen Ranks] Patente: {CurrentRankData.rank_name} (Nv. {CurrentRankData.level}) - {CurrentRankData.score} EXP");
                    }
                }
            }
        }

        /// <summary>
        /// Sincroniza os pontos e kills/deaths acumulados na partida com o servidor web.
        /// </summary>
        public void SyncMatchScore(int userId, int scoreAdded, int kills, int deaths)
        {
            StartCoroutine(DoSyncScore(userId, scoreAdded, kills, deaths));
        }

        private IEnumerator DoSyncScore(int userId, int scoreAdded, int kills, int deaths)
        {
            WWWForm form = new WWWForm();
            form.AddField("action", "sync_score");
            form.AddField("user_id", userId);
            form.AddField("add_score", scoreAdded);
            form.AddField("add_kills", kills);
            form.AddField("add_deaths", deaths);

            using (UnityWebRequest www = UnityWebRequest.Post(GetApiUrl(), form))
            {
                yield return www.SendWebRequest();

                if (!bl_UtilityHelper.IsNetworkError(www))
                {
                    string json = www.downloadHandler.text;
                    LansaFenScoreSyncResponse res = JsonUtility.FromJson<LansaFenScoreSyncResponse>(json);

                    if (res != null && res.status == "success")
                    {
                        // A successful sync without a level-up changes nothing here. The returned
                        // new_score is not written into CurrentRankData.
                        if (res.level_up)
                        {
                            Debug.Log($"[LansaFen Ranks] PARABÉNS! Subiu para {res.rank_name} (Nv. {res.new_level})! Bônus: +{res.coins_bonus} Coins!");
                            OnPlayerLeveledUp?.Invoke(res);
                        }
                    }
                }
            }
        }
    }
}
