/*
 * Drives an in-match competitive HUD from two sources: room custom properties for the team round
 * scores and round number, and the game's match-start and round-end events. Match start resets a
 * local two-minute countdown, plays a fading round banner and refreshes the scores. Round end
 * stops the countdown and refreshes again, while Update redraws the timer on every frame that it
 * runs. ShowPlayerLeftAlert and ShowMVP are public entry points that show timed banners through
 * coroutines. All panels are hidden again whenever the component is enabled.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace ZENDAVO.Addons.Competitive
{
    /// <summary>
    /// HUD in-game para partidas competitivas:
    ///
    /// 1. Score Display (centro-topo):
    ///    - Placar dos times (Rounds vencidos)
    ///    - Timer de round (contagem regressiva)
    ///    - Label "ROUND 3" (Round flag)
    ///    - Colorido: Azul (T1/Defensores) vs Vermelho (T2/Invasores)
    ///
    /// 2. MVP Badge:
    ///    - Exibe nome do MVP do round atual com a cor do time
    ///    - Desaparece apos 4s
    ///
    /// 3. Player Left Alert:
    ///    - Banner "X ABANDONOU A PARTIDA" quando alguem sai durante a partida
    ///    - Desaparece apos 5s
    /// </summary>
    public class bl_CompetitiveHUD : MonoBehaviour
    {
        [Header("── PLACAR ──────────────────────────────────")]
        public TextMeshProUGUI team1ScoreText;     // Rounds vencidos pelo Time 1 (Defensores)
        public TextMeshProUGUI team2ScoreText;     // Rounds vencidos pelo Time 2 (Invasores)
        public TextMeshProUGUI roundLabelText;     // "ROUND 4"
        public TextMeshProUGUI roundTimerText;     // "02:00"

        [Header("── MVP ─────────────────────────────────────")]
        public GameObject mvpBadgePanel;
        public TextMeshProUGUI mvpNameText;
        public Image mvpTeamColor;                // Cor do time do MVP

        [Header("── ALERTAS ─────────────────────────────────")]
        public GameObject playerLeftPanel;
        public TextMeshProUGUI playerLeftText;

        [Header("── ROUND START / END ────────────────────────")]
        public GameObject roundStartPanel;
        public TextMeshProUGUI roundStartText;
        public CanvasGroup roundStartGroup;

        [Header("── CORES ───────────────────────────────────")]
        public Color team1Color = new Color(0.2f, 0.5f, 1f);  // Blue para Time 1
        public Color team2Color = new Color(1f, 0.3f, 0.3f);      // Red para Time 2
        public Color winColor   = new Color(0.2f, 0.9f, 0.2f);
        public Color loseColor  = new Color(0.9f, 0.2f, 0.2f);

        // Custom props
        private const string KEY_T1     = "RndT1";  // Rounds Team 1 (written by bl_RankedGamemodeController)
        /// <summary>
        /// Property values are unboxed with (int), so each key must hold a boxed int; any other
        /// stored type throws InvalidCastException.
        /// </summary>
        private const string KEY_T2     = "RndT2";  // Rounds Team 2
        private const string KEY_ROUND  = "RndCur";
        /// <summary>
        /// The countdown is purely local. Each client starts from this value when it receives
        /// onMatchStart, and nothing resynchronises it afterwards.
        /// </summary>
        private const float ROUND_DURATION = 120f; // 2 minutos por round (padrao Competitivo)

        /// <summary>
        /// Seconds left in the round, never below 0. Only Update changes it, and only while
        /// _timerRunning is true.
        /// </summary>
        private float _roundTimer = 0f;
        private bool _timerRunning = false;
        /// <summary>
        /// Handle of the running player-left banner, kept so that a newer alert can cancel the
        /// older one.
        /// </summary>
        private Coroutine _alertCoroutine;

        /// <summary>
        /// Subscribing here and unsubscribing in OnDisable ties the event hooks to the enabled
        /// state. The refresh makes the scores correct at once when the HUD appears mid-match.
        /// </summary>
        void OnEnable()
        {
            bl_EventHandler.onMatchStart  += OnMatchStart;
            bl_EventHandler.onRoundEnd    += OnRoundEnd;

            if (mvpBadgePanel != null) mvpBadgePanel.SetActive(false);
            if (playerLeftPanel != null) playerLeftPanel.SetActive(false);
            if (roundStartPanel != null) roundStartPanel.SetActive(false);

            RefreshScoreboard();
        }

        void OnDisable()
        {
            bl_EventHandler.onMatchStart  -= OnMatchStart;
            bl_EventHandler.onRoundEnd    -= OnRoundEnd;
        }

        void Update()
        {
            // While stopped, the timer text is not touched, so it stays frozen at its last value.
            if (!_timerRunning) return;
            _roundTimer -= Time.deltaTime;
            // At zero the timer keeps running, redrawing 00:00 with the red pulse until OnRoundEnd
            // stops it.
            if (_roundTimer < 0) _roundTimer = 0;
            UpdateTimerUI();
        }

        // ─────────────────────────────────────────────
        // CALLBACKS
        // ─────────────────────────────────────────────

        void OnMatchStart()
        {
            _roundTimer = ROUND_DURATION;
            _timerRunning = true;

            // The banner shows the round stored in room properties at the moment the event
            // arrives, or 1 when none is set.
            int round = GetCurrentRound();
            ShowRoundStart(round);
            RefreshScoreboard();
        }

        void OnRoundEnd()
        {
            _timerRunning = false;
            RefreshScoreboard();
        }

        // ─────────────────────────────────────────────
        // SCOREBOARD
        // ─────────────────────────────────────────────

        void RefreshScoreboard()
        {
            // Outside a room, the labels keep whatever they last showed.
            if (!Photon.Pun.PhotonNetwork.InRoom) return;

            var props = Photon.Pun.PhotonNetwork.CurrentRoom.CustomProperties;
            int t1 = props.ContainsKey(KEY_T1) ? (int)props[KEY_T1] : 0;
            int t2 = props.ContainsKey(KEY_T2) ? (int)props[KEY_T2] : 0;
            // Missing keys fall back to a 0–0 score and round 1.
            int round = props.ContainsKey(KEY_ROUND) ? (int)props[KEY_ROUND] : 1;

            if (team1ScoreText != null)
            {
                team1ScoreText.text = t1.ToString();
                team1ScoreText.color = team1Color;
            }
            if (team2ScoreText != null)
            {
                team2ScoreText.text = t2.ToString();
                team2ScoreText.color = team2Color;
            }
            if (roundLabelText != null)
            {
                roundLabelText.text = $"ROUND {round}";
            }
        }

        // ─────────────────────────────────────────────
        // TIMER
        // ─────────────────────────────────────────────

        void UpdateTimerUI()
        {
            if (roundTimerText == null) return;
            // Example: 75.4 s gives min 1 and sec 15, shown as "01:15". 9.6 s gives "00:09" and
            // also switches to the red pulse below.
            int min = Mathf.FloorToInt(_roundTimer / 60f);
            int sec = Mathf.FloorToInt(_roundTimer % 60f);
            roundTimerText.text = $"{min:00}:{sec:00}";

            // Pulso vermelho nos ultimos 10s
            if (_roundTimer <= 10f)
            {
                // The sine changes sign about every 0.785 s (π/4), so alpha jumps between 1 and
                // 0.3, giving one blink roughly every 1.57 s.
                float a = Mathf.Sin(Time.time * 4f) > 0f ? 1f : 0.3f;
                roundTimerText.color = new Color(1f, 0.2f, 0.2f, a);
            }
            else roundTimerText.color = Color.white;
        }

        // ─────────────────────────────────────────────
        // ROUND START
        // ─────────────────────────────────────────────

        void ShowRoundStart(int round)
        {
            if (roundStartPanel == null) return;
            StartCoroutine(RoundStartAnimation(round));
        }

        /// <summary>
        /// The whole run takes about 3 s: 0.5 s fade in, 2 s hold, 0.5 s fade out. t is advanced
        /// before each alpha update, so the first frame already shows some opacity, and Mathf.Lerp
        /// clamps the last step to the end value. Without a CanvasGroup, the panel just appears and
        /// disappears on the same schedule.
        /// </summary>
        IEnumerator RoundStartAnimation(int round)
        {
            roundStartPanel.SetActive(true);
            if (roundStartText != null)
                roundStartText.text = $"ROUND {round}";

            // Fade In
            if (roundStartGroup != null) roundStartGroup.alpha = 0;
            float t = 0;
            while (t < 0.5f)
            {
                t += Time.deltaTime;
                if (roundStartGroup != null) roundStartGroup.alpha = Mathf.Lerp(0, 1, t / 0.5f);
                yield return null;
            }

            yield return new WaitForSeconds(2f);

            // Fade Out
            t = 0;
            while (t < 0.5f)
            {
                t += Time.deltaTime;
                if (roundStartGroup != null) roundStartGroup.alpha = Mathf.Lerp(1, 0, t / 0.5f);
                yield return null;
            }
            roundStartPanel.SetActive(false);
        }

        // ─────────────────────────────────────────────
        // PLAYER LEFT ALERT
        // ─────────────────────────────────────────────

        public void ShowPlayerLeftAlert(string playerName)
        {
            // Stopping the earlier coroutine keeps it from hiding the panel part-way through the
            // new alert, so each new name stays up for the full 5 seconds.
            if (_alertCoroutine != null) StopCoroutine(_alertCoroutine);
            _alertCoroutine = StartCoroutine(PlayerLeftRoutine(playerName));
        }

        IEnumerator PlayerLeftRoutine(string playerName)
        {
            // Without a panel the routine ends at once and shows nothing.
            if (playerLeftPanel == null) yield break;
            playerLeftPanel.SetActive(true);
            if (playerLeftText != null)
                playerLeftText.text = $"⚠ {playerName} ABANDONOU A PARTIDA";
            yield return new WaitForSeconds(5f);
            playerLeftPanel.SetActive(false);
        }

        // ─────────────────────────────────────────────
        // MVP
        // ─────────────────────────────────────────────

        public void ShowMVP(string playerName, bool isTeam1)
        {
            if (mvpBadgePanel == null) return;
            StartCoroutine(MVPRoutine(playerName, isTeam1));
        }

        IEnumerator MVPRoutine(string playerName, bool isTeam1)
        {
            mvpBadgePanel.SetActive(true);
            if (mvpNameText != null) mvpNameText.text = $"⭐ MVP DO ROUND: {playerName.ToUpper()}";
            if (mvpTeamColor != null) mvpTeamColor.color = isTeam1 ? team1Color : team2Color;

            // Animação de escala (pop)
            mvpBadgePanel.transform.localScale = Vector3.zero;
            float t = 0;
            // Pop timing: up to 0.3 s the scale grows from 0 to 1.15, then it shrinks to 1 by 0.4
            // s. For example, t = 0.15 gives 0.575 and t = 0.35 gives 1.075.
            while (t < 0.4f)
            {
                t += Time.deltaTime;
                float s = Mathf.Lerp(0, 1.15f, t / 0.3f);
                if (t > 0.3f) s = Mathf.Lerp(1.15f, 1f, (t - 0.3f) / 0.1f);
                mvpBadgePanel.transform.localScale = Vector3.one * s;
                yield return null;
            }
            // The last frame can overshoot 0.4 s, so the scale is set to exactly 1 afterwards.
            mvpBadgePanel.transform.localScale = Vector3.one;

            yield return new WaitForSeconds(4f);
            mvpBadgePanel.SetActive(false);
        }

        // ─────────────────────────────────────────────
        // HELPERS
        // ─────────────────────────────────────────────

        int GetCurrentRound()
        {
            // Returns 1 outside a room or while the round property does not exist yet.
            if (!Photon.Pun.PhotonNetwork.InRoom) return 1;
            var props = Photon.Pun.PhotonNetwork.CurrentRoom.CustomProperties;
            return props.ContainsKey(KEY_ROUND) ? (int)props[KEY_ROUND] : 1;
        }
    }
}
