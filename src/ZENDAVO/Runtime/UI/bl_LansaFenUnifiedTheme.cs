/*
 * Restyles the uGUI menu hierarchy under this object in place whenever the component wakes, is
 * enabled or starts, in edit mode as well as play mode. ApplyTheme first fills missing font and
 * sprite references from assets already loaded in memory. It then probes the children for known
 * paths or name fragments and runs one or more screen-specific styling methods. Those methods look
 * up children by fixed paths, skip any that are absent, and push palette colours, fonts, label
 * text, outlines and top accent bars through a few shared helpers. The helpers reuse an existing
 * Outline or accent-bar child, so repeated runs update the old components instead of stacking new
 * ones.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace ZENDAVO.Runtime.UI
{
    /// <summary>
    /// LansaFen Tactical Aero-Dark Elite Theme Configurator (Free Fire & CoD Style).
    /// Styling for Unity's uGUI menus.
    /// Applies deep backgrounds, accent lines, outlines and tactical labels to the menu screens.
    /// </summary>
    [ExecuteAlways]
    public class bl_LansaFenUnifiedTheme : MonoBehaviour
    {
        /// <summary>
        /// The palette values are read on every ApplyTheme call, so inspector edits show on the
        /// next apply. An alpha below 1 on a panel colour lets whatever sits behind that panel show
        /// through.
        /// </summary>
        [Header("Tactical Palette (Free Fire & CoD Style)")]
        public Color bgObsidian = new Color(0.040f, 0.055f, 0.080f, 0.96f);      // Deep Cyber Navy/Black
        public Color panelCardDark = new Color(0.065f, 0.085f, 0.13f, 0.94f);     // Metallic slate frame
        public Color panelCardInner = new Color(0.045f, 0.060f, 0.095f, 0.88f);   // Recessed background
        public Color panelBorder = new Color(0.18f, 0.24f, 0.34f, 0.75f);         // Elegant steel border

        /// <summary>
        /// Accents serve as text colours, outlines, button tints and top bars. Several call sites
        /// copy one with a new alpha, such as orange at 0.85 for menu hover tints.
        /// </summary>
        public Color accentOrange = new Color(1.0f, 0.44f, 0.05f, 1f);             // Vanguard Orange (#FF6E0F)
        public Color accentGold = new Color(1.0f, 0.76f, 0.12f, 1f);               // Operator Gold (#FFC820)
        public Color accentCyan = new Color(0.0f, 0.88f, 1.0f, 1f);                // Cyber Cyan (#00E5FF)
        public Color accentGreen = new Color(0.06f, 0.88f, 0.45f, 1f);             // Combat Emerald (#0FE173)

        public Color textSilver = new Color(0.88f, 0.92f, 0.96f, 0.98f);            // Crisp white
        public Color textMuted = new Color(0.48f, 0.54f, 0.64f, 0.85f);             // Muted silver

        /// <summary>
        /// When tacticalFont is still null after the search, ApplyFont leaves each text's current
        /// font in place but still sets its size, style and colour.
        /// </summary>
        [Header("Tactical Assets")]
        public TMP_FontAsset tacticalFont;
        public Sprite chamferSprite;
        public Sprite chamferStroke;

        /// <summary>
        /// With ExecuteAlways these callbacks also run in the editor, so the prefab is restyled as
        /// soon as it is loaded or edited, not only in play mode.
        /// </summary>
        private void Awake()
        {
            LoadAssetsIfNeeded();
            ApplyTheme();
        }

        /// <summary>
        /// OnEnable runs again each time the object is re-enabled, which reapplies the theme and
        /// overwrites any colours or labels changed while it was inactive.
        /// </summary>
        private void OnEnable()
        {
            LoadAssetsIfNeeded();
            ApplyTheme();
        }

        /// <summary>
        /// Start runs once, after the first Awake and OnEnable. The asset search needs no separate
        /// call here because ApplyTheme performs it itself.
        /// </summary>
        private void Start()
        {
            ApplyTheme();
        }

        /// <summary>
        /// Only null fields are filled, so anything set in the inspector wins. The search covers
        /// objects already loaded in memory, as the shop theme does.
        /// </summary>
        public void LoadAssetsIfNeeded()
        {
            // The first font in the returned array whose name contains either fragment wins, and
            // the loop stops there. If none matches, the field stays null.
            if (tacticalFont == null)
            {
                foreach (var f in Resources.FindObjectsOfTypeAll<TMP_FontAsset>())
                {
                    if (f != null && (f.name.Contains("THBold") || f.name.Contains("Khula-Bold")))
                    {
                        tacticalFont = f;
                        break;
                    }
                }
            }

            // The sprite scan only runs while at least one field is empty. Each field takes the
            // first sprite whose name matches exactly, and a field that is already set is never
            // overwritten.
            if (chamferSprite == null || chamferStroke == null)
            {
                foreach (var s in Resources.FindObjectsOfTypeAll<Sprite>())
                {
                    // Entries can be destroyed objects that compare equal to null, so they are
                    // skipped before their names are read.
                    if (s == null) continue;
                    if (chamferSprite == null && s.name == "quad-side-45") chamferSprite = s;
                    if (chamferStroke == null && s.name == "quad-side-stroke-45px") chamferStroke = s;
                }
            }
        }

        [ContextMenu("Apply LansaFen Tactical Theme")]
        public void ApplyTheme()
        {
            // Reloading here covers calls that come from the context menu or from other scripts,
            // which never pass through Awake or OnEnable.
            LoadAssetsIfNeeded();

            // Detect which element this is and apply the matching elite tactical aero-dark style
            if (transform.Find("Account") != null || name.Contains("Profile"))
            {
                StyleProfile();
            }
            if (transform.Find("Content/Ranking") != null || name.Contains("Ranking"))
            {
                StyleRanking();
            }
            // Transform.Find with a slash path walks the children by name one level at a time. It
            // returns null if any segment is missing, so each probe only succeeds on a hierarchy
            // with exactly these child names.
            if (transform.Find("Windows/Clans") != null || transform.Find("Top/My Clan Button") != null || name.Contains("Clan"))
            {
                StyleClanUI();
            }
            // These path segments must match the child names exactly. StyleBattlePass later looks
            // up the same ScollRect path, so renaming the child breaks both the detection and the
            // tier styling.
            if (transform.Find("Content/ScollRect") != null || transform.Find("Content/TextGroup") != null || name.Contains("BattlePass"))
            {
                StyleBattlePass();
            }
            // Shop screens are detected only through their child windows, never through the
            // object's name.
            if (transform.Find("Checkout") != null || transform.Find("After Purchase") != null || transform.Find("Coins Pack Window") != null)
            {
                StyleShopScreens();
            }
            // A row is recognised by its exact name, or by having both a Rank child and a Score
            // child.
            if (name == "RankingUI" || (transform.Find("Rank") != null && transform.Find("Score") != null))
            {
                StyleRankingRow();
            }
        }

        /// <summary>
        /// Applies tactical aero-dark styling to Profile/Account UI: Operator HUD headers, squared cards, tactical inputs.
        /// </summary>
        public void StyleProfile()
        {
            // Everything in this block depends on Account/Window. The settings panel below is
            // looked up on its own, so it is still styled when the window is absent.
            Transform acc = transform.Find("Account/Window");
            if (acc != null)
            {
                Image mBg = acc.GetComponent<Image>();
                if (mBg != null)
                {
                    mBg.color = bgObsidian;
                }

                // An effect distance of (2, -2) draws the outline 2 units to the right and 2 units
                // down, which gives a drop-edge look on the lower right.
                EnsureOutline(acc, panelBorder, new Vector2(2f, -2f));
                // This adds a 2.5-unit orange bar stretched across the top edge of the window, or
                // updates the one added by an earlier run.
                EnsureAccentLine(acc, "TacticalHorizonLine", accentOrange, 2.5f, 0f);

                TextMeshProUGUI nameText = acc.Find("Name")?.GetComponent<TextMeshProUGUI>();
                if (nameText != null)
                {
                    ApplyFont(nameText, 18, FontStyles.Bold, accentOrange);
                    nameText.characterSpacing = 2f;
                }

                Transform signOut = acc.Find("Sign Out");
                if (signOut != null)
                {
                    // The Sign Out button uses a dark red fill, a brighter red on hover and a
                    // deeper red on press, so it stands apart from the neutral buttons.
                    StyleTacticalButton(signOut.gameObject, new Color(0.22f, 0.08f, 0.08f, 0.92f), new Color(0.65f, 0.15f, 0.15f, 1f), new Color(0.35f, 0.06f, 0.06f, 1f));
                    EnsureOutline(signOut, new Color(0.85f, 0.2f, 0.2f, 0.65f), new Vector2(1f, -1f));
                    TextMeshProUGUI txt = signOut.GetComponentInChildren<TextMeshProUGUI>(true);
                    if (txt != null)
                    {
                        // The label text is overwritten on every apply, so any localisation or
                        // text set in the prefab is replaced at runtime.
                        txt.text = "[ DESCONECTAR ]";
                        ApplyFont(txt, 11, FontStyles.Bold, textSilver);
                    }
                }

                Transform settings = acc.Find("Settings Button");
                if (settings != null)
                {
                    StyleTacticalButton(settings.gameObject, panelCardInner, panelCardDark, bgObsidian);
                    EnsureOutline(settings, panelBorder, new Vector2(1f, -1f));
                }

                Transform layout = acc.Find("Layout");
                if (layout != null)
                {
                    // Labels are assigned by sibling order: the first child row gets the first
                    // label and so on. A seventh row reaches idx 6, which is not below 6, so it
                    // keeps its own text. With fewer rows, the later labels go unused.
                    string[] labels = new string[] { "[ PONTUAÇÃO ]", "[ ABATES ]", "[ MORTES ]", "[ K/D RATIO ]", "[ PARTIDAS ]", "[ VITÓRIAS ]" };
                    int idx = 0;
                    // Enumerating a Transform visits its direct children in sibling order,
                    // inactive ones included.
                    foreach (Transform row in layout)
                    {
                        Image rowImg = row.GetComponent<Image>();
                        if (rowImg != null)
                        {
                            rowImg.color = panelCardDark;
                        }
                        EnsureOutline(row, panelBorder, new Vector2(1f, -1f));

                        // Each row's caption lives in a child named "Name (1)". A row without it
                        // still gets its background and outline.
                        TextMeshProUGUI nameTxt = row.Find("Name (1)")?.GetComponent<TextMeshProUGUI>();
                        if (nameTxt != null)
                        {
                            if (idx < labels.Length)
                            {
                                nameTxt.text = labels[idx];
                            }
                            ApplyFont(nameTxt, 10, FontStyles.Bold, textMuted);
                            nameTxt.characterSpacing = 1.8f;
                        }

                        TextMeshProUGUI valTxt = row.Find("Value")?.GetComponent<TextMeshProUGUI>();
                        if (valTxt != null)
                        {
                            // Every value text is set to size 16. The first and fourth rows (idx 0
                            // and 3) are coloured cyan, and all other rows silver.
                            ApplyFont(valTxt, (idx == 0 || idx == 3) ? 16 : 16, FontStyles.Bold, (idx == 0 || idx == 3) ? accentCyan : textSilver);
                            valTxt.characterSpacing = 1f;
                        }
                        // idx advances for every child, even one without a caption, so each label
                        // stays tied to its sibling position.
                        idx++;
                    }
                }
            }

            // The settings panel gets a full orange outline and a 3-unit orange top bar, heavier
            // than the steel outline on the account window.
            Transform settingsPanel = transform.Find("Account/Settings");
            if (settingsPanel != null)
            {
                Image sBg = settingsPanel.GetComponent<Image>();
                if (sBg != null)
                {
                    sBg.color = bgObsidian;
                }
                EnsureOutline(settingsPanel, accentOrange, new Vector2(2f, -2f));
                EnsureAccentLine(settingsPanel, "TacticalSettingsLine", accentOrange, 3f, 0f);

                Transform menu = settingsPanel.Find("Menu");
                if (menu != null)
                {
                    foreach (Transform btnTr in menu)
                    {
                        // The hover tint is accentOrange with its alpha lowered to 0.85. The press
                        // tint falls back to the recessed inner panel colour.
                        StyleTacticalButton(btnTr.gameObject, panelCardDark, new Color(accentOrange.r, accentOrange.g, accentOrange.b, 0.85f), panelCardInner);
                        EnsureOutline(btnTr, panelBorder, new Vector2(1f, -1f));
                        TextMeshProUGUI lbl = btnTr.GetComponentInChildren<TextMeshProUGUI>(true);
                        if (lbl != null)
                        {
                            ApplyFont(lbl, 11, FontStyles.Bold, textSilver);
                        }
                    }
                }

                // Passing true includes inactive input fields, so fields inside hidden sub-pages
                // are styled too.
                foreach (var input in settingsPanel.GetComponentsInChildren<TMP_InputField>(true))
                {
                    Image iBg = input.GetComponent<Image>();
                    if (iBg != null)
                    {
                        iBg.color = panelCardInner;
                    }
                    EnsureOutline(input.transform, panelBorder, new Vector2(1f, -1f));
                }
            }
        }

        /// <summary>
        /// Applies tactical aero-dark styling to Ranking UI: Leaderboard panel, headers, neon rows.
        /// </summary>
        public void StyleRanking()
        {
            // Nothing is styled without the Panel child. The header, columns and scroll view all
            // sit under it.
            Transform rank = transform.Find("Content/Ranking/Panel");
            if (rank == null)
            {
                return;
            }

            Image frame = rank.GetComponent<Image>();
            if (frame != null)
            {
                frame.color = bgObsidian;
            }
            EnsureOutline(rank, panelBorder, new Vector2(2f, -2f));
            EnsureAccentLine(rank, "RankingGoldHorizon", accentGold, 3f, 0f);

            Transform banner = rank.Find("TopBanner");
            if (banner != null)
            {
                Image banImg = banner.GetComponent<Image>();
                if (banImg != null)
                {
                    banImg.color = panelCardDark;
                }
                EnsureOutline(banner, new Color(accentGold.r, accentGold.g, accentGold.b, 0.65f), new Vector2(1.5f, -1.5f));

                TextMeshProUGUI ban = banner.Find("Text")?.GetComponent<TextMeshProUGUI>();
                if (ban != null)
                {
                    // The rich-text tags set their own size and colour for each span. The 16-point
                    // gold from ApplyFont therefore only affects the two spaces between the tagged
                    // spans.
                    ban.text = "<size=11><color=#FFC820>// TEMPORADA 01 //</color></size>  <size=18><color=#FFFFFF>TOP OPERADORES // LEADERBOARD</color></size>";
                    ApplyFont(ban, 16, FontStyles.Bold, accentGold);
                    ban.characterSpacing = 2f;
                }

                Transform refresh = banner.Find("Refresh");
                if (refresh != null)
                {
                    StyleTacticalButton(refresh.gameObject, panelCardInner, accentCyan, bgObsidian);
                    EnsureOutline(refresh, accentCyan, new Vector2(1.5f, -1.5f));
                }
            }

            Transform columnsInfo = rank.Find("RankingInfo");
            if (columnsInfo != null)
            {
                // The column header background comes from its Background child, while the outline
                // goes on the RankingInfo object itself.
                Image hBg = columnsInfo.Find("Background")?.GetComponent<Image>();
                if (hBg != null)
                {
                    hBg.color = new Color(0.045f, 0.065f, 0.095f, 0.95f);
                }
                EnsureOutline(columnsInfo, panelBorder, new Vector2(1f, -1f));
                // SetHeaderText ignores columns that do not exist, so a header missing one of
                // these five children is still partly styled.
                SetHeaderText(columnsInfo.Find("Rank"), "[ RANK ]");
                SetHeaderText(columnsInfo.Find("Name"), "[ OPERADOR ]");
                SetHeaderText(columnsInfo.Find("Score"), "[ SCORE ]");
                SetHeaderText(columnsInfo.Find("Kills"), "[ KILLS ]");
                SetHeaderText(columnsInfo.Find("Deaths"), "[ DEATHS ]");
            }

            Transform sv = rank.Find("ScrollView");
            if (sv != null)
            {
                Image svImg = sv.GetComponent<Image>();
                if (svImg != null)
                {
                    svImg.color = new Color(0.020f, 0.030f, 0.050f, 0.85f);
                }
            }
        }

        /// <summary>
        /// This gives every column header the same look: 11-point bold silver with 1.8 character
        /// spacing. A null transform or one without a text component is skipped.
        /// </summary>
        private void SetHeaderText(Transform tr, string val)
        {
            if (tr == null)
            {
                return;
            }
            TextMeshProUGUI tmp = tr.GetComponent<TextMeshProUGUI>();
            if (tmp != null)
            {
                tmp.text = val;
                ApplyFont(tmp, 11, FontStyles.Bold, textSilver);
                tmp.characterSpacing = 1.8f;
            }
        }

        /// <summary>
        /// This styles the object this component sits on as a single leaderboard row, rather than
        /// any child screen.
        /// </summary>
        public void StyleRankingRow()
        {
            Image rBg = transform.Find("Background")?.GetComponent<Image>();
            // The row background is taken from a Background child first. If that is missing or has
            // no Image, the row's own Image is used instead.
            if (rBg == null) rBg = GetComponent<Image>();
            if (rBg != null)
            {
                rBg.color = panelCardDark;
            }
            EnsureOutline(transform, panelBorder, new Vector2(1f, -1f));

            TextMeshProUGUI rank = transform.Find("Rank")?.GetComponent<TextMeshProUGUI>();
            if (rank != null)
            {
                // The columns use sizes from 14 for the rank down to 12 for kills and deaths, so
                // the rank and name read first.
                ApplyFont(rank, 14, FontStyles.Bold, accentGold);
            }

            TextMeshProUGUI name = transform.Find("Name")?.GetComponent<TextMeshProUGUI>();
            if (name != null)
            {
                ApplyFont(name, 13, FontStyles.Bold, Color.white);
            }

            TextMeshProUGUI score = transform.Find("Score")?.GetComponent<TextMeshProUGUI>();
            if (score != null)
            {
                ApplyFont(score, 13, FontStyles.Bold, accentCyan);
            }

            TextMeshProUGUI kills = transform.Find("Kills")?.GetComponent<TextMeshProUGUI>();
            if (kills != null)
            {
                ApplyFont(kills, 12, FontStyles.Bold, textSilver);
            }

            TextMeshProUGUI deaths = transform.Find("Deaths")?.GetComponent<TextMeshProUGUI>();
            if (deaths != null)
            {
                ApplyFont(deaths, 12, FontStyles.Bold, textMuted);
            }
        }

        /// <summary>
        /// Applies tactical styling to Clan UI: navigation, search, clan creation, player clan info and invitations.
        /// </summary>
        public void StyleClanUI()
        {
            // The full-screen fade behind the clan windows is set to a near-opaque dark, with
            // alpha 0.94.
            Transform fade = transform.Find("Fade");
            if (fade != null)
            {
                Image fadeImg = fade.GetComponent<Image>();
                if (fadeImg != null)
                {
                    fadeImg.color = new Color(0.015f, 0.025f, 0.040f, 0.94f);
                }
            }

            Transform top = transform.Find("Top");
            if (top != null)
            {
                // Navigation Header Buttons
                string[] navNames = new string[] { "My Clan Button", "Home Button", "Invitations Button" };
                // navNames and navLabels are parallel arrays matched by index. The loop is bounded
                // by navNames, so navLabels must be at least as long.
                string[] navLabels = new string[] { "[ MEU CLÃ ]", "[ TODOS OS CLÃS ]", "[ CONVITES ]" };
                for (int i = 0; i < navNames.Length; i++)
                {
                    Transform btnTr = top.Find(navNames[i]);
                    if (btnTr != null)
                    {
                        StyleTacticalButton(btnTr.gameObject, panelCardDark, new Color(accentOrange.r, accentOrange.g, accentOrange.b, 0.85f), panelCardInner);
                        // Nav buttons use a 1.5-unit outline, between the 1-unit row outlines and
                        // the 2-unit window outlines.
                        EnsureOutline(btnTr, panelBorder, new Vector2(1.5f, -1.5f));
                        TextMeshProUGUI lbl = btnTr.GetComponentInChildren<TextMeshProUGUI>(true);
                        if (lbl != null)
                        {
                            lbl.text = navLabels[i];
                            ApplyFont(lbl, 12, FontStyles.Bold, textSilver);
                            lbl.characterSpacing = 2f;
                        }
                    }
                }
            }

            // Each tab below is found by its own full path under Windows, so a missing tab is
            // skipped without affecting the others.
            Transform panels = transform.Find("Windows");
            if (panels != null)
            {
                // 1. Clans Tab
                Transform clansTab = panels.Find("Clans/TopClans");
                if (clansTab != null)
                {
                    Transform card = clansTab.Find("Top (1)");
                    if (card != null)
                    {
                        Image cImg = card.GetComponent<Image>();
                        if (cImg != null)
                        {
                            cImg.color = panelCardDark;
                        }
                        EnsureOutline(card, panelBorder, new Vector2(1f, -1f));
                        // The top-clans card gets an orange top bar named ClanTopStripe, which is
                        // reused on later applies.
                        EnsureAccentLine(card, "ClanTopStripe", accentOrange, 2.5f, 0f);
                    }
                }

                Transform searchBtn = panels.Find("Clans/Search Clan/Search Button");
                if (searchBtn != null)
                {
                    // Primary action buttons share one orange tint set: orange at rest, a lighter
                    // orange on hover and a darker orange on press.
                    StyleTacticalButton(searchBtn.gameObject, accentOrange, new Color(1f, 0.58f, 0.18f, 1f), new Color(0.80f, 0.35f, 0.03f, 1f));
                    TextMeshProUGUI lbl = searchBtn.GetComponentInChildren<TextMeshProUGUI>(true);
                    if (lbl != null)
                    {
                        // Only the label text is replaced here. Its font, size and colour are left
                        // as they are in the prefab.
                        lbl.text = "LOCALIZAR >>";
                    }
                }

                // 2. My Clan Tab
                Transform createBtn = panels.Find("Player Clan/Create Clan/Creation Form/Create Button");
                // The create button adds a gold outline on top of the shared orange tints.
                if (createBtn != null)
                {
                    StyleTacticalButton(createBtn.gameObject, accentOrange, new Color(1f, 0.58f, 0.18f, 1f), new Color(0.80f, 0.35f, 0.03f, 1f));
                    EnsureOutline(createBtn, accentGold, new Vector2(1.5f, -1.5f));
                    TextMeshProUGUI lbl = createBtn.GetComponentInChildren<TextMeshProUGUI>(true);
                    if (lbl != null)
                    {
                        lbl.text = "CRIAR CLÃ >>";
                    }
                }

                // The purchase confirmation window inside Create Clan gets the dark background and
                // a 2-unit gold outline.
                Transform purchase = panels.Find("Player Clan/Create Clan/Purchase Window");
                if (purchase != null)
                {
                    Image pImg = purchase.GetComponent<Image>();
                    if (pImg != null)
                    {
                        pImg.color = bgObsidian;
                    }
                    EnsureOutline(purchase, accentGold, new Vector2(2f, -2f));
                }

                Transform playerInfo = panels.Find("Player Clan/MyClan/Player Clan Info");
                if (playerInfo != null)
                {
                    Image pInfoImg = playerInfo.GetComponent<Image>();
                    if (pInfoImg != null)
                    {
                        pInfoImg.color = panelCardDark;
                    }
                    EnsureOutline(playerInfo, panelBorder, new Vector2(1.5f, -1.5f));

                    Transform leave = playerInfo.Find("Leave Clan");
                    if (leave != null)
                    {
                        // Leaving the clan uses red tints, matching the sign-out button's
                        // destructive style.
                        StyleTacticalButton(leave.gameObject, new Color(0.40f, 0.1f, 0.1f, 0.90f), new Color(0.85f, 0.18f, 0.18f, 1f), new Color(0.25f, 0.05f, 0.05f, 1f));
                    }
                }

                // 3. Invitations Tab
                Transform invBtn = panels.Find("Invitations/Player Invite Form/Invite Button");
                if (invBtn != null)
                {
                    // The invite button uses the green tint set: emerald at rest, lighter on
                    // hover, darker on press.
                    StyleTacticalButton(invBtn.gameObject, accentGreen, new Color(0.15f, 0.95f, 0.55f, 1f), new Color(0.04f, 0.65f, 0.30f, 1f));
                    TextMeshProUGUI lbl = invBtn.GetComponentInChildren<TextMeshProUGUI>(true);
                    if (lbl != null)
                    {
                        lbl.text = "CONVIDAR OPERADOR >>";
                    }
                }
            }
        }

        /// <summary>
        /// Applies tactical styling to Battle Pass UI: header, tier template, skip-tier, no-funds and claim popups.
        /// </summary>
        public void StyleBattlePass()
        {
            // Every Battle Pass part is found under Content, so without that child nothing is
            // styled.
            Transform content = transform.Find("Content");
            if (content == null)
            {
                return;
            }

            Transform topPanel = content.Find("TopPanel");
            if (topPanel != null)
            {
                Image tImg = topPanel.GetComponent<Image>();
                if (tImg != null)
                {
                    tImg.color = bgObsidian;
                }
                EnsureOutline(topPanel, panelBorder, new Vector2(1f, -1f));
                EnsureAccentLine(topPanel, "BPTopHorizon", accentGold, 3f, 0f);
            }

            Transform textGroup = content.Find("TextGroup");
            if (textGroup != null)
            {
                TextMeshProUGUI season = textGroup.Find("SeasonText")?.GetComponent<TextMeshProUGUI>();
                if (season != null)
                {
                    // The season line uses a cyan colour tag that matches the accentCyan passed to
                    // ApplyFont.
                    season.text = "<color=#00E5FF>// TEMPORADA 01 //</color>";
                    ApplyFont(season, 13, FontStyles.Bold, accentCyan);
                    season.characterSpacing = 2f;
                }

                TextMeshProUGUI name = textGroup.Find("Name")?.GetComponent<TextMeshProUGUI>();
                if (name != null)
                {
                    name.text = "<color=#FFC820>PASSE DE ELITE</color> <color=#FFFFFF>OPERACIONAL</color>";
                    ApplyFont(name, 22, FontStyles.Bold, accentGold);
                    name.characterSpacing = 2.5f;
                }

                Transform upgradeBtn = textGroup.Find("UpgradeButton");
                if (upgradeBtn != null)
                {
                    // The upgrade button uses gold tints with a 2-unit orange outline, and its
                    // label is black for contrast on the gold fill.
                    StyleTacticalButton(upgradeBtn.gameObject, accentGold, new Color(1f, 0.88f, 0.35f, 1f), new Color(0.80f, 0.6f, 0.08f, 1f));
                    EnsureOutline(upgradeBtn, accentOrange, new Vector2(2f, -2f));
                    TextMeshProUGUI lbl = upgradeBtn.Find("Text")?.GetComponent<TextMeshProUGUI>();
                    if (lbl != null)
                    {
                        lbl.text = "DESBLOQUEAR VIP >>";
                        ApplyFont(lbl, 13, FontStyles.Bold, Color.black);
                        lbl.characterSpacing = 1.5f;
                    }
                }

                Transform skipBtn = textGroup.Find("SkipTiers");
                if (skipBtn != null)
                {
                    // Skip Tiers is styled as a secondary button: a neutral fill, a lighter slate
                    // hover and a cyan outline.
                    StyleTacticalButton(skipBtn.gameObject, panelCardDark, new Color(0.18f, 0.24f, 0.32f, 1f), panelCardInner);
                    EnsureOutline(skipBtn, accentCyan, new Vector2(1.5f, -1.5f));
                    TextMeshProUGUI lbl = skipBtn.Find("Text")?.GetComponent<TextMeshProUGUI>();
                    if (lbl != null)
                    {
                        lbl.text = "PULAR NÍVEIS [+1] >>";
                        ApplyFont(lbl, 11, FontStyles.Bold, textSilver);
                    }
                }
            }

            // Styling tier templates
            Transform template = content.Find("ScollRect/Content/PremiumPanel/BPItem [Template]");
            // Only the object at this exact path is styled. Other tier items under the scroll
            // content are not visited by this method.
            if (template != null)
            {
                StyleBPItem(template);
            }

            // Skip Tier Modal
            Transform skipWindow = content.Find("SkipTierWindow/Content");
            // The skip-tier modal is looked up through its Content child, and that is the object
            // that gets the background, outline and top bar.
            if (skipWindow != null)
            {
                Image swImg = skipWindow.GetComponent<Image>();
                if (swImg != null)
                {
                    swImg.color = bgObsidian;
                }
                EnsureOutline(skipWindow, accentOrange, new Vector2(2f, -2f));
                EnsureAccentLine(skipWindow, "SkipTierStripe", accentOrange, 3f, 0f);

                TextMeshProUGUI title = skipWindow.Find("Title")?.GetComponent<TextMeshProUGUI>();
                if (title != null)
                {
                    title.text = "<color=#FF6E0F>// PULAR NÍVEIS DO PASSE //</color>";
                    ApplyFont(title, 16, FontStyles.Bold, accentOrange);
                }

                Transform buyBtn = skipWindow.Find("Buttons/BuyButton");
                if (buyBtn != null)
                {
                    // The buy and close buttons in the modal reuse the shared orange set and the
                    // neutral set, so confirm and cancel look the same as on other screens.
                    StyleTacticalButton(buyBtn.gameObject, accentOrange, new Color(1f, 0.58f, 0.18f, 1f), new Color(0.80f, 0.35f, 0.03f, 1f));
                    TextMeshProUGUI lbl = buyBtn.GetComponentInChildren<TextMeshProUGUI>(true);
                    if (lbl != null)
                    {
                        lbl.text = "CONFIRMAR COMPRA >>";
                    }
                }

                Transform closeBtn = skipWindow.Find("Buttons/CloseButton");
                if (closeBtn != null)
                {
                    StyleTacticalButton(closeBtn.gameObject, panelCardInner, panelCardDark, bgObsidian);
                    TextMeshProUGUI lbl = closeBtn.GetComponentInChildren<TextMeshProUGUI>(true);
                    if (lbl != null)
                    {
                        lbl.text = "[ESC] CANCELAR";
                    }
                }
            }

            // No Funds & Claim Popups
            Transform noFunds = content.Find("NoFundsWindow/No Funds");
            if (noFunds != null)
            {
                Image nfImg = noFunds.GetComponent<Image>();
                if (nfImg != null)
                {
                    nfImg.color = bgObsidian;
                }
                EnsureOutline(noFunds, accentGold, new Vector2(2f, -2f));

                TextMeshProUGUI txt = noFunds.Find("Text (2)")?.GetComponent<TextMeshProUGUI>();
                if (txt != null)
                {
                    txt.text = "<color=#FF3B30>SALDO INSUFICIENTE</color>\nVocê precisa de moedas adicionais para esta requisição.";
                    ApplyFont(txt, 13, FontStyles.Normal, textSilver);
                }

                Transform buyCoinsBtn = noFunds.Find("Buy Coins Button");
                if (buyCoinsBtn != null)
                {
                    // The recharge button gets gold tints and a black 12-point label.
                    StyleTacticalButton(buyCoinsBtn.gameObject, accentGold, new Color(1f, 0.88f, 0.35f, 1f), new Color(0.80f, 0.6f, 0.08f, 1f));
                    TextMeshProUGUI lbl = buyCoinsBtn.GetComponentInChildren<TextMeshProUGUI>(true);
                    if (lbl != null)
                    {
                        lbl.text = "RECARREGAR MOEDAS >>";
                        ApplyFont(lbl, 12, FontStyles.Bold, Color.black);
                    }
                }
            }

            // The claim popup only gets its background and a green outline. Its children keep
            // their prefab styling.
            Transform claimPopup = content.Find("ClaimPopup");
            if (claimPopup != null)
            {
                Image cpImg = claimPopup.GetComponent<Image>();
                if (cpImg != null)
                {
                    cpImg.color = bgObsidian;
                }
                EnsureOutline(claimPopup, accentGreen, new Vector2(2f, -2f));
            }
        }

        /// <summary>
        /// One tier item is styled in three parts: the frame, the premium and free reward sections,
        /// and the level label. Each part is skipped when its child is missing.
        /// </summary>
        private void StyleBPItem(Transform tr)
        {
            Image tImg = tr.GetComponent<Image>();
            if (tImg != null)
            {
                tImg.color = panelCardDark;
            }
            EnsureOutline(tr, panelBorder, new Vector2(1f, -1f));

            Transform premium = tr.Find("Premium");
            if (premium != null)
            {
                Image pImg = premium.GetComponent<Image>();
                if (pImg != null)
                {
                    // The premium section is tinted gold at alpha 0.20, so the item art underneath
                    // stays visible through a faint gold wash.
                    pImg.color = new Color(accentGold.r, accentGold.g, accentGold.b, 0.20f);
                }
                EnsureOutline(premium, accentGold, new Vector2(1f, -1f));

                TextMeshProUGUI pName = premium.Find("Name")?.GetComponent<TextMeshProUGUI>();
                if (pName != null)
                {
                    pName.text = "[VIP ELITE]";
                    ApplyFont(pName, 10, FontStyles.Bold, accentGold);
                }
            }

            Transform free = tr.Find("Free");
            if (free != null)
            {
                TextMeshProUGUI fName = free.Find("Name")?.GetComponent<TextMeshProUGUI>();
                if (fName != null)
                {
                    fName.text = "[GRÁTIS]";
                    ApplyFont(fName, 10, FontStyles.Bold, accentCyan);
                }
            }

            Transform lvlLabel = tr.Find("Level Name Label");
            if (lvlLabel != null)
            {
                TextMeshProUGUI lName = lvlLabel.Find("Name")?.GetComponent<TextMeshProUGUI>();
                if (lName != null)
                {
                    ApplyFont(lName, 12, FontStyles.Bold, textSilver);
                }
            }
        }

        /// <summary>
        /// Applies tactical aero-dark styling to Checkout, Confirmation, and Coins Pack screens.
        /// </summary>
        public void StyleShopScreens()
        {
            // Checkout is styled as an overlay, a framed panel with its contents, and a cancel
            // button. Each piece is found on its own path under Checkout/Content.
            Transform checkout = transform.Find("Checkout");
            if (checkout != null)
            {
                Transform confOverlay = checkout.Find("Content/Overlay");
                if (confOverlay != null)
                {
                    Image cOvImg = confOverlay.GetComponent<Image>();
                    if (cOvImg != null)
                    {
                        // The overlay is a near-black at alpha 0.92, which dims the screen behind
                        // the checkout panel.
                        cOvImg.color = new Color(0.015f, 0.025f, 0.040f, 0.92f);
                    }
                }

                Transform checkoutFrame = checkout.Find("Content/Panel");
                if (checkoutFrame != null)
                {
                    Image frameImg = checkoutFrame.GetComponent<Image>();
                    if (frameImg != null)
                    {
                        frameImg.color = bgObsidian;
                    }
                    EnsureOutline(checkoutFrame, new Color(accentOrange.r, accentOrange.g, accentOrange.b, 0.75f), new Vector2(2f, -2f));
                    EnsureAccentLine(checkoutFrame, "CheckoutTopStripe", accentOrange, 3f, 0f);

                    // The header label sits directly on the Header object, not on a child, so
                    // GetComponent is used instead of a child search.
                    Transform header = checkoutFrame.Find("Purchase Info/Header");
                    if (header != null)
                    {
                        TextMeshProUGUI hdr = header.GetComponent<TextMeshProUGUI>();
                        if (hdr != null)
                        {
                            hdr.text = "<size=11><color=#FFC820>// ARSENAL STORE //</color></size>\n<size=17><color=#FFFFFF>CONFIRMAR REQUISIÇÃO</color></size>";
                            ApplyFont(hdr, 16, FontStyles.Bold, accentGold);
                        }
                    }

                    Transform leftPanelName = checkoutFrame.Find("Purchase Info/Left Panel/Name/Item Name Text");
                    if (leftPanelName != null)
                    {
                        TextMeshProUGUI iName = leftPanelName.GetComponent<TextMeshProUGUI>();
                        if (iName != null)
                        {
                            ApplyFont(iName, 18, FontStyles.Bold, Color.white);
                        }
                    }

                    Transform leftPanel = checkoutFrame.Find("Purchase Info/Left Panel");
                    if (leftPanel != null)
                    {
                        Image lpImg = leftPanel.GetComponent<Image>();
                        if (lpImg != null)
                        {
                            lpImg.color = panelCardDark;
                        }
                        EnsureOutline(leftPanel, panelBorder, new Vector2(1f, -1f));
                    }

                    // The confirm label is found through the fixed Buy (1)/Text path rather than
                    // the first text in the children.
                    Transform buyBtn = checkoutFrame.Find("Purchase Info/Coin Prices/Buy Button");
                    if (buyBtn != null)
                    {
                        StyleTacticalButton(buyBtn.gameObject, accentOrange, new Color(1f, 0.58f, 0.18f, 1f), new Color(0.80f, 0.35f, 0.03f, 1f));
                        TextMeshProUGUI lbl = buyBtn.Find("Buy (1)/Text")?.GetComponent<TextMeshProUGUI>();
                        if (lbl != null)
                        {
                            lbl.text = "CONFIRMAR COMPRA >>";
                        }
                    }

                    Transform buyCoinsBtn = checkoutFrame.Find("No Funds/Buy Coins Button");
                    if (buyCoinsBtn != null)
                    {
                        // This recharge button's hover and press golds differ slightly from the
                        // Battle Pass version (0.40 and 0.10 blue channels instead of 0.35 and
                        // 0.08).
                        StyleTacticalButton(buyCoinsBtn.gameObject, accentGold, new Color(1f, 0.88f, 0.40f, 1f), new Color(0.80f, 0.6f, 0.10f, 1f));
                        TextMeshProUGUI lbl = buyCoinsBtn.GetComponentInChildren<TextMeshProUGUI>(true);
                        if (lbl != null)
                        {
                            lbl.text = "RECARREGAR MOEDAS >>";
                        }
                    }
                }

                Transform cancel = checkout.Find("Content/Cancel");
                if (cancel != null)
                {
                    StyleTacticalButton(cancel.gameObject, panelCardInner, panelCardDark, bgObsidian);
                    TextMeshProUGUI lbl = cancel.GetComponentInChildren<TextMeshProUGUI>(true);
                    if (lbl != null)
                    {
                        lbl.text = "[ESC] CANCELAR";
                        ApplyFont(lbl, 11, FontStyles.Bold, textSilver);
                    }
                }
            }

            // The post-purchase window uses green throughout: outline, a 3.5-unit top bar and the
            // continue button.
            Transform afterPurchase = transform.Find("After Purchase/Content");
            if (afterPurchase != null)
            {
                Image apImg = afterPurchase.GetComponent<Image>();
                if (apImg != null)
                {
                    apImg.color = bgObsidian;
                }
                EnsureOutline(afterPurchase, accentGreen, new Vector2(2f, -2f));
                EnsureAccentLine(afterPurchase, "VictoryStripe", accentGreen, 3.5f, 0f);

                Transform trHeader = afterPurchase.Find("Header");
                if (trHeader != null)
                {
                    TextMeshProUGUI txt = trHeader.GetComponent<TextMeshProUGUI>();
                    if (txt != null)
                    {
                        txt.text = "<size=13><color=#0FE173>// OPERAÇÃO CONCLUÍDA //</color></size>\n<size=20><color=#FFFFFF>ITEM DESBLOQUEADO!</color></size>";
                        ApplyFont(txt, 18, FontStyles.Bold, accentGreen);
                    }
                }

                Transform contBtn = afterPurchase.Find("Continue Button");
                if (contBtn != null)
                {
                    StyleTacticalButton(contBtn.gameObject, accentGreen, new Color(0.15f, 0.95f, 0.55f, 1f), new Color(0.04f, 0.65f, 0.30f, 1f));
                    TextMeshProUGUI lbl = contBtn.GetComponentInChildren<TextMeshProUGUI>(true);
                    if (lbl != null)
                    {
                        lbl.text = "CONTINUAR >>";
                        ApplyFont(lbl, 12, FontStyles.Bold, Color.black);
                    }
                }
            }

            Transform coinsPack = transform.Find("Coins Pack Window/Content/Panel");
            if (coinsPack != null)
            {
                Image cpImg = coinsPack.GetComponent<Image>();
                if (cpImg != null)
                {
                    cpImg.color = bgObsidian;
                }
                EnsureOutline(coinsPack, accentGold, new Vector2(2f, -2f));
                EnsureAccentLine(coinsPack, "CoinPackStripe", accentGold, 3f, 0f);

                // This path is relative to Coins Pack Window/Content/Panel, so the full path is
                // Coins Pack Window/Content/Panel/Panel/Coin Pack.
                Transform pack = coinsPack.Find("Panel/Coin Pack");
                if (pack != null)
                {
                    Image packImg = pack.GetComponent<Image>();
                    if (packImg != null)
                    {
                        packImg.color = panelCardDark;
                    }
                    EnsureOutline(pack, panelBorder, new Vector2(1f, -1f));

                    TextMeshProUGUI bonus = pack.Find("BonusText")?.GetComponent<TextMeshProUGUI>();
                    if (bonus != null)
                    {
                        // The bonus text is fixed and replaces whatever the prefab or other code
                        // put there.
                        bonus.text = "+25% BÔNUS GRÁTIS";
                        ApplyFont(bonus, 12, FontStyles.Bold, accentOrange);
                    }

                    Transform buyBtn = pack.Find("Buy Button");
                    if (buyBtn != null)
                    {
                        StyleTacticalButton(buyBtn.gameObject, accentGold, new Color(1f, 0.88f, 0.35f, 1f), new Color(0.75f, 0.55f, 0.10f, 1f));
                        TextMeshProUGUI lbl = buyBtn.GetComponentInChildren<TextMeshProUGUI>(true);
                        if (lbl != null)
                        {
                            lbl.text = "ADQUIRIR >>";
                            ApplyFont(lbl, 11, FontStyles.Bold, Color.black);
                        }
                    }
                }

                // The close button only gets neutral tints. Its label is not touched.
                Transform closeBtn = coinsPack.Find("Close Button");
                if (closeBtn != null)
                {
                    StyleTacticalButton(closeBtn.gameObject, panelCardInner, panelCardDark, bgObsidian);
                }
            }

            // The bottom notification is only styled when one of the three shop windows above
            // triggered StyleShopScreens.
            Transform bottom = transform.Find("Bottom Notification/Content/Image");
            if (bottom != null)
            {
                Image nImg = bottom.GetComponent<Image>();
                if (nImg != null)
                {
                    nImg.color = new Color(0.05f, 0.07f, 0.10f, 0.95f);
                }
                EnsureOutline(bottom, accentCyan, new Vector2(1.5f, -1.5f));
                TextMeshProUGUI txt = bottom.Find("Text")?.GetComponent<TextMeshProUGUI>();
                if (txt != null)
                {
                    ApplyFont(txt, 12, FontStyles.Bold, Color.white);
                }
            }
        }

        /// <summary>
        /// This is the single place where text gets the theme font. A null text is ignored, and the
        /// size, style and colour are always written.
        /// </summary>
        private void ApplyFont(TextMeshProUGUI tmp, float size, FontStyles style, Color color)
        {
            if (tmp == null)
            {
                return;
            }

            // The font is swapped only when a theme font was assigned or found. Otherwise the text
            // keeps its current font.
            if (tacticalFont != null)
            {
                tmp.font = tacticalFont;
            }

            tmp.fontSize = size;
            tmp.fontStyle = style;
            // This sets the base vertex colour. Colour tags inside the text still override it for
            // their spans.
            tmp.color = color;
        }

        /// <summary>
        /// Static so any script can style a button without having this component. Colours go to
        /// the Button's tint block; the Image it tints is left white, as the tint multiplies it.
        /// </summary>
        public static void StyleTacticalButton(GameObject go, Color normal, Color hover, Color press)
        {
            // A null object is ignored. An object without a Button only gets its Image colour set.
            if (go == null)
            {
                return;
            }
            Image img = go.GetComponent<Image>();
            if (img != null)
            {
                img.color = normal;
            }

            Button btn = go.GetComponent<Button>();
            if (btn != null)
            {
                // The transition is forced to colour tint, since the colour block below has no
                // visible effect under sprite-swap or animation transitions.
                btn.transition = Selectable.Transition.ColorTint;
                ColorBlock cb = btn.colors;
                cb.normalColor = normal;
                cb.highlightedColor = hover;
                cb.pressedColor = press;
                // The selected colour equals the normal one, so a button keeps its resting colour
                // after a click leaves it selected.
                cb.selectedColor = normal;
                // The disabled state keeps the normal hue at alpha 0.4. For accentOrange (1, 0.44,
                // 0.05) it becomes (1, 0.44, 0.05, 0.4).
                cb.disabledColor = new Color(normal.r, normal.g, normal.b, 0.4f);
                cb.colorMultiplier = 1f;
                // A colour multiplier of 1 leaves the tints as given, and they cross-fade over
                // 0.08 seconds.
                cb.fadeDuration = 0.08f;
                // ColorBlock is a struct, so the modified copy must be assigned back to the button
                // to take effect.
                btn.colors = cb;
                // The tint multiplies the graphic's own colour, so the image is reset to white
                // when it is the tint target. An orange normal tint then renders as pure orange
                // rather than orange multiplied by orange.
                if (img != null && btn.targetGraphic == img) img.color = Color.white;
            }
        }

        public static void EnsureOutline(Transform tr, Color color, Vector2 dist)
        {
            if (tr == null)
            {
                return;
            }
            // An existing Outline is reused, so calling this on every apply updates one outline
            // rather than adding another each time.
            Outline outline = tr.GetComponent<Outline>();
            if (outline == null)
            {
                outline = tr.gameObject.AddComponent<Outline>();
            }
            outline.effectColor = color;
            outline.effectDistance = dist;
            // With useGraphicAlpha off, the outline keeps its own alpha even on translucent
            // panels. A 0.75-alpha border stays at 0.75 on a 0.88-alpha panel.
            outline.useGraphicAlpha = false;
        }

        public static void EnsureAccentLine(Transform parent, string name, Color color, float height = 2.5f, float yOffset = 0f)
        {
            if (parent == null)
            {
                return;
            }
            // The bar is looked up by name among the parent's direct children. A match is reused,
            // otherwise a new object with a RectTransform and an Image is created.
            Transform existing = parent.Find(name);
            GameObject go = (existing != null) ? existing.gameObject : new GameObject(name, typeof(RectTransform), typeof(Image));
            // With worldPositionStays set to false, the layout values below are read in the
            // parent's local space.
            go.transform.SetParent(parent, false);

            RectTransform rt = go.GetComponent<RectTransform>();
            // Both anchors sit on the top edge, spanning it from left to right, and the pivot is
            // top-centre, so the bar hangs down from the parent's top edge.
            rt.anchorMin = new Vector2(0f, 1f);
            rt.anchorMax = new Vector2(1f, 1f);
            rt.pivot = new Vector2(0.5f, 1f);
            rt.anchoredPosition = new Vector2(0f, yOffset);
            // An x of 0 in sizeDelta makes the width equal to the parent's width. The y value is
            // the bar's height, so a height of 3 gives a bar 3 units tall from the top edge down,
            // and a positive yOffset would lift it above the edge.
            rt.sizeDelta = new Vector2(0f, height);

            Image img = go.GetComponent<Image>();
            img.color = color;
            // Raycasts are turned off so the bar never blocks clicks meant for the content
            // underneath.
            img.raycastTarget = false;
        }
    }
}
