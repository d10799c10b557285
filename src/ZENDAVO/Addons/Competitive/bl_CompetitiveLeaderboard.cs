/*
 * Fetches a ranked top-N list by POSTing to a configured URL and renders it as a scrolling list
 * plus an optional three-slot podium. OnEnable, the refresh button and a repeating timer all call
 * FetchLeaderboard, which cancels running work and starts DoFetch. On success DoFetch hands the
 * parsed players to PopulateListAnimated, which rebuilds the rows one at a time and starts a
 * FadeInEntry coroutine for each. Rank names and icons come from the score, using the thresholds,
 * names and icons held by bl_CompetitiveManager.Instance, so those arrays must share one order.
 */
using UnityEngine;
using UnityEngine.Networking;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;

namespace ZENDAVO.Addons.Competitive
{
    /// <summary>
    /// Componente de UI para exibir o Leaderboard Ranqueado com visual premium.
    ///
    /// CONFIGURAÇÃO:
    /// 1. Coloque em um GameObject no menu de leaderboard.
    /// 2. Atribua o `entryContainer` (Grid/Vertical Layout) e o `entryPrefab`.
    /// 3. Atribua `apiURL` com a URL completa do script PHP.
    /// 4. Opcional: Atribua podiumEntries para os 3 primeiros colocados em destaque.
    /// </summary>
    public class bl_CompetitiveLeaderboard : MonoBehaviour
    {
        [Header("── API ─────────────────────────────────────────")]
        [Tooltip("URL completa do script PHP (ex: https://seusite.example/api/bl_CompRanking.php)")]
        public string apiURL = "";

        /// <summary>
        /// Sent as the "top" form field on every request; the list shows however many players the
        /// response returns, not this count.
        /// </summary>
        [Tooltip("Quantidade de jogadores a buscar (Top 100)")]
        public int topCount = 100;

        /// <summary>
        /// Used as both the first delay and the repeat interval in OnEnable, so the first automatic
        /// refresh comes this many seconds after the immediate fetch; changing it later has no
        /// effect until the component is re-enabled.
        /// </summary>
        [Tooltip("Segundos antes de tentar nova busca automática")]
        public float autoRefreshSeconds = 120f;

        [Header("── DESTAQUE DO JOGADOR LOCAL ──────────────────")]
        [Tooltip("Cor de fundo para a entrada do próprio jogador na lista")]
        public Color localPlayerHighlightColor = new Color(1f, 0.85f, 0f, 0.3f);

        [Header("── UI ───────────────────────────────────────────")]
        public Transform entryContainer;
        /// <summary>
        /// Row layout is positional: the first five TextMeshProUGUI in the prefab's hierarchy
        /// receive rank, name, clan, points and rank name in that order, and the second Image
        /// receives the insignia.
        /// </summary>
        public GameObject entryPrefab;
        public GameObject loadingIndicator;
        public TextMeshProUGUI emptyLabel;
        public TextMeshProUGUI lastUpdateLabel;
        /// <summary>
        /// Made non-interactable by SetLoading while a request is in flight.
        /// </summary>
        public Button refreshButton;

        [Header("── TOP 3 PODIUM ─────────────────────────────────")]
        [Tooltip("Objetos dedicados para exibir o Top 3 em destaque (opcional)")]
        public TextMeshProUGUI[] podiumNames = new TextMeshProUGUI[3];
        public TextMeshProUGUI[] podiumPoints = new TextMeshProUGUI[3];
        public Image[] podiumIcons = new Image[3];

        /// <summary>
        /// Indexed by list position 0–2 to tint the name text of the top three rows; rows from #4
        /// on keep the prefab's color.
        /// </summary>
        private static readonly Color[] PositionColors = new Color[]
        {
            new Color(1f, 0.84f, 0f, 1f),       // #1 Ouro
            new Color(0.75f, 0.75f, 0.75f, 1f), // #2 Prata
            new Color(0.80f, 0.50f, 0.20f, 1f)  // #3 Bronze
        };

