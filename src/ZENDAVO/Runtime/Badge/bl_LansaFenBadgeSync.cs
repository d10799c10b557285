/*
 * Keeps one persistent component that loads the signed-in player's badge grades from the web
 * backend and sends match score as badge XP. Each scene load resets the score already counted and
 * starts a fetch, and ForceSyncNow posts only the score gained since then. Both paths go through
 * Send, which posts the form, copies the returned grades into the level properties, then raises
 * OnBadgesUpdated and, when grades were gained, OnBadgeLevelUp. Without a stored user id above
 * zero no request is made.
 */
using System;
using System.Collections;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace ZENDAVO.Runtime.Badge
{
    /// <summary>
    /// Keeps the signed-in player's badges (five weapon categories, grades 0–9) in step with the web backend
    /// (api_lansafen.php): loads them on every scene load, and ForceSyncNow sends the badge XP of the match
    /// (the match score gained since the last sync, credited to the selected badge's category).
    /// Instanciado de forma automática após o carregamento da primeira cena.
    /// </summary>
    public class bl_LansaFenBadgeSync : MonoBehaviour
    {
        /// <summary>
        /// Set by AutoInitialize or by the first Awake; any later copy destroys itself in Awake.
        /// </summary>
        private static bl_LansaFenBadgeSync instance;
        public static bl_LansaFenBadgeSync Instance => instance;

        /// <summary>
        /// Static, so listeners can subscribe before the instance exists; raised only after a
        /// successful answer, when the level properties already hold the new grades.
        /// </summary>
        public static event Action<BadgeData> OnBadgesUpdated;
        public static event Action<BadgeLevelUp[]> OnBadgeLevelUp;

        public string SelectedBadge { get; private set; } = "";
        public int AssaultLevel { get; private set; }
        public int SniperLevel { get; private set; }
        public int ScoutLevel { get; private set; }
        public int KnifeLevel { get; private set; }
        public int EliteLevel { get; private set; }

        /// <summary>The match score already sent as badge XP in this scene.</summary>
        private int sentScore;

        [Serializable]
        private class BadgeAnswer
        {
            public string status;
            public string message;
            public BadgeData badges;
            public BadgeLevelUp[] level_ups;
        }

        /// <summary>
        /// Runs once after the first scene has loaded and creates the object only when no instance
        /// exists yet.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void AutoInitialize()
        {
            if (instance == null)
            {
                GameObject go = new GameObject("bl_LansaFenBadgeSync");
                instance = go.AddComponent<bl_LansaFenBadgeSync>();
                DontDestroyOnLoad(go);
            }
        }

        private void Awake()
        {
            // A second copy removes itself before subscribing, so sceneLoaded keeps a single
            // handler.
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

        /// <summary>
        /// Fetches for the scene the object was created in; later scenes fetch through
        /// OnSceneLoaded.
        /// </summary>
        private void Start()
        {
            FetchBadges();
        }

        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            // Reset so the next ForceSyncNow counts the new scene's score from zero.
            sentScore = 0;
            FetchBadges();
        }

        private string GetApiUrl()
        {
            bl_LoginProDataBase db = Resources.Load<bl_LoginProDataBase>("LoginDataBasePro");
            if (db != null && !string.IsNullOrEmpty(db.PhpHostPath))
            {
                // TrimEnd avoids a doubled slash when the host path ends with one; without a
                // configured path a fixed local address is used.
                return db.PhpHostPath.TrimEnd('/') + "/api_lansafen.php";
            }
            return "http://localhost/api/api_lansafen.php";
        }

        public int GetLevelOfCategory(string category)
        {
            // Matching ignores case; a null or unknown category gives grade 0.
            switch (category == null ? "" : category.ToUpper())
            {
                case "ASSAULT": return AssaultLevel;
                case "SNIPER": return SniperLevel;
                case "SCOUT": return ScoutLevel;
                case "KNIFE": return KnifeLevel;
                case "ELITE": return EliteLevel;
                default: return 0;
            }
        }

        /// <summary>Loads the signed-in player's badges; without a signed-in player nothing is asked.</summary>
        public void FetchBadges()
        {
            int userId = PlayerPrefs.GetInt("lansafen_user_id", 0);
            if (userId <= 0) return;
            WWWForm form = new WWWForm();
            form.AddField("action", "get_badges");
            form.AddField("user_id", userId);
            StartCoroutine(Send(form));
        }

        /// <summary>
        /// Sends the badge XP gained since the last sync now (the local player's match score), then raises
        /// the updated badges and any grades gained.
        /// </summary>
        public void ForceSyncNow()
        {
            int userId = PlayerPrefs.GetInt("lansafen_user_id", 0);
            if (userId <= 0) return;
            // A missing or non-int Score property counts as 0.
            int score = PhotonNetwork.LocalPlayer.CustomProperties["Score"] is int s ? s : 0;
            // Example: score 120 with 80 already sent gives xp 40 and sentScore 120; if score
            // later reads 50, xp is 0 and sentScore stays 120, so no score is sent twice.
            int xp = Mathf.Max(0, score - sentScore);
            sentScore = Mathf.Max(sentScore, score);

            WWWForm form = new WWWForm();
            form.AddField("action", "sync_badges");
            form.AddField("user_id", userId);
            // The category is the text before the first underscore, so SNIPER_B1 gives SNIPER;
            // with no selected badge ASSAULT is used.
            form.AddField("category", string.IsNullOrEmpty(SelectedBadge) ? "ASSAULT" : SelectedBadge.Split('_')[0]);
            form.AddField("xp", xp);
            StartCoroutine(Send(form));
        }

        private IEnumerator Send(WWWForm form)
        {
            using (UnityWebRequest www = UnityWebRequest.Post(GetApiUrl(), form))
            {
                yield return www.SendWebRequest();

                if (bl_UtilityHelper.IsNetworkError(www))
                {
                    Debug.LogWarning("[LansaFen Badges] Erro ao sincronizar badges: " + www.error);
                    yield break;
                }
                BadgeAnswer res = JsonUtility.FromJson<BadgeAnswer>(www.downloadHandler.text);
                // A malformed body, a non-success status or missing badges leaves every property
                // unchanged and raises nothing.
                if (res == null || res.status != "success" || res.badges == null) yield break;

                BadgeData data = res.badges;
                SelectedBadge = data.selected_badge ?? "";
                AssaultLevel = data.assault_lev;
                SniperLevel = data.sniper_lev;
                ScoutLevel = data.scout_lev;
                KnifeLevel = data.knife_lev;
                EliteLevel = data.elite_lev;
                OnBadgesUpdated?.Invoke(data);
                // Raised only when the answer lists at least one gained grade.
                if (res.level_ups != null && res.level_ups.Length > 0) OnBadgeLevelUp?.Invoke(res.level_ups);
            }
        }
    }
}
