/*
 * Shows the local player's active badge on the HUD, plus a level-up panel that hides itself after
 * a set time. On enable it subscribes to the badge sync's static events and replays the sync's
 * cached levels through OnBadgesUpdated, so the HUD fills without waiting for the next update.
 * Badge updates parse a "CATEGORY_grade" key into a label and an icon via the badge cache.
 * Level-ups show only the entry with the largest coin bonus, through one restartable coroutine. If
 * no icon is assigned, Awake builds a small default widget under this object.
 */
using System.Collections;
using ZENDAVO.Runtime.Badge;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// HUD com o badge activo do jogador e aviso de subida de grau.
/// </summary>
public class bl_LansaFenBadgeHUD : MonoBehaviour {

    [Header("Badge Activo HUD")]
    [Tooltip("Imagem UI que mostra o ícone do badge activo")]
    public Image BadgeIcon;
    [Tooltip("Texto com nome do badge activo (ex: ASSAULT B1)")]
    public Text BadgeLabel;
    [Tooltip("Painel que aparece ao subir de grau")]
    public GameObject LevelUpPanel;
    [Tooltip("Texto de level-up: 'NOVO GRAU: ASSAULT B1 +2000 Coins!'")]
    public Text LevelUpText;

    [Header("Configurações")]
    [Tooltip("Tempo (s) que o painel de level-up fica visível")]
    public float LevelUpShowDuration = 5f;
    [Tooltip("URL base do servidor (sem barra final)")]
    public string ServerBaseUrl = "https://fps.example";

    private Coroutine _levelUpRoutine;
    private Sprite[] _cachedSprites = new Sprite[5];

    /// <summary>
    /// Index 0 is the no-grade placeholder and indices 1 to 9 map grade numbers, so grade 4 shows
    /// "B1".
    /// </summary>
    private static readonly string[] GradeNames     = { "—","C1","C2","C3","B1","B2","B3","A1","A2","A3" };
    /// <summary>
    /// Parallel to CategoryKeys: GetCategoryLabel finds a key's index and returns the label at that
    /// same index.
    /// </summary>
    private static readonly string[] CategoryLabels = { "Fuzileiro","Sniper","Escoteiro","Especiais","Elite" };
    private static readonly string[] CategoryKeys   = { "ASSAULT","SNIPER","SCOUT","KNIFE","ELITE" };

    void Awake()
    {
        // Inspector-assigned references are kept; BadgeLabel is replaced only when the widget is
        // built here.
        if (BadgeIcon == null)
            BuildDefaultUI();
    }

    void OnEnable()
    {
        // The matching removals in OnDisable stop a disabled HUD from still receiving these static
        // events.
        bl_LansaFenBadgeSync.OnBadgesUpdated += OnBadgesUpdated;
        bl_LansaFenBadgeSync.OnBadgeLevelUp  += OnBadgeLevelUp;

        // Mostrar já o estado conhecido, se existir
        var sync = bl_LansaFenBadgeSync.Instance;
        // Replays the sync's cached levels only when a selected badge is already known.
        if (sync != null && !string.IsNullOrEmpty(sync.SelectedBadge))
        {
            OnBadgesUpdated(new BadgeData
            {
                selected_badge = sync.SelectedBadge,
                assault_lev    = sync.AssaultLevel,
                sniper_lev     = sync.SniperLevel,
                scout_lev      = sync.ScoutLevel,
                knife_lev      = sync.KnifeLevel,
                elite_lev      = sync.EliteLevel
            });
        }
    }

    void OnDisable()
    {
        bl_LansaFenBadgeSync.OnBadgesUpdated -= OnBadgesUpdated;
        bl_LansaFenBadgeSync.OnBadgeLevelUp  -= OnBadgeLevelUp;
    }

    private void BuildDefaultUI()
    {
        // Any exception while building is swallowed, so the fields keep whatever was assigned
        // before the failure.
        try
        {
            // Anchor and pivot are both top-left, so the offset (16, -70) places the 160x44 widget
            // 16 px right and 70 px down from the parent's top-left corner.
            var widget = new GameObject("BadgeHUD_Widget", typeof(RectTransform));
            widget.transform.SetParent(transform, false);
            var widgetRect = widget.GetComponent<RectTransform>();
            widgetRect.anchorMin        = new Vector2(0f, 1f);
            widgetRect.anchorMax        = new Vector2(0f, 1f);
            widgetRect.pivot            = new Vector2(0f, 1f);
            widgetRect.anchoredPosition = new Vector2(16f, -70f);
            widgetRect.sizeDelta        = new Vector2(160f, 44f);

            var iconGo = new GameObject("BadgeIcon", typeof(RectTransform), typeof(Image));
            iconGo.transform.SetParent(widget.transform, false);
            var iconRect = iconGo.GetComponent<RectTransform>();
            iconRect.anchorMin        = new Vector2(0f, 0.5f);
            iconRect.anchorMax        = new Vector2(0f, 0.5f);
            iconRect.pivot            = new Vector2(0f, 0.5f);
            iconRect.anchoredPosition = new Vector2(0f, 0f);
            iconRect.sizeDelta        = new Vector2(40f, 40f);
            BadgeIcon = iconGo.GetComponent<Image>();

            // The label is offset 46 px from the left so it starts 6 px past the 40 px icon.
            var labelGo = new GameObject("BadgeLabel", typeof(RectTransform), typeof(Text));
            labelGo.transform.SetParent(widget.transform, false);
            var labelRect = labelGo.GetComponent<RectTransform>();
            labelRect.anchorMin        = new Vector2(0f, 0.5f);
            labelRect.anchorMax        = new Vector2(1f, 0.5f);
            labelRect.pivot            = new Vector2(0f, 0.5f);
            labelRect.anchoredPosition = new Vector2(46f, 0f);
            labelRect.sizeDelta        = new Vector2(110f, 36f);
            BadgeLabel = labelGo.GetComponent<Text>();
            // A Text created in code has no font, so the built-in Arial is assigned.
            BadgeLabel.font      = Resources.GetBuiltinResource<Font>("Arial.ttf");
            BadgeLabel.fontSize  = 11;
            BadgeLabel.fontStyle = FontStyle.Bold;
            BadgeLabel.color     = new Color(1f, 0.73f, 0f, 0.9f);
        }
        catch
        {
        }
    }