        // A stopped fetch never reaches the end of its using block, so its request is disposed here.
        private UnityWebRequest pendingRequest;

        /// <summary>
        /// The listener added here is removed in OnDisable, so repeated enable/disable cycles never
        /// stack duplicate handlers.
        /// </summary>
        private void OnEnable()
        {
            if (refreshButton != null)
                refreshButton.onClick.AddListener(FetchLeaderboard);

            FetchLeaderboard();
            InvokeRepeating("FetchLeaderboard", autoRefreshSeconds, autoRefreshSeconds);
        }

        private void OnDisable()
        {
            // The string must match the method name exactly, since cancelling by name is what
            // stops the repeating fetch.
            CancelInvoke("FetchLeaderboard");
            // Stops DoFetch, PopulateListAnimated and every FadeInEntry together, because all run
            // on this component.
            StopAllCoroutines();
            if (pendingRequest != null) pendingRequest.Dispose();
            if (refreshButton != null)
                refreshButton.onClick.RemoveListener(FetchLeaderboard);
        }

        /// <summary>
        /// Restarts from scratch: stopping every coroutine first means a refresh during the spawn
        /// animation abandons the half-built list, which the next PopulateListAnimated destroys
        /// before rebuilding.
        /// </summary>
        public void FetchLeaderboard()
        {
            StopAllCoroutines();
            if (pendingRequest != null) pendingRequest.Dispose();
            StartCoroutine(DoFetch());
        }

        private IEnumerator DoFetch()
        {
            // Loading is switched on before the URL check so the early exit below can switch it
            // off again in the same way as every other path.
            SetLoading(true);

            if (string.IsNullOrEmpty(apiURL))
            {
                SetLoading(false);
                ShowEmpty("⚠ URL da API não configurada.");
                yield break;
            }

            WWWForm form = new WWWForm();
            form.AddField("top", topCount);

            // Assigning to pendingRequest in the using header is what lets OnDisable and
            // FetchLeaderboard reach this request if the coroutine is stopped while it waits.
            using (UnityWebRequest req = pendingRequest = UnityWebRequest.Post(apiURL, form))
            {
                // In seconds; a request that runs longer ends with an error and takes the
                // network-error branch below.
                req.timeout = 10;
                yield return req.SendWebRequest();
                // Cleared as soon as the request completes, before any outcome is examined, so
                // every later exit leaves the refresh button usable.
                SetLoading(false);

                if (req.isNetworkError || req.isHttpError)
                {
                    ShowEmpty("❌ Erro de rede: " + req.error);
                    Debug.LogError("[Leaderboard] " + req.error);
                    yield break;
                }

                // A 204 is a success with no body, so it gets its own message instead of going on
                // to JSON parsing.
                if (req.responseCode == 204) // No Content
                {
                    ShowEmpty("Nenhum jogador ranqueado ainda!");
                    yield break;
                }

                // The body must be a JSON object shaped like LeaderboardResponse, with keys
                // matching the field names of LeaderboardEntry exactly.
                LeaderboardResponse response = JsonUtility.FromJson<LeaderboardResponse>(req.downloadHandler.text);

                if (response == null || response.players == null || response.players.Count == 0)
                {
                    ShowEmpty("Nenhum resultado encontrado.");
                    yield break;
                }

                // Runs as its own coroutine, so it keeps going after DoFetch returns and the using
                // block disposes the request; the player list is already parsed and no longer
                // needs it.
                StartCoroutine(PopulateListAnimated(response.players));
            }
        }

