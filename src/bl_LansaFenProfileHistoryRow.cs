/*
 * Fills one ranked-history row's UI from a history item. Setup classifies the result string as
 * win, draw or loss, then uses that outcome to pick the text, colour and icon. It also formats the
 * RP change, K/D ratio, map, mode and date. Every UI reference is null-checked, so any of them can
 * be left unassigned.
 */
using ZENDAVO.Runtime.Ranked;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Linha individual do histórico de partidas ranked.
/// </summary>
public class bl_LansaFenProfileHistoryRow : MonoBehaviour
{
    [Header("Resultado")]
    [Tooltip("Texto: '✔ Vitória' ou '✘ Derrota'")]
    public TextMeshProUGUI ResultText;

    [Tooltip("Ícone verde/vermelho de resultado")]
    public Image ResultIcon;

    public Sprite WinSprite;
    public Sprite LossSprite;

    [Header("RP")]
    [Tooltip("Variação de RP: '+25' ou '-18'")]
    public TextMeshProUGUI RPChangeText;

    [Header("Stats")]
    public TextMeshProUGUI KDText;

    [Header("Detalhes")]
    public TextMeshProUGUI MapText;
    public TextMeshProUGUI ModeText;
    public TextMeshProUGUI DateText;

    [Header("Cores")]
    public Color WinColor = new Color(0.31f, 0.78f, 0.47f);
    public Color LossColor = new Color(0.88f, 0.32f, 0.32f);
    public Color NeutralColor = new Color(0.67f, 0.67f, 0.67f);

    public void Setup(LansaFenRankedHistoryItem h)
    {
        if (h == null) return;

        bool isWin = IsWin(h.result);
        // A draw is a result containing "draw" in any case, or exactly "0.5". It is checked
        // independently of IsWin, but the win branch is tested first in every ternary, so a win
        // always takes precedence.
        bool isDraw = !string.IsNullOrEmpty(h.result) && (h.result.ToLower().Contains("draw") || h.result == "0.5");
        Color resultColor = isWin ? WinColor : isDraw ? NeutralColor : LossColor;

        // Resultado
        if (ResultText != null)
        {
            ResultText.text = isWin ? "✔ Vitória" : isDraw ? "= Empate" : "✘ Derrota";
            ResultText.color = resultColor;
        }

        if (ResultIcon != null)
        {
            if (isWin && WinSprite != null) { ResultIcon.sprite = WinSprite; ResultIcon.color = WinColor; }
            if (!isWin && LossSprite != null) { ResultIcon.sprite = LossSprite; ResultIcon.color = LossColor; }
        }

        // RP
        if (RPChangeText != null)
        {
            int rpChange = h.score_change;
            // Zero gets an explicit plus sign ("+0 RP") yet the neutral colour. Negative values
            // already carry their minus sign, for example -18 becomes "-18 RP".
            RPChangeText.text = rpChange >= 0 ? $"+{rpChange} RP" : $"{rpChange} RP";
            RPChangeText.color = rpChange > 0 ? WinColor : rpChange < 0 ? LossColor : NeutralColor;
        }

        // K/D
        if (KDText != null)
        {
            // With zero deaths, kills alone are used to avoid dividing by zero, so 5/0 shows
            // "5.00". 3/2 shows "1.50" and is coloured as a win because it is at least 1.
            float kd = h.deaths > 0 ? (float)h.kills / h.deaths : h.kills;
            KDText.text = kd.ToString("F2");
            KDText.color = kd >= 1 ? WinColor : NeutralColor;
        }

        // Info
        if (MapText != null) MapText.text = string.IsNullOrEmpty(h.map) ? "—" : h.map;
        if (ModeText != null) ModeText.text = string.IsNullOrEmpty(h.mode) ? "—" : h.mode;

        if (DateText != null)
        {
            if (!string.IsNullOrEmpty(h.date))
            {
                // The date is parsed with the current culture. A string that fails to parse is
                // shown unchanged rather than being replaced.
                if (DateTime.TryParse(h.date, out DateTime dt))
                    DateText.text = dt.ToString("dd/MM HH:mm");
                else
                    DateText.text = h.date;
            }
            else DateText.text = "—";
        }
    }

    private static bool IsWin(string result)
    {
        if (string.IsNullOrEmpty(result)) return false;
        string r = result.ToLower().Trim();
        // The match is exact on the lowercased, trimmed text. Any other value, such as "victory",
        // counts as not a win.
        return r == "win" || r == "vitoria" || r == "w" || r == "1" || r == "true";
    }
}
