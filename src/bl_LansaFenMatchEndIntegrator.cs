using System.Collections;
using Photon.Pun;
using ZENDAVO.Runtime.Badge;
using ZENDAVO.Runtime.Rank;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// Integração badge XP com o sistema Rank existente do ZENDAVO.
///
/// Data Flow:
///   bl_LansaFenMatchEndIntegrator.OnMatchEnd() →
///     → bl_LansaFenBadgeSync.ForceSyncNow() (badge XP)
///     → bl_LansaFenRankManager.SyncMatchScore() (score para rank)
///   → sumário de badges actualiza via OnBadgesUpdated
/// </summary>
public class bl_LansaFenMatchEndIntegrator : MonoBehaviour {

    [Header("Fim de Partida — Badge Summary (Opcional)")]
    [Tooltip("Painel opcional com resumo de badges após a partida")]
    public GameObject BadgeSummaryPanel;
    [Tooltip("Ícones de badge no ecrã de fim de jogo (ordem: Assault, Sniper, Scout, Knife, Elite)")]
    public Image[] BadgeSummaryIcons = new Image[5];
    [Tooltip("Labels de grade no ecrã de fim de jogo")]
    public Text[]  BadgeSummaryLabels = new Text[5];

    /// <summary>
    /// Index is the grade number. 0 means no grade, and 1 to 9 map to C1 through A3. For example,
    /// grade 4 shows "B1".
    /// </summary>
    private static readonly string[] GradeNames = { "—","C1","C2","C3","B1","B2","B3","A1","A2","A3" };
    /// <summary>
    /// Category order must match the levels array in OnBadgesUpdated and the Inspector order of
    /// BadgeSummaryIcons and BadgeSummaryLabels.
    /// </summary>
    private static readonly string[] CatKeys    = { "ASSAULT","SNIPER","SCOUT","KNIFE","ELITE" };
    private static readonly string[] CatLabels  = { "Fuzileiro","Sniper","Escoteiro","Especiais","Elite" };

    private const string SERVER_BASE = "https://fps.example";

    void OnEnable()
    {
        // Static events are subscribed here and removed in OnDisable, so a disabled integrator
        // receives nothing.
        bl_LansaFenBadgeSync.OnBadgesUpdated += OnBadgesUpdated;
        bl_LansaFenBadgeSync.OnBadgeLevelUp  += OnBadgeLevelUp;
        bl_EventHandler.onRoundEnd += OnRoundEnd;
    }

    void OnDisable()
    {
        bl_LansaFenBadgeSync.OnBadgesUpdated -= OnBadgesUpdated;
        bl_LansaFenBadgeSync.OnBadgeLevelUp  -= OnBadgeLevelUp;
        bl_EventHandler.onRoundEnd -= OnRoundEnd;
    }

    private bool _matchEnded;

    /// <summary>
    /// The match end (the game's round end that ends the match, once per map scene): hands on the local player's totals of the match.
    /// </summary>
    private void OnRoundEnd()
    {
        if (_matchEnded || !PhotonNetwork.InRoom || !ZENDAVO.Addons.Competitive.bl_RankedGamemodeController.RoundEndEndsMatch) return;
        _matchEnded = true;
        var props = PhotonNetwork.LocalPlayer.CustomProperties;
        OnMatchEnd(0, props["Score"] is int score ? score : 0, props["Kills"] is int kills ? kills : 0, props["Deaths"] is int deaths ? deaths : 0);
    }

    /// <summary>
    /// Chamar este método quando a contagem de partida chega ao zero.
    /// </summary>
    public void OnMatchEnd(int userId, int totalScore, int kills, int deaths)
    {
        // A non-positive id falls back to the stored one. If that is also missing, nothing is
        // synced and the panel stays hidden.
        if (userId <= 0) userId = PlayerPrefs.GetInt("lansafen_user_id", 0);
        if (userId <= 0) return;

        // 1. Forçar sync badge XP imediatamente
        if (bl_LansaFenBadgeSync.Instance != null)
            bl_LansaFenBadgeSync.Instance.ForceSyncNow();

        // 2. Adicionar score ao rank
        if (bl_LansaFenRankManager.Instance != null)
            bl_LansaFenRankManager.Instance.SyncMatchScore(userId, totalScore, kills, deaths);

        // 3. Mostrar panel de resumo se configurado
        if (BadgeSummaryPanel != null)
            BadgeSummaryPanel.SetActive(true);
    }

    private void OnBadgesUpdated(BadgeData data)
    {
        // Actualizar ícones no sumário de fim de partida
        int[] levels = { data.assault_lev, data.sniper_lev, data.scout_lev, data.knife_lev, data.elite_lev };
        // Stops at the shorter of the category list and the icon array, so no label past the icon
        // count is written.
        for (int i = 0; i < CatKeys.Length && i < BadgeSummaryIcons.Length; i++)
        {
            // Positive grades index GradeNames directly, so they are expected within 1 to 9.
            int grade = levels[i];
            if (BadgeSummaryLabels.Length > i && BadgeSummaryLabels[i] != null)
                BadgeSummaryLabels[i].text = CatLabels[i] + "\n" + (grade > 0 ? GradeNames[grade] : "—");

            if (BadgeSummaryIcons.Length > i && BadgeSummaryIcons[i] != null)
                bl_LansaFenBadgeCache.ApplyBadge($"{CatKeys[i]}_{grade}", BadgeSummaryIcons[i], grade == 0);
        }
    }

    private void OnBadgeLevelUp(BadgeLevelUp[] levelUps)
    {
        // A null list is ignored. Entries are only logged here.
        if (levelUps == null) return;
        foreach (var u in levelUps)
            Debug.Log($"[MatchEnd] 🏅 {u.category} subiu para Grau {u.grade}! +{u.coins_bonus} Coins");
    }

    private IEnumerator LoadIcon(string url, Image img, bool greyed)
    {
        using (var www = UnityWebRequestTexture.GetTexture(url))
        {
            www.timeout = 8;
            yield return www.SendWebRequest();
            if (bl_UtilityHelper.IsNetworkError(www)) yield break;
            var tex = DownloadHandlerTexture.GetContent(www);
            if (tex == null) yield break;
            img.sprite = Sprite.Create(tex, new Rect(0,0,tex.width,tex.height), Vector2.one*0.5f);
            img.color  = greyed ? new Color(0.35f,0.35f,0.35f,0.5f) : Color.white;
        }
    }
}