        /// <summary>
        /// Spawns one row, then waits 0.05 s before the next, so 100 players take about 5 s to
        /// appear fully.
        /// </summary>
        private IEnumerator PopulateListAnimated(List<LeaderboardEntry> players)
        {
            // Clear existing
            foreach (Transform child in entryContainer)
                Destroy(child.gameObject);

            // Hide empty label
            if (emptyLabel != null)
                emptyLabel.gameObject.SetActive(false);

            // An empty name disables the local-player highlight below, which requires a non-empty
            // name.
            string localName = bl_DataBase.IsUserLogged
                ? bl_DataBase.Instance.LocalUser.LoginName
                : string.Empty;

            // Fill podium
            for (int i = 0; i < 3 && i < players.Count; i++)
            {
                if (i < podiumNames.Length && podiumNames[i] != null)
                    podiumNames[i].text = GetDisplayName(players[i]);

                if (i < podiumPoints.Length && podiumPoints[i] != null)
                    podiumPoints[i].text = $"{players[i].score} PTS";

                // The icon is only replaced when a sprite is found; otherwise the slot keeps
                // whatever it showed before.
                if (i < podiumIcons.Length && podiumIcons[i] != null && bl_CompetitiveManager.Instance != null)
                {
                    Sprite s = GetIconForScore(players[i].score);
                    if (s != null)
                    {
                        podiumIcons[i].sprite = s;
                        podiumIcons[i].gameObject.SetActive(true);
                    }
                }
            }

            // Update timestamp label
            if (lastUpdateLabel != null)
                lastUpdateLabel.text = $"Atualizado: {System.DateTime.Now:HH:mm:ss}";

            // Spawn Entries with Stagger Animation
            for (int i = 0; i < players.Count; i++)
            {
                LeaderboardEntry entry = players[i];
                GameObject go = Instantiate(entryPrefab, entryContainer);
                // Activated explicitly so a prefab saved inactive still appears.
                go.SetActive(true);

                // Reused if the prefab already has one, added otherwise, so the whole row's alpha
                // can be animated.
                CanvasGroup cg = go.GetComponent<CanvasGroup>();
                if (cg == null) cg = go.AddComponent<CanvasGroup>();
                cg.alpha = 0f;

                RectTransform rt = go.GetComponent<RectTransform>();
                if (rt != null)
                {
                    // Starting from left
                    rt.anchoredPosition = new Vector2(-50f, rt.anchoredPosition.y);
                }

                // Inactive children are included so texts hidden in the prefab still get filled;
                // the array follows hierarchy order.
                TextMeshProUGUI[] texts = go.GetComponentsInChildren<TextMeshProUGUI>(true);

                if (texts.Length >= 1)
                    texts[0].text = $"#{i + 1}";

                if (texts.Length >= 2)
                {
                    texts[1].text = GetDisplayName(entry);

                    // Top 3 color override
                    if (i < 3)
                        texts[1].color = PositionColors[i];
                }

                // An empty clan shows a dash; otherwise "ABC" becomes "[ABC]".
                if (texts.Length >= 3)
                    texts[2].text = string.IsNullOrEmpty(entry.clan) ? "—" : $"[{entry.clan}]";

                if (texts.Length >= 4)
                    texts[3].text = $"{entry.score} PTS";

                if (texts.Length >= 5)
                    texts[4].text = GetRankNameForScore(entry.score);

                // Insignia icon
                Image[] images = go.GetComponentsInChildren<Image>(true);
                // Index 1 is used because the root's own Image, when it has one, comes first in
                // the array.
                if (images.Length >= 2)
                {
                    Sprite icon = GetIconForScore(entry.score);
                    if (icon != null)
                    {
                        images[1].sprite = icon;
                        images[1].gameObject.SetActive(true);
                    }
                }

                // Local player highlight
                if (!string.IsNullOrEmpty(localName) && entry.name == localName)
                {
                    Image bg = go.GetComponent<Image>();
                    if (bg != null)
                    {
                        bg.color = localPlayerHighlightColor;
                    }
                }

                // Run staggered fade-in and slide animation
                StartCoroutine(FadeInEntry(cg, rt));

                // Stagger next item in list
                yield return new WaitForSeconds(0.05f);
            }
        }