    private void OnBadgesUpdated(BadgeData data)
    {
        // A null or empty selection falls back to "ASSAULT_0", which means no grade.
        string selected = data.selected_badge ?? "";
        if (string.IsNullOrEmpty(selected)) selected = "ASSAULT_0";

        // "SNIPER_5" gives category SNIPER and grade 5, shown as "B2". A key with no underscore
        // takes its level from the sync instance. An unparsable grade leaves 0.
        string[] parts = selected.Split('_');
        string category = parts.Length != 0 ? parts[0].ToUpper() : "ASSAULT";
        int grade = 0;
        if (parts.Length > 1)
            int.TryParse(parts[1], out grade);
        else if (bl_LansaFenBadgeSync.Instance != null)
            grade = bl_LansaFenBadgeSync.Instance.GetLevelOfCategory(category);

        // Out-of-range grades, including negative ones, show "—".
        string gradeName = grade >= 0 && grade <= 9 ? GradeNames[grade] : "—";
        string label = GetCategoryLabel(category);

        if (BadgeLabel != null)
        {
            var mastery = bl_LansaFenCombatMasteryManager.Instance;
            // The bonus line is added only when the mastery manager exists and reports a positive
            // percent.
            string bonus = mastery != null && mastery.ExpBonusPercent > 0
                ? $"\n<size=8><color=#FFCC00>+{mastery.ExpBonusPercent}% EXP/GP</color></size>"
                : "";
            // Grade 0 clears the text, but the icon below is still applied and greyed.
            BadgeLabel.text = grade > 0 ? label + " <b>" + gradeName + "</b>" + bonus : "";
        }

        bl_LansaFenBadgeCache.ApplyBadge($"{category}_{grade}", BadgeIcon, grade == 0);
    }

    private void OnBadgeLevelUp(BadgeLevelUp[] levelUps)
    {
        if (levelUps == null || levelUps.Length == 0) return;

        // Mostrar o level-up com maior bónus
        BadgeLevelUp best = levelUps[0];
        foreach (var u in levelUps)
        {
            // Because the comparison is strict, ties keep the earlier entry.
            if (u.coins_bonus > best.coins_bonus) best = u;
        }

        string label = GetCategoryLabel(best.category);
        // best.grade is printed as received and is not mapped through GradeNames.
        string message = $"🏅 NOVO GRAU!\n{label} — <b>{best.grade}</b>\n<size=10>+{best.coins_bonus} Coins!</size>";

        // Stopping the running routine makes a new level-up restart the full display time, so an
        // older routine cannot hide the panel early.
        if (_levelUpRoutine != null) StopCoroutine(_levelUpRoutine);
        _levelUpRoutine = StartCoroutine(ShowLevelUp(message));
    }

    /// <summary>
    /// Downloads a texture with an 8 s timeout and makes a sprite from the whole texture with a
    /// centred pivot. Greyscale tints it to 40% grey at half alpha. A network error or a null
    /// texture leaves the image unchanged.
    /// </summary>
    private IEnumerator LoadBadgeSprite(string url, Image target, bool greyscale)
    {
        if (target == null) yield break;
        using (var www = UnityWebRequestTexture.GetTexture(url))
        {
            www.timeout = 8;
            yield return www.SendWebRequest();
            if (bl_UtilityHelper.IsNetworkError(www)) yield break;
            var tex = DownloadHandlerTexture.GetContent(www);
            if (tex == null) yield break;
            target.sprite = Sprite.Create(tex, new Rect(0,0,tex.width,tex.height), new Vector2(0.5f, 0.5f));
            target.color  = greyscale ? new Color(0.4f,0.4f,0.4f,0.5f) : Color.white;
        }
    }

    private IEnumerator ShowLevelUp(string message)
    {
        // Without a panel nothing is shown. The text is set before the panel is activated.
        if (LevelUpPanel == null) yield break;
        if (LevelUpText != null) LevelUpText.text = message;
        LevelUpPanel.SetActive(true);
        yield return new WaitForSeconds(LevelUpShowDuration);
        LevelUpPanel.SetActive(false);
    }

    private string GetCategoryLabel(string catKey)
    {
        for (int i = 0; i < CategoryKeys.Length; i++)
        {
            // The key is upper-cased before comparing, so "sniper" matches. Unknown keys are
            // returned unchanged.
            if (CategoryKeys[i] == catKey.ToUpper()) return CategoryLabels[i];
        }
        return catKey;
    }
}
