/*
 * Fills ranked-stat widgets from bl_CompetitiveManager each time the object is enabled or Refresh
 * is called. A player who is not yet placed gets greyed-out text, "---" points, an empty bar, no
 * win rate and a count of the wins still needed to place. Each widget is optional and skipped when
 * unset.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace ZENDAVO.Addons.Competitive
{
    /// <summary>
    /// bl_CompetitiveUI.cs
    /// Componente autônomo que pode ser colocado em qualquer tela (Menu, Lobby, etc.)
    /// para exibir os dados de ranqueado do jogador.
    /// Ele não depende de nenhum script de Lobby ou HUD vanilla do ZENDAVO.
    /// </summary>
    public class bl_CompetitiveUI : MonoBehaviour
    {
        [Header("── REFERÊNCIAS DE UI ────────────────────────")]
        public Image rankIconImage;
        public TextMeshProUGUI rankNameText;
        public TextMeshProUGUI pointsText;
        public TextMeshProUGUI winLossText;
        public TextMeshProUGUI placementText;
        public Slider rankProgressBar;

        [Header("── CORES ─────────────────────────────────────")]
        public Color unrankedColor = new Color(0.6f, 0.6f, 0.6f, 1f);
        public Color rankedColor = Color.white;

        /// <summary>
        /// The display only updates here and in explicit Refresh calls, so callers must call
        /// Refresh after the stats change while it is shown.
        /// </summary>
        private void OnEnable()
        {
            Refresh();
        }

        public void Refresh()
        {
            // With no manager, the widgets keep whatever they last showed.
            if (bl_CompetitiveManager.Instance == null) return;

            var cm = bl_CompetitiveManager.Instance;
            bool placed = cm.IsPlaced();
            int points = cm.GetCurrentPoints();
            int wins = cm.GetCurrentWins();
            int losses = cm.GetCurrentLosses();
            string rankName = cm.GetCurrentRankName();
            Sprite rankIcon = cm.GetCurrentRankIcon();
            float progress = cm.GetRankProgress();

            // Nome da Patente
            if (rankNameText != null)
            {
                rankNameText.text = rankName.ToUpper();
                // Unplaced players' rank names use the grey unrankedColor.
                rankNameText.color = placed ? rankedColor : unrankedColor;
            }

            // Pontuação
            if (pointsText != null)
            {
                pointsText.text = placed ? $"{points} PTS" : "---";
            }

            // Barra de Progresso
            if (rankProgressBar != null)
            {
                rankProgressBar.value = placed ? progress : 0f;
            }

            // Ícone
            if (rankIconImage != null && rankIcon != null)
            {
                // A null icon leaves the previous sprite in place.
                rankIconImage.sprite = rankIcon;
                rankIconImage.color = Color.white;
            }

            // Vitórias / Derrotas
            if (winLossText != null)
            {
                if (placed)
                {
                    // Win rate as a percentage, e.g. 7 wins and 3 losses give 70.0; with no games
                    // played it is 0 instead of dividing by zero.
                    float wr = (wins + losses) > 0 ? (wins / (float)(wins + losses)) * 100f : 0f;
                    winLossText.text = $"VITÓRIAS: {wins}  |  DERROTAS: {losses}  <size=70%>(VR: {wr:F1}%)</size>";
                }
                else
                {
                    winLossText.text = "ESTATÍSTICAS INDISPONÍVEIS (NÃO RANQUEADO)";
                }
            }

            // Aviso de Calibração
            if (placementText != null)
            {
                if (!placed)
                {
                    // Wins still required for placement, clamped at 0; e.g. a requirement of 5
                    // with 2 wins shows 3.
                    int needed = cm.placementVictoriesRequired - wins;
                    placementText.text = $"VITÓRIAS RESTANTES PARA RANQUEAR: {Mathf.Max(0, needed)}";
                    placementText.gameObject.SetActive(true);
                }
                else
                {
                    // The placement notice is hidden once the player is placed.
                    placementText.gameObject.SetActive(false);
                }
            }
        }
    }
}