        /// <summary>
        /// Animates a leaderboard entry with smooth slide-in and alpha fade.
        /// </summary>
        private IEnumerator FadeInEntry(CanvasGroup cg, RectTransform rt)
        {
            // Over 0.3 s alpha goes from 0 to 1 and x from -50 to 0; at t = 0.15 the row is at
            // alpha 0.5 and x = -25. The step follows Time.deltaTime, so the frame count varies
            // with frame rate.
            float duration = 0.3f;
            Vector2 targetPos = new Vector2(0f, rt.anchoredPosition.y);

            for (float t = 0; t < duration; t += Time.deltaTime)
            {
                cg.alpha = Mathf.Lerp(0f, 1f, t / duration);
                if (rt != null)
                {
                    rt.anchoredPosition = Vector2.Lerp(
                        new Vector2(-50f, rt.anchoredPosition.y),
                        targetPos,
                        t / duration
                    );
                }
                yield return null;
            }

            // The loop exits before t reaches the duration, so the end values are set here
            // explicitly.
            cg.alpha = 1f;
            if (rt != null) rt.anchoredPosition = targetPos;
        }

        /// <summary>
        /// Prefers the nick and falls back to the name when the nick is null or empty.
        /// </summary>
        private string GetDisplayName(LeaderboardEntry e)
            => !string.IsNullOrEmpty(e.nick) ? e.nick : e.name;

        /// <summary>
        /// Dynamically resolves the corresponding competitive rank insignia icon sprite
        /// based on the player's score thresholds.
        /// </summary>
        /// <param name="score">Ranked score of the player.</param>
        /// <returns>The Sprite icon, or null if manager or icons are not configured.</returns>
        private Sprite GetIconForScore(int score)
        {
            if (bl_CompetitiveManager.Instance == null) return null;
            var mgr = bl_CompetitiveManager.Instance;
            if (mgr.rankIcons == null || mgr.rankIcons.Length == 0) return null;

            // thresholds[0] is never compared, so any score below thresholds[1] gives index 0.
            // With the manager's default thresholds, 650 passes 100, 300 and 600 and stops at
            // 1000, giving index 3.
            int idx = 0;
            for (int i = 1; i < mgr.rankThresholds.Length; i++)
            {
                if (score < mgr.rankThresholds[i]) break;
                idx = i;
            }

            // Fallback: use last icon if score exceeds predefined rank thresholds
            if (idx >= mgr.rankIcons.Length)
                return mgr.rankIcons[mgr.rankIcons.Length - 1];

            return mgr.rankIcons[idx];
        }

        /// <summary>
        /// Same index walk as GetIconForScore, but it returns an empty string instead of clamping
        /// when rankNames is shorter than the thresholds, and it ignores placement status.
        /// </summary>
        private string GetRankNameForScore(int score)
        {
            if (bl_CompetitiveManager.Instance == null) return "";
            var mgr = bl_CompetitiveManager.Instance;

            int idx = 0;
            for (int i = 1; i < mgr.rankThresholds.Length; i++)
            {
                if (score < mgr.rankThresholds[i]) break;
                idx = i;
            }
            if (idx >= mgr.rankNames.Length) return "";
            return mgr.rankNames[idx];
        }

        private void SetLoading(bool isLoading)
        {
            if (loadingIndicator != null)
                loadingIndicator.SetActive(isLoading);
            if (refreshButton != null)
                refreshButton.interactable = !isLoading;
        }

        /// <summary>
        /// Shows the message without clearing existing rows, so a failed refresh leaves the
        /// previous list visible under it; only PopulateListAnimated hides the label again.
        /// </summary>
        private void ShowEmpty(string msg)
        {
            if (emptyLabel != null) { emptyLabel.text = msg; emptyLabel.gameObject.SetActive(true); }
        }

        #region Data Models
        /// <summary>
        /// Field names are the JSON keys read by JsonUtility; status is parsed but never read by
        /// this class.
        /// </summary>
        [Serializable]
        public class LeaderboardEntry
        {
            public string name, nick;
            public int score;
            public string clan, status;
        }

        [Serializable]
        private class LeaderboardResponse
        {
            public List<LeaderboardEntry> players;
        }
        #endregion
    }
}
