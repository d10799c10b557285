/*
 * Shows a ranked-result panel after a competitive match and keeps it in step with the match state.
 * The panel is either assigned in the Inspector or built in code under the first Canvas found, and
 * Start hides it. When the ranked manager raises its match-synced event, the panel opens, frees
 * the cursor, counts the score from its old to its new value and starts a six-second timer. A
 * promotion event fills and shows a banner. Close is the single exit path: the timer, the close
 * button, Escape/Space/Enter, a local player spawn or the match returning to Playing all reach it,
 * and it re-locks the cursor only when the match state is Playing.
 */
using System.Collections;
using ZENDAVO.Runtime.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ZENDAVO.Runtime.Ranked
{
    /// <summary>
    /// LansaFen Ranked — painel de resultado ranqueado
    /// ao final da partida competitiva.
    /// </summary>
    public class bl_LansaFenRankedEndGameUI : MonoBehaviour
    {
        /// <summary>
        /// Root object whose active state is the panel's visibility. Update, Close and
        /// HandleMatchSynced all test it, and when it is left unassigned CreateRuntimeUI fills it.
        /// </summary>
        [Header("UI References")]
        public GameObject Container;
        /// <summary>
        /// Each reference may be null and every writer checks it first, so an unassigned element is
        /// simply skipped; CreateRuntimeUI overwrites all of them when it builds the panel.
        /// </summary>
        public Image RankIconImage;
        public TextMeshProUGUI RankTitleText;
        public TextMeshProUGUI ScoreDeltaText;
        public TextMeshProUGUI CurrentScoreText;
        public Slider ProgressBar;
        public TextMeshProUGUI ProgressText;

        /// <summary>
        /// Shown only by HandlePromoted and hidden by Start and Close. In the runtime-built layout
        /// it is a child of Container, so it is visible only while the panel is.
        /// </summary>
        public GameObject PromotionBanner;
        public TextMeshProUGUI PromotionText;

        private CanvasGroup _canvasGroup;
        /// <summary>
        /// Handle of the pending auto-close timer, kept so that a new result or a manual Close can
        /// cancel it. Close sets it back to null, including when the timer itself calls Close.
        /// </summary>
        private Coroutine _autoCloseCoroutine;

        /// <summary>
        /// Subscriptions last only while the component is enabled and are removed in OnDisable with
        /// the same handlers, so a disabled panel ignores results and spawns.
        /// </summary>
        private void OnEnable()
        {
            bl_LansaFenRankedManager.OnRankedMatchSynced += HandleMatchSynced;
            bl_LansaFenRankedManager.OnRankedPromoted += HandlePromoted;
            bl_EventHandler.onLocalPlayerSpawn += OnPlayerSpawn;
        }

        private void OnDisable()
        {
            bl_LansaFenRankedManager.OnRankedMatchSynced -= HandleMatchSynced;
            bl_LansaFenRankedManager.OnRankedPromoted -= HandlePromoted;
            bl_EventHandler.onLocalPlayerSpawn -= OnPlayerSpawn;
        }

        /// <summary>
        /// Builds the fallback panel when nothing was assigned, then hides both panel and banner so
        /// the screen starts clear. If no Canvas exists, CreateRuntimeUI returns without setting
        /// Container, and HandleMatchSynced tries the build again.
        /// </summary>
        private void Start()
        {
            if (Container == null)
            {
                CreateRuntimeUI();
            }

            if (Container != null)
            {
                Container.SetActive(false);
            }
            if (PromotionBanner != null)
            {
                PromotionBanner.SetActive(false);
            }
        }

        private void Update()
        {
            // Input and state checks run only while the panel is shown; a hidden or missing panel
            // needs no watching.
            if (Container == null || !Container.activeSelf)
                return;

            // Se a partida recomeçar, fecha o painel instantaneamente
            if (bl_GameManager.Instance != null && bl_GameManager.Instance.GameMatchState == MatchState.Playing)
            {
                Close();
                return;
            }

            // Fecha ao apertar ESC, Espaço ou Enter
            if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return))
            {
                Close();
            }
        }

        /// <summary>
        /// A respawn of the local player means play has resumed, so the panel is dismissed.
        /// </summary>
        private void OnPlayerSpawn()
        {
            Close();
        }

        /// <summary>
        /// Entry point for a finished ranked match. It opens the panel, then starts both the result
        /// animation and the auto-close timer.
        /// </summary>
        private void HandleMatchSynced(LansaFenRankedSyncResponse res)
        {
            // Suprime a animação atrasada se o jogador já voltou a jogar
            if (bl_GameManager.Instance != null && bl_GameManager.Instance.GameMatchState == MatchState.Playing)
            {
                return;
            }

            // Retries the fallback build, which covers the case where Start found no Canvas.
            if (Container == null)
            {
                CreateRuntimeUI();
            }

            if (Container != null)
            {
                Container.SetActive(true);
                bl_UtilityHelper.LockCursor(false); // Exibe o cursor para clicar em Fechar
            }

            // A second result that arrives before the timer ends cancels the old timer first;
            // otherwise that timer would close the refreshed panel early. The handle is reassigned
            // just below.
            if (_autoCloseCoroutine != null)
                StopCoroutine(_autoCloseCoroutine);

            StartCoroutine(AnimateRankedResult(res));
            _autoCloseCoroutine = StartCoroutine(AutoCloseRoutine(6f));
        }

        /// <summary>
        /// Writes the new medal name in upper case and the bonus coins into the banner; for
        /// example, a coins_bonus of 50 ends the text with "+50 Coins de Bônus!". It does not open
        /// Container itself.
        /// </summary>
        private void HandlePromoted(LansaFenRankedSyncResponse res)
        {
            if (PromotionBanner != null)
            {
                PromotionBanner.SetActive(true);
                if (PromotionText != null)
                {
                    PromotionText.text = $"PROMOÇÃO DE RANK!\n<color=#FFD700>{res.new_medal_name.ToUpper()}</color>\n+{res.coins_bonus} Coins de Bônus!";
                }
            }
        }

        /// <summary>
        /// Waits the given seconds of scaled time (WaitForSeconds follows Time.timeScale), then
        /// calls Close, which also clears the stored handle.
        /// </summary>
        private IEnumerator AutoCloseRoutine(float delay)
        {
            yield return new WaitForSeconds(delay);
            Close();
        }

        /// <summary>
        /// Can run when the panel is already closed, because each step either checks for null or
        /// only sets objects inactive again.
        /// </summary>
        public void Close()
        {
            if (_autoCloseCoroutine != null)
            {
                StopCoroutine(_autoCloseCoroutine);
                _autoCloseCoroutine = null;
            }

            if (Container != null)
            {
                Container.SetActive(false);
            }
            if (PromotionBanner != null)
            {
                PromotionBanner.SetActive(false);
            }

            // Se a partida ainda estiver em andamento, esconde o cursor novamente
            if (bl_GameManager.Instance != null && bl_GameManager.Instance.GameMatchState == MatchState.Playing)
            {
                bl_UtilityHelper.LockCursor(true);
            }
        }

        /// <summary>
        /// Writes the result in this order: icon, title, delta, then a one-second score count. The
        /// progress bar and its text are set only after the count, so while the score text exists
        /// the bar changes when the counter finishes.
        /// </summary>
        private IEnumerator AnimateRankedResult(LansaFenRankedSyncResponse res)
        {
            // Ícone
            if (RankIconImage != null)
            {
                Sprite sprite = bl_LansaFenRankedManager.Instance.GetRankedSprite(res.new_medal);
                RankIconImage.sprite = sprite;
                // A missing sprite hides the image rather than keeping the previous icon.
                RankIconImage.enabled = sprite != null;
            }

            // Título
            if (RankTitleText != null)
            {
                // During calibration the count shown is placements done, derived from those left;
                // for example, a placement_left of 2 gives "CALIBRANDO (3/5)".
                RankTitleText.text = res.is_calibrating ? $"CALIBRANDO ({5 - res.placement_left}/5)" : res.new_medal_name.ToUpper();
            }

            // Delta (+25 ou -18)
            if (ScoreDeltaText != null)
            {
                // Zero counts as a gain and reads "+0 RP" in green. A negative value already
                // carries its minus sign, so -18 reads "-18 RP" in red.
                if (res.score_change >= 0)
                    ScoreDeltaText.text = $"<color=#00FF66>+{res.score_change} RP</color>";
                else
                    ScoreDeltaText.text = $"<color=#FF3333>{res.score_change} RP</color>";
            }

            // Score Contador Animado
            if (CurrentScoreText != null)
            {
                float duration = 1.0f;
                float elapsed = 0f;
                int start = res.old_score;
                int end = res.new_score;

                // Counts from old_score to new_score over one second of frame time, writing once
                // per frame. For example, going from 1200 to 1225 shows 1210 after 0.4 s. The
                // clamp keeps the final frame from overshooting the end value.
                while (elapsed < duration)
                {
                    elapsed += Time.deltaTime;
                    float t = Mathf.Clamp01(elapsed / duration);
                    int val = Mathf.RoundToInt(Mathf.Lerp(start, end, t));
                    CurrentScoreText.text = $"{val} RP";
                    yield return null;
                }
                // Writes the end value directly, so the text is exact whatever the loop last
                // wrote.
                CurrentScoreText.text = $"{res.new_score} RP";
            }

            // Barra de Progresso
            if (ProgressBar != null)
            {
                // A Slider built by CreateRuntimeUI keeps the default 0–1 range, so the percent is
                // scaled down; for example, 40 becomes 0.4.
                ProgressBar.value = res.progress_percent / 100f;
            }
            if (ProgressText != null)
            {
                ProgressText.text = $"{res.progress_percent}% para próxima divisão";
            }
        }

        /// <summary>
        /// Builds the whole fallback panel under the first Canvas that FindObjectOfType returns and
        /// points every UI reference above at the new elements. It does nothing when no Canvas
        /// exists. Children keep the default centred anchors, so each anchoredPosition is an offset
        /// from the panel's centre.
        /// </summary>
        private void CreateRuntimeUI()
        {
            Canvas mainCanvas = FindObjectOfType<Canvas>();
            if (mainCanvas == null) return;

            GameObject panel = new GameObject("RankedEndGamePanel", typeof(RectTransform), typeof(Image), typeof(CanvasGroup));
            panel.transform.SetParent(mainCanvas.transform, false);
            _canvasGroup = panel.GetComponent<CanvasGroup>();

            RectTransform pRect = panel.GetComponent<RectTransform>();
            pRect.anchorMin = new Vector2(0.5f, 0.5f);
            pRect.anchorMax = new Vector2(0.5f, 0.5f);
            pRect.pivot = new Vector2(0.5f, 0.5f);
            pRect.sizeDelta = new Vector2(380, 210);
            pRect.anchoredPosition = new Vector2(0, 50);

            Image pImg = panel.GetComponent<Image>();
            pImg.color = new Color(0.06f, 0.08f, 0.12f, 0.96f);

            // Borda Dourada Ranqueada
            UnityEngine.UI.Outline outline = panel.AddComponent<UnityEngine.UI.Outline>();
            outline.effectColor = new Color(1f, 0.72f, 0f, 0.65f);
            outline.effectDistance = new Vector2(2f, -2f);

            // --- Botão de Fechar (X no Canto Superior Direito) ---
            GameObject closeBtn = new GameObject("CloseButton", typeof(RectTransform), typeof(Image), typeof(Button));
            closeBtn.transform.SetParent(panel.transform, false);
            RectTransform cRect = closeBtn.GetComponent<RectTransform>();
            // Anchored and pivoted on the panel's top-right corner, then moved 8 units in from
            // each edge.
            cRect.anchorMin = new Vector2(1, 1);
            cRect.anchorMax = new Vector2(1, 1);
            cRect.pivot = new Vector2(1, 1);
            cRect.anchoredPosition = new Vector2(-8, -8);
            cRect.sizeDelta = new Vector2(26, 26);
            closeBtn.GetComponent<Image>().color = new Color(0.25f, 0.1f, 0.1f, 0.85f);

            GameObject cTextObj = new GameObject("Text", typeof(RectTransform), typeof(TextMeshProUGUI));
            cTextObj.transform.SetParent(closeBtn.transform, false);
            RectTransform cTextRect = cTextObj.GetComponent<RectTransform>();
            // Stretching the text over the button's full rect with a zero size delta centres the
            // glyph over the whole button.
            cTextRect.anchorMin = Vector2.zero;
            cTextRect.anchorMax = Vector2.one;
            cTextRect.sizeDelta = Vector2.zero;
            TextMeshProUGUI cText = cTextObj.GetComponent<TextMeshProUGUI>();
            cText.text = "✕";
            cText.fontSize = 15;
            cText.fontStyle = FontStyles.Bold;
            cText.alignment = TextAlignmentOptions.Center;
            cText.color = new Color(1f, 0.7f, 0.7f);

            Button cBtn = closeBtn.GetComponent<Button>();
            // The button reuses Close, so a click follows the same path as the keys and the timer.
            cBtn.onClick.AddListener(Close);

            // --- Ícone da Patente ---
            GameObject iconObj = new GameObject("RankIcon", typeof(RectTransform), typeof(Image));
            iconObj.transform.SetParent(panel.transform, false);
            RectTransform iRect = iconObj.GetComponent<RectTransform>();
            iRect.anchoredPosition = new Vector2(-115, 15);
            iRect.sizeDelta = new Vector2(76, 76);
            // Rebinding the public references lets AnimateRankedResult write into the built
            // elements without any further lookup.
            RankIconImage = iconObj.GetComponent<Image>();
            RankIconImage.preserveAspect = true;

            // --- Título da Patente (Ex: Nível 3) ---
            GameObject titleObj = new GameObject("RankTitle", typeof(RectTransform), typeof(TextMeshProUGUI));
            titleObj.transform.SetParent(panel.transform, false);
            RectTransform tRect = titleObj.GetComponent<RectTransform>();
            tRect.anchoredPosition = new Vector2(35, 52);
            tRect.sizeDelta = new Vector2(210, 30);
            RankTitleText = titleObj.GetComponent<TextMeshProUGUI>();
            RankTitleText.fontSize = 18;
            RankTitleText.fontStyle = FontStyles.Bold;
            RankTitleText.color = new Color(1f, 0.75f, 0f);
            // The start texts are placeholders that AnimateRankedResult overwrites. The progress
            // text keeps its placeholder until the score count finishes.
            RankTitleText.text = "PARTIDA RANQUEADA";

            // --- Delta (+25 RP) ---
            GameObject deltaObj = new GameObject("ScoreDelta", typeof(RectTransform), typeof(TextMeshProUGUI));
            deltaObj.transform.SetParent(panel.transform, false);
            RectTransform dRect = deltaObj.GetComponent<RectTransform>();
            dRect.anchoredPosition = new Vector2(35, 22);
            dRect.sizeDelta = new Vector2(210, 26);
            ScoreDeltaText = deltaObj.GetComponent<TextMeshProUGUI>();
            ScoreDeltaText.fontSize = 20;
            ScoreDeltaText.fontStyle = FontStyles.Bold;
            ScoreDeltaText.text = "+25 RP";

            // --- Score Atual ---
            GameObject scoreObj = new GameObject("CurrentScore", typeof(RectTransform), typeof(TextMeshProUGUI));
            scoreObj.transform.SetParent(panel.transform, false);
            RectTransform sRect = scoreObj.GetComponent<RectTransform>();
            sRect.anchoredPosition = new Vector2(35, -4);
            sRect.sizeDelta = new Vector2(210, 20);
            CurrentScoreText = scoreObj.GetComponent<TextMeshProUGUI>();
            CurrentScoreText.fontSize = 13;
            CurrentScoreText.color = new Color(0.8f, 0.85f, 0.9f);
            CurrentScoreText.text = "1200 RP";

            // --- Barra de Progresso ---
            GameObject sliderObj = new GameObject("ProgressBar", typeof(RectTransform), typeof(Slider));
            sliderObj.transform.SetParent(panel.transform, false);
            RectTransform slRect = sliderObj.GetComponent<RectTransform>();
            slRect.anchoredPosition = new Vector2(0, -42);
            slRect.sizeDelta = new Vector2(310, 14);
            ProgressBar = sliderObj.GetComponent<Slider>();
            // Not interactable, so clicks and keys cannot drag the displayed progress value.
            ProgressBar.interactable = false;
            // A Slider draws nothing by itself: its value shows through the fill rect's image.
            GameObject fillObj = new GameObject("Fill", typeof(RectTransform), typeof(Image));
            fillObj.transform.SetParent(sliderObj.transform, false);
            // A zero size delta lets the fill follow the anchors that the Slider sets from its
            // value.
            fillObj.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
            fillObj.GetComponent<Image>().color = new Color(1f, 0.75f, 0f);
            ProgressBar.fillRect = fillObj.GetComponent<RectTransform>();

            // --- Texto do Progresso ---
            GameObject progTextObj = new GameObject("ProgressText", typeof(RectTransform), typeof(TextMeshProUGUI));
            progTextObj.transform.SetParent(panel.transform, false);
            RectTransform ptRect = progTextObj.GetComponent<RectTransform>();
            ptRect.anchoredPosition = new Vector2(0, -68);
            ptRect.sizeDelta = new Vector2(310, 20);
            ProgressText = progTextObj.GetComponent<TextMeshProUGUI>();
            ProgressText.fontSize = 11;
            ProgressText.alignment = TextAlignmentOptions.Center;
            ProgressText.color = new Color(0.7f, 0.7f, 0.7f);
            ProgressText.text = "Progresso de Divisão";

            // --- Dica de Fechamento ---
            GameObject hintObj = new GameObject("CloseHint", typeof(RectTransform), typeof(TextMeshProUGUI));
            hintObj.transform.SetParent(panel.transform, false);
            RectTransform hRect = hintObj.GetComponent<RectTransform>();
            hRect.anchoredPosition = new Vector2(0, -92);
            hRect.sizeDelta = new Vector2(310, 18);
            TextMeshProUGUI hText = hintObj.GetComponent<TextMeshProUGUI>();
            hText.fontSize = 10;
            hText.alignment = TextAlignmentOptions.Center;
            hText.color = new Color(0.5f, 0.55f, 0.65f);
            hText.text = "Pressione [ESC] ou clique em [✕] para fechar";

            // --- Banner de Promoção ---
            GameObject banner = new GameObject("PromotionBanner", typeof(RectTransform), typeof(Image));
            banner.transform.SetParent(panel.transform, false);
            RectTransform bRect = banner.GetComponent<RectTransform>();
            // At 140 above the panel's centre, the banner's bottom edge is at 114, past the
            // panel's top edge at 105. It therefore shows as a strip above the panel.
            bRect.anchoredPosition = new Vector2(0, 140);
            bRect.sizeDelta = new Vector2(360, 52);
            banner.GetComponent<Image>().color = new Color(0.85f, 0.6f, 0f, 0.95f);

            GameObject bTextObj = new GameObject("PromoText", typeof(RectTransform), typeof(TextMeshProUGUI));
            bTextObj.transform.SetParent(banner.transform, false);
            bTextObj.GetComponent<RectTransform>().sizeDelta = new Vector2(350, 48);
            PromotionText = bTextObj.GetComponent<TextMeshProUGUI>();
            PromotionText.fontSize = 13;
            PromotionText.alignment = TextAlignmentOptions.Center;
            PromotionText.color = Color.white;
            PromotionText.text = "RANK UP!";

            // Container is assigned last. Start and HandleMatchSynced test it for null to decide
            // whether a build is still needed.
            PromotionBanner = banner;
            PromotionBanner.SetActive(false);
            Container = panel;
        }
    }
}
