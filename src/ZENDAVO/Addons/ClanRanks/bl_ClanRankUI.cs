/*
 * Shows the rank name, icon and progress of a clan's score, worked out by bl_ClanRankManager from
 * its thresholds. Each frame Update reads the score of the chosen clan, either the local player's
 * or the one bl_ClanDisplayer is showing, and redraws only when that score differs from the last
 * one drawn.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using ZENDAVO.Addon.Clan;

namespace ZENDAVO.Addons.ClanRanks
{
    public class bl_ClanRankUI : MonoBehaviour
    {
        /// <summary>
        /// LocalUserClan takes the score from the manager's local-clan lookup; ClanDisplayerClan
        /// takes it from the clan bl_ClanDisplayer is showing.
        /// </summary>
        public enum TargetClan { LocalUserClan, ClanDisplayerClan }
        
        [Header("── ALVO ────────────────────────────────────────")]
        public TargetClan target = TargetClan.LocalUserClan;

        [Header("── COMPONENTES DE UI ───────────────────────────")]
        public TextMeshProUGUI rankNameText;
        public Image rankIconImage;
        public Slider progressSlider;

        /// <summary>
        /// Starts at -1 so the first Update with any other score fills the widgets.
        /// </summary>
        private int lastScore = -1;

        private void Update()
        {
            if (bl_ClanRankManager.Instance == null) return;

            int score = GetTargetScore();
            // Widgets are redrawn only on a score change, so edits to rank names or icons while
            // the score stays the same do not show.
            if (score != lastScore)
            {
                lastScore = score;
                RefreshUI(score);
            }
        }

        private int GetTargetScore()
        {
            if (target == TargetClan.LocalUserClan)
            {
                return bl_ClanRankManager.Instance.GetLocalClanScore();
            }
            else if (target == TargetClan.ClanDisplayerClan)
            {
                if (bl_ClanDisplayer.Instance != null && bl_ClanDisplayer.Instance.DisplayingClan != null)
                {
                    return bl_ClanDisplayer.Instance.DisplayingClan.Score;
                }
            }
            // With no displayer or no clan shown, 0 is used, which falls in the lowest rank.
            return 0;
        }

        private void RefreshUI(int score)
        {
            var manager = bl_ClanRankManager.Instance;

            // Nome da Patente
            if (rankNameText != null)
            {
                rankNameText.text = manager.GetRankName(score).ToUpper();
            }

            // Ícone da Patente
            if (rankIconImage != null)
            {
                Sprite icon = manager.GetRankIcon(score);
                if (icon != null)
                {
                    rankIconImage.sprite = icon;
                    rankIconImage.gameObject.SetActive(true);
                }
                else
                {
                    // The image is hidden when no icon is set, so a sprite from an earlier score
                    // is not left showing.
                    rankIconImage.gameObject.SetActive(false);
                }
            }

            // Barra de Progresso
            if (progressSlider != null)
            {
                // Progress runs from 0 to 1, matching the Slider's default range; a score of 3000
                // between thresholds 1000 and 5000 gives 0.5.
                progressSlider.value = manager.GetRankProgress(score);
            }
        }
    }
}
