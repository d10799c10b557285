using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace ZENDAVO.Addons.Competitive
{
    /// <summary>
    /// UI de resultado competitivo ao final da partida:
    /// - Exibe "VITORIA" ou "DERROTA" com a mudanca de pontuacao
    /// - Mostra animacao do icone de rank aparecendo
    /// - Exibe nova contagem de pontos com animacao de contagem
    /// - Mostra se subiu ou desceu de rank
    /// Adicione a um GameObject na cena de partida.
    /// </summary>
    public class bl_CompetitiveEndGameUI : MonoBehaviour
    {
        /// <summary>
        /// Every reference below is optional; each use is null-checked, so a partly wired panel
        /// shows only what is assigned.
        /// </summary>
        [Header("── PAINEL PRINCIPAL ───────────────────────")]
        public GameObject contentPanel;
        public CanvasGroup canvasGroup;

        [Header("── TEXTOS ──────────────────────────────────")]
        public TextMeshProUGUI resultTitleText;      // "VITORIA!" / "DERROTA"
        public TextMeshProUGUI pointsChangeText;     // "+25 PONTOS" ou "-15 PONTOS"
        public TextMeshProUGUI totalPointsText;      // "TOTAL: 1425 PTS"
        public TextMeshProUGUI rankNameText;         // "BRONZE I"
        public TextMeshProUGUI promotionText;        // "PROMOVIDO PARA OURO!" (Oculto por padrao)

        [Header("── VISUAIS ─────────────────────────────────")]
        public Image rankIcon;
        public Slider rankProgressBar;               // Barra de XP/Pontos livre

        [Header("── EFEITOS SONOROS (SFX) ───────────────────")]
        public AudioClip scoreTickClip;
        public AudioClip victoryClip;
        public AudioClip defeatClip;
        public AudioClip promotionClip;
        public AudioSource audioSource;

        [Header("── CONFIGURAÇÕES DE ANIMAÇÃO ───────────────")]
        public float showDelay = 2f;          // Segundos apos fim da partida para mostrar
        public float animationDuration = 1.5f;
        public float displayDuration = 7f;

        [Header("── CORES ───────────────────────────────────")]
        public Color winColor = new Color(0.2f, 0.8f, 0.2f);
        public Color loseColor = new Color(0.8f, 0.2f, 0.2f);
        public Color promoColor = new Color(1f, 0.85f, 0f);

        private Vector3 originalIconScale;

        /// <summary>
        /// The original icon scale is stored here, before ShowResultSequence sets it to zero, so
        /// the pop animation can end on the authored scale.
        /// </summary>
        void Awake()
        {
            if (audioSource == null)
            {
                audioSource = gameObject.AddComponent<AudioSource>();
            }

            if (rankIcon != null)
            {
                originalIconScale = rankIcon.rectTransform.localScale;
            }
        }

        /// <summary>
        /// Subscribe on enable and unsubscribe on disable so a disabled or destroyed panel never
        /// gets round-end callbacks.
        /// </summary>
        void OnEnable()
        {
            bl_EventHandler.onRoundEnd += OnMatchFinished;

            // A contentPanel that is this same object stays active: hiding it would disable the
            // component that just subscribed, and OnDisable would drop the subscription again.
            if (contentPanel != null && contentPanel != gameObject)
            {
                contentPanel.SetActive(false);
            }

            if (canvasGroup == null)
            {
                canvasGroup = GetComponent<CanvasGroup>();
            }
        }

        void OnDisable()
        {
            bl_EventHandler.onRoundEnd -= OnMatchFinished;
        }

        /// <summary>
        /// Non-ranked rooms are ignored; a missing manager is treated as non-ranked.
        /// </summary>
        void OnMatchFinished()
        {
            // Só trata se a sala era competitiva
            if (bl_CompetitiveManager.Instance == null || !bl_CompetitiveManager.Instance.IsCurrentRoomRanked())
                return;
            if (!bl_RankedGamemodeController.RoundEndEndsMatch)
                return;

            // Every round end starts a new sequence; sequences already running are not stopped, so
            // they can overlap.
            StartCoroutine(ShowResultSequence());
        }

        IEnumerator ShowResultSequence()
        {
            // The delay runs before the manager data is read, so values set by the manager during
            // this wait are the ones shown.
            yield return new WaitForSeconds(showDelay);

            bl_CompetitiveManager mgr = bl_CompetitiveManager.Instance;
            if (mgr == null) yield break;

            if (contentPanel != null) contentPanel.SetActive(true);
            if (canvasGroup != null) canvasGroup.alpha = 0;

            bool won = mgr.lastMatchWon;
            int change = mgr.lastPointsChange;
            int coins = mgr.lastCoinsEarned;
            int newTotal = mgr.GetCurrentPoints();
            string rankName = mgr.GetCurrentRankName();
            Sprite rankSprite = mgr.GetCurrentRankIcon();
            float progress = mgr.GetRankProgress();
            bool promoted = mgr.lastWasPromotion;
            bool relegated = mgr.lastWasRelegation;

            // Popula dados estáticos
            if (resultTitleText != null)
            {
                resultTitleText.text = won ? "VITÓRIA COMPETITIVA" : "DERROTA COMPETITIVA";
                resultTitleText.color = won ? winColor : loseColor;
            }
            if (totalPointsText != null) totalPointsText.text = $"TOTAL: {newTotal} PTS";
            // rankName is used without a null check, so GetCurrentRankName must not return null.
            if (rankNameText != null) rankNameText.text = rankName.ToUpper();

            // Pre-configura as barras
            if (rankProgressBar != null) rankProgressBar.value = 0f;
            if (rankIcon != null)
            {
                if (rankSprite != null)
                {
                    rankIcon.sprite = rankSprite;
                    rankIcon.gameObject.SetActive(true);
                }
                // The icon starts at scale zero so it is invisible until the pop animation runs.
                rankIcon.rectTransform.localScale = Vector3.zero; // Vai animar o aparecer
            }

            if (promotionText != null)
            {
                if (promoted)
                {
                    promotionText.text = "PROMOVIDO DE FAIXA!";
                    promotionText.color = promoColor;
                    promotionText.gameObject.SetActive(true);
                }
                else if (relegated)
                {
                    promotionText.text = "REBAIXADO DE FAIXA!";
                    promotionText.color = loseColor;
                    promotionText.gameObject.SetActive(true);
                }
                else
                {
                    promotionText.gameObject.SetActive(false);
                }
            }

            // Toca Áudio de Vitória/Derrota
            if (won && victoryClip != null)
            {
                // audioSource is never null here, because Awake adds one when none was assigned.
                audioSource.PlayOneShot(victoryClip, 1f);
            }
            else if (!won && defeatClip != null)
            {
                audioSource.PlayOneShot(defeatClip, 1f);
            }

            // Fade In do Painel
            if (canvasGroup != null)
            {
                float fadeTime = 0.5f;
                float t = 0f;
                // Time is advanced after the yield, so the first frame shows alpha 0; alpha is set
                // to exactly 1 after the loop because the lerp never reaches t equal to fadeTime.
                while (t < fadeTime)
                {
                    canvasGroup.alpha = Mathf.Lerp(0f, 1f, t / fadeTime);
                    yield return null;
                    t += Time.deltaTime;
                }
                canvasGroup.alpha = 1f;
            }

            // 1. Animação do Ícone do Rank (Aparecendo com pop)
            if (rankIcon != null)
            {
                float t = 0f;
                float popTime = 0.4f;
                while (t < popTime)
                {
                    // Easing para o "Pop"
                    float scale = Mathf.Lerp(0f, 1.2f, t / (popTime / 2f));
                    // In the first half of popTime the scale grows 0 to 1.2; in the second half
                    // it shrinks 1.2 to 1. With 0.4 s that is 0.2 s per phase, e.g. t=0.3 gives
                    // 1.1.
                    if (t > (popTime / 2f)) scale = Mathf.Lerp(1.2f, 1f, (t - (popTime / 2f)) / (popTime / 2f));
                    
                    rankIcon.rectTransform.localScale = originalIconScale * scale;
                    yield return null;
                    t += Time.deltaTime;
                }
                rankIcon.rectTransform.localScale = originalIconScale;
            }

            // Toca som de promoção (se houver)
            if (promoted && promotionClip != null)
            {
                audioSource.PlayOneShot(promotionClip, 1f);
            }

            // 2. Animação da Contagem de Pontos (0 -> N) e Barra
            if (pointsChangeText != null)
            {
                // Negative values already carry their own minus sign, so a prefix is added only
                // for zero and positive changes.
                string sign = (change >= 0) ? "+" : "";
                string coinStr = (won && coins > 0) ? $"\n<size=24><color=#FFD700>+{coins} COINS BÔNUS</color></size>" : "";
                
                float startPoints = 0;
                float endPoints = change;
                float t = 0;
                float tick = 0;

                while (t < animationDuration)
                {
                    // The counter runs from 0 to the change, e.g. +25 over 1.5 s shows about 12 at
                    // 0.75 s.
                    int currentStep = Mathf.RoundToInt(Mathf.Lerp(startPoints, endPoints, t / animationDuration));
                    pointsChangeText.text = $"{sign}{currentStep} PONTOS{coinStr}";
                    pointsChangeText.color = change >= 0 ? winColor : loseColor;

                    // Tick de contagem (acompanha a velocidade da contagem)
                    if (Time.time > tick && scoreTickClip != null && currentStep != endPoints)
                    {
                        audioSource.PlayOneShot(scoreTickClip, 0.3f);
                        tick = Time.time + 0.1f;
                    }

                    // Barra cresce ao mesmo tempo
                    if (rankProgressBar != null)
                    {
                        rankProgressBar.value = Mathf.Lerp(0f, progress, t / animationDuration);
                    }

                    yield return null;
                    t += Time.deltaTime;
                }

                // Trava no valor final pra evitar bugs de arredondamento
                pointsChangeText.text = $"{sign}{change} PONTOS{coinStr}";
                if (rankProgressBar != null) rankProgressBar.value = progress;
            }

            // 3. Manter na tela e Fade Out final
            yield return new WaitForSeconds(displayDuration);

            // Without a CanvasGroup there is no fade, and the panel is only switched off at the
            // end.
            if (canvasGroup != null)
            {
                float fadeTime = 0.5f;
                float t = 0f;
                while (t < fadeTime)
                {
                    canvasGroup.alpha = Mathf.Lerp(1f, 0f, t / fadeTime);
                    yield return null;
                    t += Time.deltaTime;
                }
                canvasGroup.alpha = 0f;
            }

            if (contentPanel != null) contentPanel.SetActive(false);
        }
    }
}
