/*
 * Fills a profile screen for the logged-in user: identity, competitive rank and MMR, win/loss
 * stats, clan rank, season and match history. Each enable starts LoadProfile, which waits up to 8
 * seconds for login. It then reads the user's raw meta data once and writes every assigned UI
 * element, skipping any left unset. History entries are rebuilt newest first and faded in one
 * after another. Results other than "W" and "L" get a third label and colour, and date and mode
 * fill the text slots in the opposite order to bl_CompetitiveMatchHistoryUI.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using ZENDAVO.ULogin;

namespace ZENDAVO.Addons.Competitive
{
    public class bl_CompetitiveProfilePanel : MonoBehaviour
    {
        [Header("── IDENTIDADE ──────────────────────────────")]
        public TextMeshProUGUI usernameText;
        public Image avatarImage;
        public TextMeshProUGUI clanTagText;

        [Header("── RANK / MMR ──────────────────────────────")]
        public Image rankIconImage;
        public TextMeshProUGUI rankNameText;
        public TextMeshProUGUI mmrValueText;
        public Slider rankProgressBar;
        public TextMeshProUGUI rankProgressLabel;

        [Header("── ESTATÍSTICAS ────────────────────────────")]
        public TextMeshProUGUI winsText;
        public TextMeshProUGUI lossesText;
        public TextMeshProUGUI winRateText;
        public TextMeshProUGUI placementText;

        [Header("── PATENTE DE CLÃ ──────────────────────────")]
        public Image clanRankIcon;
        public TextMeshProUGUI clanRankNameText;
        public TextMeshProUGUI clanScoreText;

        [Header("── TEMPORADA ───────────────────────────────")]
        public TextMeshProUGUI seasonText;
        public TextMeshProUGUI seasonRewardText;

        [Header("── HISTÓRICO ───────────────────────────────")]
        public Transform historyContainer;
        public GameObject historyItemPrefab;

        [Header("── CORES ───────────────────────────────────")]
        public Color winColor  = new Color(0.20f, 0.85f, 0.30f);
        public Color lossColor = new Color(0.85f, 0.20f, 0.20f);
        /// <summary>
        /// Used for any history result that is neither "W" nor "L".
        /// </summary>
        public Color quitColor = new Color(1.00f, 0.60f, 0.00f);
        /// <summary>
        /// Text colours for the placement line: placed, or still needing wins.
        /// </summary>
        public Color placedColor   = new Color(0.20f, 0.85f, 0.30f);
        public Color unplacedColor = new Color(0.85f, 0.75f, 0.20f);

        private void OnEnable()
        {
            // The coroutine restarts on every enable, so reopening the panel reloads all data.
            StartCoroutine(LoadProfile());
        }

        // ════════════════════════════════════════════
        // CARREGAMENTO DE DADOS
        // ════════════════════════════════════════════

        private System.Collections.IEnumerator LoadProfile()
        {
            float timeout = 8f;
            // Counts down by frame time. At 60 fps this waits roughly 480 frames before giving up.
            while (!bl_DataBase.IsUserLogged && timeout > 0f)
            {
                timeout -= Time.deltaTime;
                yield return null;
            }

            // If login never completes, the panel keeps whatever it showed before.
            if (!bl_DataBase.IsUserLogged)
                yield break;

            LoginUserInfo user = bl_DataBase.Instance.LocalUser;
            bl_UserMetaData.RawData raw = user.metaData.rawData;

            bl_CompetitiveManager manager = bl_CompetitiveManager.Instance;

            // ── Identidade ──────────────────────────────
            if (usernameText != null)
                usernameText.text = user.LoginName.ToUpper();

            // A clan ID of -1 is treated the same as having no clan.
            if (clanTagText != null && user.Clan != null && user.Clan.ID != -1)
                clanTagText.text = $"[{user.Clan.Tag}]";
            else if (clanTagText != null)
                clanTagText.text = "SEM CLÃ";

            // ── Rank Competitivo ────────────────────────
            int compPoints = raw.CompPoints;

            if (rankNameText != null)
                rankNameText.text = manager != null ? manager.GetCurrentRankName().ToUpper() : "—";

            if (mmrValueText != null)
                mmrValueText.text = $"{compPoints} MMR";

            // Ícone do rank
            if (rankIconImage != null)
            {
                var rankIcon = manager != null ? manager.GetCurrentRankIcon() : null;
                // The rank icon is hidden when the manager is missing or has no icon for the rank.
                if (rankIcon != null)
                {
                    rankIconImage.sprite = rankIcon;
                    rankIconImage.gameObject.SetActive(true);
                }
                else
                {
                    rankIconImage.gameObject.SetActive(false);
                }
            }

            // Barra de progresso para próximo rank
            if (manager != null)
            {
                float progress = manager.GetRankProgress();
                if (rankProgressBar != null)
                    rankProgressBar.value = progress;

                // Calcular quantos pontos faltam
                int[] thresholds = manager.rankThresholds;
                int currentIdx = manager.GetRankIndexFromPoints(compPoints);
                // If the index is already the last threshold, the target shown is the current
                // points plus 1000. For example, 2500 points at the top rank shows "2500 / 3500
                // pts".
                int nextThreshold = (currentIdx + 1 < thresholds.Length) ? thresholds[currentIdx + 1] : compPoints + 1000;

                if (rankProgressLabel != null)
                    rankProgressLabel.text = $"{compPoints} / {nextThreshold} pts";
            }

            // ── Estatísticas ────────────────────────────
            int wins   = raw.CompWins;
            int losses = raw.CompLosses;
            int total  = wins + losses;
            // For example, 7 wins and 3 losses give "70.0% WR". With no games played it shows 0.0%
            // instead of dividing by zero.
            float wr   = total > 0 ? (float)wins / total * 100f : 0f;

            if (winsText != null)    winsText.text    = $"{wins} V";
            if (lossesText != null)  lossesText.text  = $"{losses} D";
            if (winRateText != null) winRateText.text = $"{wr:0.0}% WR";

            if (placementText != null)
            {
                if (raw.CompPlaced)
                {
                    placementText.text  = "✅ CLASSIFICADO";
                    placementText.color = placedColor;
                }
                else
                {
                    // Remaining wins are clamped at 0. For example, 10 required and 3 won shows 7.
                    // Without a manager it shows 5.
                    int needed = manager != null ? Mathf.Max(0, manager.placementVictoriesRequired - wins) : 5;
                    placementText.text  = $"⏳ {needed} VITÓRIAS P/ CLASSIFICAR";
                    placementText.color = unplacedColor;
                }
            }

            // ── Clan Rank  ───────────────────────────────
            if (user.Clan != null && user.Clan.ID != -1 && ClanRanks.bl_ClanRankManager.Instance != null)
            {
                int clanScore = user.Clan.Score;

                if (clanRankNameText != null)
                    clanRankNameText.text = ClanRanks.bl_ClanRankManager.Instance.GetRankName(clanScore).ToUpper();

                if (clanScoreText != null)
                    clanScoreText.text = $"{clanScore} PTS";

                if (clanRankIcon != null)
                {
                    var clanIcon = ClanRanks.bl_ClanRankManager.Instance.GetRankIcon(clanScore);
                    // A missing icon leaves the clan rank icon in whatever state it was in before,
                    // rather than hiding it.
                    if (clanIcon != null)
                    {
                        clanRankIcon.sprite = clanIcon;
                        clanRankIcon.gameObject.SetActive(true);
                    }
                }
            }
            else if (clanRankNameText != null)
            {
                clanRankNameText.text = "—";
            }

            // ── Temporada ───────────────────────────────
            var season = bl_CompetitiveSeason.Instance;
            if (seasonText != null)
                seasonText.text = season != null ? $"TEMPORADA {season.currentSeason}" : "TEMPORADA 1";

            // ── Histórico ───────────────────────────────
            yield return StartCoroutine(PopulateHistory(raw.CompHistory));
        }

        private System.Collections.IEnumerator PopulateHistory(List<string> history)
        {
            // Without both a container and a prefab, the old items are not cleared either.
            if (historyContainer == null || historyItemPrefab == null) yield break;

            // Limpar entradas antigas
            foreach (Transform child in historyContainer)
                Destroy(child.gameObject);

            if (history == null || history.Count == 0) yield break;

            // Mais recentes primeiro (lista é FIFO — últimas são mais novas)
            for (int i = history.Count - 1; i >= 0; i--)
            {
                string entry = history[i];
                // Formato: "W|+25|data|modo"
                string[] parts = entry.Split('|');
                // Malformed entries with fewer than three fields are skipped.
                if (parts.Length < 3) continue;

                string result  = parts[0];
                string mmrDiff = parts[1];
                string date    = parts[2];
                string mode    = parts.Length > 3 ? parts[3] : "SND";

                GameObject item = Instantiate(historyItemPrefab, historyContainer);
                item.SetActive(true);

                // Começa invisível para o Quad Lerp (Fluidez)
                CanvasGroup cg = item.GetComponent<CanvasGroup>();
                // Adds a CanvasGroup when the prefab has none, and starts it at alpha 0 so the
                // item is hidden until its fade begins.
                if (cg == null) cg = item.AddComponent<CanvasGroup>();
                cg.alpha = 0f;

                // Cor de fundo do item
                Image bg = item.GetComponent<Image>();
                if (bg != null)
                {
                    // The background alpha is fixed at 0.7, whatever alpha the colour fields
                    // carry.
                    if (result == "W") bg.color = new Color(winColor.r, winColor.g, winColor.b, 0.7f);
                    else if (result == "L") bg.color = new Color(lossColor.r, lossColor.g, lossColor.b, 0.7f);
                    else bg.color = new Color(quitColor.r, quitColor.g, quitColor.b, 0.7f);
                }

                // Preencher textos
                TextMeshProUGUI[] texts = item.GetComponentsInChildren<TextMeshProUGUI>(true);
                string resultLabel = result == "W" ? "VITÓRIA" : result == "L" ? "DERROTA" : "ABANDONO";

                if (texts.Length > 0) texts[0].text = resultLabel;
                if (texts.Length > 1) texts[1].text = mmrDiff;
                if (texts.Length > 2) texts[2].text = mode;
                // Slots 2 and 3 hold mode and then date here, the reverse of
                // bl_CompetitiveMatchHistoryUI.
                if (texts.Length > 3) texts[3].text = date;

                // Animação FadeIn em cascata
                StartCoroutine(FadeIn(cg, 0.25f));
                // Each fade lasts 0.25 s and the next item starts 0.06 s later, so about four
                // fades overlap. With 10 entries, the last fade starts about 0.54 s in.
                yield return new WaitForSeconds(0.06f);
            }
        }

        private System.Collections.IEnumerator FadeIn(CanvasGroup cg, float duration)
        {
            for (float t = 0; t < duration; t += Time.deltaTime)
            {
                if (cg != null) cg.alpha = Mathf.Lerp(0f, 1f, t / duration);
                yield return null;
            }
            if (cg != null) cg.alpha = 1f;
        }
    }
}
