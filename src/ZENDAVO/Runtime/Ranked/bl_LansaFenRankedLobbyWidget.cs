/*
 * Shows the player's ranked standing in the lobby, using data held by bl_LansaFenRankedManager:
 * badge, rank name or calibration progress, score, win/loss line and progress bar, plus a details
 * modal whose history rows are built in code. Awake makes sure a CanvasGroup exists, OnEnable
 * subscribes UpdateUI and HandleMatchSynced to the manager's static events, and Start either draws
 * cached data or asks the manager to fetch it. A coroutine redraws once after a short delay. Every
 * frame, Update removes the widget in a match or in certain scenes, and hides it while login or
 * welcome windows are open. ToggleDetailsModal drives RefreshHistory, which calls
 * CreateHistoryRowUI once per history entry.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using ZENDAVO.ULogin;

namespace ZENDAVO.Runtime.Ranked
{
    public class bl_LansaFenRankedLobbyWidget : MonoBehaviour
    {
        [Header("UI References")]
        public Image RankBadgeImage;
        public TextMeshProUGUI RankNameText;
        public TextMeshProUGUI RankScoreText;
        public TextMeshProUGUI WinLossText;
        public Slider ProgressBar;
        public Image AccentBarImage;
        public Image ProgressFillImage;

        public GameObject DetailsModal;
        public Transform HistoryContainer;
        public TextMeshProUGUI EmptyHistoryText;

        public CanvasGroup CanvasGroupRef;

        private void OnEnable()
        {
            // The check returns before subscribing, so a widget that is about to be destroyed
            // never adds handlers. Destroy only takes effect at the end of the frame, so OnDisable
            // still runs later, and removing a delegate that was never added does nothing.
            if (bl_PhotonNetwork.InRoom || FindObjectOfType<bl_GameManager>() != null)
            {
                Destroy(this.gameObject);
                return;
            }

            // Ouvir eventos de atualização e sincronização
            bl_LansaFenRankedManager.OnRankedDataReceived += UpdateUI;
            bl_LansaFenRankedManager.OnRankedMatchSynced += HandleMatchSynced;
        }

        private void OnDisable()
        {
            // The events are static, so without this the manager would keep calling UpdateUI on a
            // widget that has already been destroyed.
            bl_LansaFenRankedManager.OnRankedDataReceived -= UpdateUI;
            bl_LansaFenRankedManager.OnRankedMatchSynced -= HandleMatchSynced;
        }

        private void Awake()
        {
            if (bl_PhotonNetwork.InRoom || FindObjectOfType<bl_GameManager>() != null)
            {
                Destroy(this.gameObject);
                return;
            }

            // Garante que temos um CanvasGroup para ocultar o painel durante o login
            CanvasGroupRef = GetComponent<CanvasGroup>();
            if (CanvasGroupRef == null)
            {
                CanvasGroupRef = gameObject.AddComponent<CanvasGroup>();
            }
        }

        private void Start()
        {
            if (bl_PhotonNetwork.InRoom || FindObjectOfType<bl_GameManager>() != null)
            {
                Destroy(this.gameObject);
                return;
            }

            // Atualiza imediatamente se já tiver dados em cache
            if (bl_LansaFenRankedManager.Instance != null && bl_LansaFenRankedManager.Instance.CurrentRanked != null)
            {
                UpdateUI(bl_LansaFenRankedManager.Instance.CurrentRanked);
            }
            else
            {
                // The stored user id falls back to 0 when the key is absent. The fetch is only
                // requested when the id or the Photon nickname can identify the player, and its
                // result reaches UpdateUI through OnRankedDataReceived.
                int uid = PlayerPrefs.GetInt("lansafen_user_id", 0);
                string nick = bl_PhotonNetwork.NickName;
                if (bl_LansaFenRankedManager.Instance != null && (uid > 0 || !string.IsNullOrEmpty(nick)))
                {
                    bl_LansaFenRankedManager.Instance.FetchPlayerRanked(uid, nick);
                }
            }

            // Runs in both branches, so cached data is drawn a second time and fetched data gets
            // one more chance to be drawn.
            StartCoroutine(CheckSpriteLoadedRoutine());
        }

        private void Update()
        {
            if (bl_PhotonNetwork.InRoom || FindObjectOfType<bl_GameManager>() != null)
            {
                Destroy(this.gameObject);
                return;
            }

            // Matching is by lowercase substring, so a scene named "CustomizerMenu" becomes
            // "customizermenu", contains "customiz", and removes the widget.
            string curScene = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name.ToLower();
            if (curScene.Contains("customiz") || curScene.Contains("login") || curScene.Contains("admin"))
            {
                Destroy(this.gameObject);
                return;
            }

            // Oculta o widget de rank se as janelas de login ou boas-vindas estiverem ativas (evita colisão visual)
            bool hideWidget = false;

            // Both windows are looked up with FindObjectOfType on every frame. Either one being
            // active in the hierarchy is enough to hide the widget.
            bl_ULoginUI loginUI = FindObjectOfType<bl_ULoginUI>();
            if (loginUI != null && loginUI.gameObject.activeInHierarchy) hideWidget = true;

            bl_SuccedLoginWindow wel = FindObjectOfType<bl_SuccedLoginWindow>();
            if (wel != null && wel.gameObject.activeInHierarchy) hideWidget = true;

            if (CanvasGroupRef != null)
            {
                // Zero alpha alone would leave the invisible panel catching clicks, so raycasts
                // and interaction are turned off together with it. The next frame after the
                // windows close sets all three back.
                CanvasGroupRef.alpha = hideWidget ? 0f : 1f;
                CanvasGroupRef.blocksRaycasts = !hideWidget;
                CanvasGroupRef.interactable = !hideWidget;
            }
        }

        private IEnumerator CheckSpriteLoadedRoutine()
        {
            // After 0.6 s the cached data is applied again. This gives GetRankedSprite another
            // try, because UpdateUI leaves the badge untouched when that call returns null.
            yield return new WaitForSeconds(0.6f);
            if (bl_LansaFenRankedManager.Instance != null && bl_LansaFenRankedManager.Instance.CurrentRanked != null)
            {
                UpdateUI(bl_LansaFenRankedManager.Instance.CurrentRanked);
            }
        }

        private void HandleMatchSynced(LansaFenRankedSyncResponse res)
        {
            // The sync payload is ignored and the manager's current cached data is drawn instead.
            if (bl_LansaFenRankedManager.Instance != null && bl_LansaFenRankedManager.Instance.CurrentRanked != null)
            {
                UpdateUI(bl_LansaFenRankedManager.Instance.CurrentRanked);
            }
        }

        public void UpdateUI(LansaFenPlayerRankedData data)
        {
            // Null data leaves every element showing whatever it showed before.
            if (data == null) return;

            // Atualiza o Badge (Emblema)
            if (RankBadgeImage != null)
            {
                Sprite badge = bl_LansaFenRankedManager.Instance.GetRankedSprite(data.medal_id);
                // With no sprite, the badge keeps its previous sprite, colour and enabled state.
                if (badge != null)
                {
                    RankBadgeImage.sprite = badge;
                    RankBadgeImage.color = Color.white;
                    RankBadgeImage.enabled = true;
                }
            }

            // Converte a cor hexadecimal da API para a cor Unity
            Color rankColor = new Color(1f, 0.75f, 0.1f); // Default gold
            // An empty color string, or one TryParseHtmlString rejects, keeps the gold default.
            if (!string.IsNullOrEmpty(data.color) && ColorUtility.TryParseHtmlString(data.color, out Color parsedColor))
            {
                rankColor = parsedColor;
            }

            if (RankNameText != null)
            {
                // While calibrating, the placement count is shown out of 5, e.g. placement_done 3
                // gives "CALIBRANDO (3/5)". Otherwise the medal name is shown in upper case.
                RankNameText.text = data.is_calibrating ? $"CALIBRANDO ({data.placement_done}/5)" : data.medal_name.ToUpper();
                RankNameText.color = rankColor;
            }

            if (AccentBarImage != null)
            {
                AccentBarImage.color = rankColor;
            }

            if (RankScoreText != null)
            {
                // N0 adds group separators with no decimals, following the current culture, e.g.
                // 12345 gives "12,345" under en-US. The text relies on TMP rich-text tags for size
                // and colour.
                RankScoreText.text = $"<b>{data.rank_score:N0}</b> <size=10><color=#AAAAAA>RP</color></size>";
            }

            if (WinLossText != null)
            {
                // Wins and losses are coloured green and red, and F0 rounds the win rate, e.g.
                // 66.7 becomes "67%".
                WinLossText.text = $"<color=#81C784><b>{data.win_count}</b>V</color> <color=#555555>|</color> <color=#E57373><b>{data.lose_count}</b>D</color>  <color=#888888>({data.win_rate:F0}% WR)</color>";
            }

            if (ProgressBar != null)
            {
                // progress_percent is taken as 0–100 and scaled down, so 45 gives 0.45.
                ProgressBar.value = data.progress_percent / 100f;
            }

            if (ProgressFillImage != null)
            {
                ProgressFillImage.color = rankColor;
                
                // Atualiza o tamanho do retângulo da barra automaticamente em % nativa Unity UI
                RectTransform rt = ProgressFillImage.GetComponent<RectTransform>();
                if (rt != null)
                {
                    // Clamping keeps the fill inside its parent, so 130 gives 1 and -10 gives 0.
                    // The x of anchorMax then sets how much of the parent's width the fill covers.
                    float progressFactor = Mathf.Clamp01(data.progress_percent / 100f);
                    rt.anchorMax = new Vector2(progressFactor, 1f);
                }
            }
        }

        public void ToggleDetailsModal()
        {
            if (DetailsModal != null)
            {
                // The history is rebuilt only when the modal opens, so each opening reflects the
                // latest CurrentRanked.
                bool state = !DetailsModal.activeSelf;
                DetailsModal.SetActive(state);
                if (state)
                {
                    RefreshHistory();
                }
            }
        }

        public void RefreshHistory()
        {
            if (HistoryContainer == null) return;

            // Clear previous items
            for (int i = HistoryContainer.childCount - 1; i >= 0; i--)
            {
                Destroy(HistoryContainer.GetChild(i).gameObject);
            }

            var data = bl_LansaFenRankedManager.Instance?.CurrentRanked;
            // A missing manager, missing data, or a null or empty history all show the
            // empty-season message and create no rows.
            if (data == null || data.history == null || data.history.Count == 0)
            {
                if (EmptyHistoryText != null)
                {
                    EmptyHistoryText.gameObject.SetActive(true);
                    EmptyHistoryText.text = "Nenhuma partida ranqueada encontrada nesta temporada.\nJogue sua primeira partida para registrar seu histórico competitivo!";
                }
                return;
            }

            if (EmptyHistoryText != null) EmptyHistoryText.gameObject.SetActive(false);

            // Rows are built in list order. The index sets each row's name and its stripe colour.
            for (int i = 0; i < data.history.Count; i++)
            {
                var h = data.history[i];
                CreateHistoryRowUI(h, i);
            }
        }

        private void CreateHistoryRowUI(LansaFenRankedHistoryItem h, int index)
        {
            // Passing false to SetParent keeps the local layout values relative to the container.
            // The 580 px row width fits all five columns, whose last one ends at x 575.
            GameObject row = new GameObject($"HistoryRow_{index}", typeof(RectTransform), typeof(Image));
            row.transform.SetParent(HistoryContainer, false);
            RectTransform rowRT = row.GetComponent<RectTransform>();
            rowRT.sizeDelta = new Vector2(580, 36);

            Image rowBg = row.GetComponent<Image>();
            // Even indices get the slightly lighter background, giving alternating stripes.
            rowBg.color = (index % 2 == 0) ? new Color(0.08f, 0.1f, 0.15f, 0.85f) : new Color(0.05f, 0.07f, 0.11f, 0.85f);

            // Detecta o resultado da partida
            bool isWin = (!string.IsNullOrEmpty(h.result) && h.result.ToLower().Contains("win")) || h.score_change > 0;
            bool isLoss = (!string.IsNullOrEmpty(h.result) && h.result.ToLower().Contains("los")) || h.score_change < 0;

            Color resCol = isWin ? new Color(0.2f, 0.8f, 0.4f) : (isLoss ? new Color(0.9f, 0.3f, 0.3f) : new Color(1f, 0.8f, 0.2f));
            string resText = isWin ? "VITÓRIA" : (isLoss ? "DERROTA" : "EMPATE");
            // Only positive changes need an explicit plus sign, since negatives already carry a
            // minus; zero prints as "0".
            string changeText = h.score_change > 0 ? $"+{h.score_change}" : $"{h.score_change}";

            // Left colored bar indicator
            GameObject sideBar = new GameObject("SideBar", typeof(RectTransform), typeof(Image));
            sideBar.transform.SetParent(row.transform, false);
            RectTransform sideRT = sideBar.GetComponent<RectTransform>();
            sideRT.anchorMin = new Vector2(0, 0);
            sideRT.anchorMax = new Vector2(0, 1);
            sideRT.pivot = new Vector2(0, 0.5f);
            sideRT.anchoredPosition = Vector2.zero;
            sideRT.sizeDelta = new Vector2(4, 0);
            sideBar.GetComponent<Image>().color = resCol;

            // 1. Column: Result Text
            GameObject resultObj = new GameObject("ResultText", typeof(RectTransform), typeof(TextMeshProUGUI));
            resultObj.transform.SetParent(row.transform, false);
            RectTransform rirt = resultObj.GetComponent<RectTransform>();
            rirt.anchorMin = new Vector2(0, 0.5f);
            rirt.anchorMax = new Vector2(0, 0.5f);
            rirt.pivot = new Vector2(0, 0.5f);
            rirt.anchoredPosition = new Vector2(16, 0);
            rirt.sizeDelta = new Vector2(85, 26);
            TextMeshProUGUI ritmp = resultObj.GetComponent<TextMeshProUGUI>();
            ritmp.fontSize = 11f;
            ritmp.fontStyle = FontStyles.Bold;
            ritmp.color = resCol;
            ritmp.text = resText;
            ritmp.alignment = TextAlignmentOptions.MidlineLeft;

            // 2. Column: RP Change
            GameObject scoreObj = new GameObject("RPText", typeof(RectTransform), typeof(TextMeshProUGUI));
            scoreObj.transform.SetParent(row.transform, false);
            RectTransform sirt = scoreObj.GetComponent<RectTransform>();
            sirt.anchorMin = new Vector2(0, 0.5f);
            sirt.anchorMax = new Vector2(0, 0.5f);
            sirt.pivot = new Vector2(0, 0.5f);
            sirt.anchoredPosition = new Vector2(105, 0);
            sirt.sizeDelta = new Vector2(85, 26);
            TextMeshProUGUI sitmp = scoreObj.GetComponent<TextMeshProUGUI>();
            sitmp.fontSize = 11.5f;
            sitmp.fontStyle = FontStyles.Bold;
            sitmp.color = resCol;
            sitmp.text = $"{changeText} RP";
            sitmp.alignment = TextAlignmentOptions.MidlineLeft;

            // 3. Column: Total Score After
            GameObject totalObj = new GameObject("ScoreAfterText", typeof(RectTransform), typeof(TextMeshProUGUI));
            totalObj.transform.SetParent(row.transform, false);
            RectTransform tirt = totalObj.GetComponent<RectTransform>();
            tirt.anchorMin = new Vector2(0, 0.5f);
            tirt.anchorMax = new Vector2(0, 0.5f);
            tirt.pivot = new Vector2(0, 0.5f);
            tirt.anchoredPosition = new Vector2(195, 0);
            tirt.sizeDelta = new Vector2(90, 26);
            TextMeshProUGUI titmp = totalObj.GetComponent<TextMeshProUGUI>();
            titmp.fontSize = 11f;
            titmp.color = new Color(0.9f, 0.9f, 0.9f);
            titmp.text = $"{h.score_after:N0} RP";
            titmp.alignment = TextAlignmentOptions.MidlineLeft;

            // 4. Column: K / D / Headshots
            GameObject kdObj = new GameObject("KDText", typeof(RectTransform), typeof(TextMeshProUGUI));
            kdObj.transform.SetParent(row.transform, false);
            RectTransform kdrt = kdObj.GetComponent<RectTransform>();
            kdrt.anchorMin = new Vector2(0, 0.5f);
            kdrt.anchorMax = new Vector2(0, 0.5f);
            kdrt.pivot = new Vector2(0, 0.5f);
            kdrt.anchoredPosition = new Vector2(295, 0);
            kdrt.sizeDelta = new Vector2(130, 26);
            TextMeshProUGUI kdtmp = kdObj.GetComponent<TextMeshProUGUI>();
            kdtmp.fontSize = 10.5f;
            kdtmp.color = new Color(0.8f, 0.8f, 0.8f);
            // Kills and deaths sit in the main colour, and headshots follow in a smaller gold
            // span.
            kdtmp.text = $"{h.kills}K / {h.deaths}D <size=9><color=#FFB800>({h.headshots} HS)</color></size>";
            kdtmp.alignment = TextAlignmentOptions.MidlineLeft;

            // 5. Column: Map & Mode
            GameObject mapObj = new GameObject("MapText", typeof(RectTransform), typeof(TextMeshProUGUI));
            mapObj.transform.SetParent(row.transform, false);
            RectTransform mprt = mapObj.GetComponent<RectTransform>();
            mprt.anchorMin = new Vector2(0, 0.5f);
            mprt.anchorMax = new Vector2(0, 0.5f);
            mprt.pivot = new Vector2(0, 0.5f);
            mprt.anchoredPosition = new Vector2(430, 0);
            mprt.sizeDelta = new Vector2(145, 26);
            TextMeshProUGUI mptmp = mapObj.GetComponent<TextMeshProUGUI>();
            mptmp.fontSize = 10f;
            mptmp.color = new Color(0.7f, 0.75f, 0.85f);
            
            // An empty or null mode or map is replaced by a fixed label, so the column is never
            // blank.
            string modeDisplay = string.IsNullOrEmpty(h.mode) ? "TDM" : h.mode;
            string mapDisplay = string.IsNullOrEmpty(h.map) ? "Desert" : h.map;
            mptmp.text = modeDisplay + " • " + mapDisplay;
            mptmp.alignment = TextAlignmentOptions.MidlineLeft;
        }
    }
}
