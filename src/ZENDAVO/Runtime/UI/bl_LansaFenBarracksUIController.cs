/*
 * Builds and restyles the barracks menu hierarchy, both in the editor and at play time.
 * FindReferences first locates the sidebar and window roots under this object. Each Setup method
 * then looks up named children such as backdrops, outlines, accent bars and texts, creates any
 * that are missing, and applies the shared palette. Because lookup comes before creation, running
 * Bootstrap again reuses existing objects. SetupSidebar records the tabs in _tabs, and UpdateUI
 * polls bl_BarracksWindow.CurrentWindow to restyle the active window and recolor those tabs.
 * Ranked data from the static events on bl_LansaFenRankedManager feeds the profile rank box and
 * the match history table.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace ZENDAVO.Runtime.UI
{
    /// <summary>
    /// ExecuteAlways makes Awake, OnEnable, Start and Update run in edit mode too, so the generated
    /// styling shows in the editor. RequireComponent guarantees that the GetComponent call in
    /// FindReferences finds a bl_BarracksWindow on the same object.
    /// </summary>
    [ExecuteAlways]
    [RequireComponent(typeof(bl_BarracksWindow))]
    public class bl_LansaFenBarracksUIController : MonoBehaviour
    {
        // ─────────────────────────  LANSAFEN BARRACKS TACTICAL OVERHAUL  ─────────────────────────

        [Header("Tactical Palette")]
        public Color bgObsidian   = new Color(0.028f, 0.038f, 0.055f, 0.95f);
        /// <summary>
        /// Fill for idle tabs and most cards. It is also the normal color in every tab's Button
        /// ColorBlock, so the button tint and the Image color agree.
        /// </summary>
        public Color cardDark     = new Color(0.055f, 0.075f, 0.115f, 0.94f);
        /// <summary>
        /// Fill that UpdateUI gives the active tab. BuildTab also uses it as the Button disabled
        /// color, which matches UpdateUI treating a non-interactable tab button as the active one.
        /// </summary>
        public Color cardActive   = new Color(0.185f, 0.110f, 0.048f, 0.96f);
        /// <summary>
        /// Outline color for chamfer strokes, idle tab borders and the divider. UpdateUI swaps a
        /// tab's border to borderActive while that tab is selected.
        /// </summary>
        public Color borderDefault= new Color(0.16f, 0.22f, 0.32f, 0.80f);
        public Color borderActive = new Color(1f, 0.44f, 0.05f, 0.90f);
        /// <summary>
        /// Main accent for header lines, the tab indicator bar, the active tab icon, the XP and
        /// rank progress fills, and the module box titles.
        /// </summary>
        public Color accentOrange = new Color(1f, 0.44f, 0.05f, 1f);
        /// <summary>
        /// Gold for the ranking podium's first place, score texts and the rank box fallback; it
        /// also colors a match row that counts as neither a win nor a loss.
        /// </summary>
        public Color accentGold   = new Color(1f, 0.76f, 0.12f, 1f);
        public Color accentCyan   = new Color(0.0f, 0.88f, 1.0f, 1f);
        public Color textSilver   = new Color(0.88f, 0.92f, 0.96f, 0.98f);
        public Color textMuted    = new Color(0.48f, 0.55f, 0.65f, 0.85f);
        public Color sidebarBg    = new Color(0.035f, 0.048f, 0.072f, 0.93f);
        /// <summary>
        /// colorWin tints win rows and ranking kill counts; colorLoss tints loss rows and ranking
        /// death counts.
        /// </summary>
        public Color colorWin     = new Color(0.31f, 0.78f, 0.47f, 1f);
        public Color colorLoss    = new Color(0.88f, 0.32f, 0.32f, 1f);

        /// <summary>
        /// FindReferences fills these fields only while they are null, so values assigned in the
        /// inspector take priority over the hierarchy path lookups.
        /// </summary>
        [Header("References — auto-wired")]
        public bl_BarracksWindow barracksWindow;
        public RectTransform sidebarContainer;
        public TextMeshProUGUI windowTitleText;

        // Window roots
        public RectTransform windowsContainer;
        /// <summary>
        /// Window roots are found under windowsContainer by child name. SetupMatchHistory reassigns
        /// historyRoot every time, creating the MatchHistory window when it is absent.
        /// </summary>
        public RectTransform profileRoot;
        public RectTransform progressRoot;
        public RectTransform historyRoot;
        public RectTransform rankingRoot;
        public RectTransform clanRoot;
        public RectTransform emblemRoot;
        public RectTransform callingCardRoot;

        /// <summary>
        /// Every use of these assets checks for null. A null tacticalFont keeps each text's current
        /// font. A null chamfer sprite leaves an Image's sprite and type unchanged. A null icon
        /// skips the TabIcon child.
        /// </summary>
        [Header("Assets — auto-loaded")]
        public TMP_FontAsset tacticalFont;
        public Sprite chamferSprite;
        public Sprite chamferStroke;
        public Sprite iconProfile;
        public Sprite iconEmblem;
        public Sprite iconCard;
        public Sprite iconClan;
        public Sprite iconProgress;
        public Sprite iconRanking;
        public Sprite iconHistory;

        // Runtime state
        struct TabData
        {
            /// <summary>
            /// Per-tab handles captured by BuildTab, so UpdateUI can recolor tabs without searching
            /// the hierarchy on every poll. Any handle may be null when the matching child or
            /// component is missing, and UpdateUI checks each one before use.
            /// </summary>
            public Button button;
            public Image background;
            public Image border;
            public Image iconImage;
            public GameObject indicator;
            public TextMeshProUGUI label;
            /// <summary>
            /// Rich-text title written to windowTitleText whenever this tab counts as active.
            /// </summary>
            public string breadcrumb;
            public string windowKey;
        }
        /// <summary>
        /// SetupSidebar clears and refills this list, so its order follows the BuildTab calls. It
        /// holds seven entries when every button exists or can be cloned.
        /// </summary>
        readonly System.Collections.Generic.List<TabData> _tabs = new System.Collections.Generic.List<TabData>();
        /// <summary>
        /// A sentinel that no real window index can equal, so the first non-forced UpdateUI takes
        /// the full restyling path.
        /// </summary>
        int _lastActive = -999;
        /// <summary>
        /// Accumulates time between polls. Update resets it once it reaches POLL_INTERVAL.
        /// </summary>
        float _pollTimer;
        /// <summary>
        /// 0.12 s gives roughly eight checks of the current window per second.
        /// </summary>
        const float POLL_INTERVAL = 0.12f;

        // ───────────────────────────────────────────────────────────────────────

        void Awake() { Bootstrap(); }
        /// <summary>
        /// Bootstrap runs here as well as in Awake. Since the setup steps look children up by name
        /// first, this second pass restyles the same objects instead of adding copies. Subscribing
        /// here and unsubscribing in OnDisable keeps a disabled controller off the static ranked
        /// events.
        /// </summary>
        void OnEnable() 
        { 
            Bootstrap(); 
            SubscribeRankedEvents();
            UpdateUI(true); 
        }
        /// <summary>
        /// Pairs with SubscribeRankedEvents. Without it, the static events would keep calling into
        /// a disabled or destroyed controller.
        /// </summary>
        void OnDisable()
        {
            UnsubscribeRankedEvents();
        }

        /// <summary>
        /// HookTabButtons reads _tabs, which SetupSidebar filled during Bootstrap in Awake and
        /// OnEnable. Start runs after both, so every tab exists by the time listeners are attached.
        /// </summary>
        void Start() { HookTabButtons(); UpdateUI(true); }

        /// <summary>
        /// Polls rather than reacting to events, because the active window changes inside
        /// bl_BarracksWindow and nothing here is notified of it.
        /// </summary>
        void Update()
        {
            // In play mode, unscaled time keeps polling even when timeScale is 0. In edit mode a
            // fixed 1/60 s is added per call. At 60 calls a second the threshold is crossed on the
            // 8th call, since 8 × 0.0167 ≈ 0.133 ≥ 0.12.
            _pollTimer += Application.isPlaying ? Time.unscaledDeltaTime : 0.016666668f;
            if (_pollTimer >= POLL_INTERVAL)
            {
                // The timer resets to zero rather than subtracting the interval, so any overshoot
                // is dropped and polls never bunch up after a long frame.
                _pollTimer = 0f;
                UpdateUI(false);
            }
        }

        /// <summary>
        /// The events are static, so the manager holds a reference to this instance until the
        /// matching unsubscribe runs.
        /// </summary>
        void SubscribeRankedEvents()
        {
            ZENDAVO.Runtime.Ranked.bl_LansaFenRankedManager.OnRankedDataReceived += OnRankedDataUpdated;
            ZENDAVO.Runtime.Ranked.bl_LansaFenRankedManager.OnRankedMatchSynced += OnRankedMatchSynced;
        }
        void UnsubscribeRankedEvents()
        {
            ZENDAVO.Runtime.Ranked.bl_LansaFenRankedManager.OnRankedDataReceived -= OnRankedDataUpdated;
            ZENDAVO.Runtime.Ranked.bl_LansaFenRankedManager.OnRankedMatchSynced -= OnRankedMatchSynced;
        }
        /// <summary>
        /// Pushed data refreshes both views: the rank box on the profile and the summary bar plus
        /// rows of the history table.
        /// </summary>
        void OnRankedDataUpdated(ZENDAVO.Runtime.Ranked.LansaFenPlayerRankedData data)
        {
            UpdateRankedDossierUI(data);
            PopulateMatchHistory(data);
        }
        /// <summary>
        /// The sync response itself is not read. The handler re-reads CurrentRanked from the
        /// manager singleton and does nothing when the singleton or its data is null, so no
        /// fallback profile is shown here.
        /// </summary>
        void OnRankedMatchSynced(ZENDAVO.Runtime.Ranked.LansaFenRankedSyncResponse res)
        {
            var data = ZENDAVO.Runtime.Ranked.bl_LansaFenRankedManager.Instance?.CurrentRanked;
            if (data != null)
            {
                UpdateRankedDossierUI(data);
                PopulateMatchHistory(data);
            }
        }

        // ─────────────────────────  BOOTSTRAP  ─────────────────────────
        // Full auto-wiring. No inspector drags required.

        public void Bootstrap()
        {
            // FindReferences must come first, because every Setup method returns early on a null
            // root. SetupMatchHistory must precede SetupSidebar, because RegisterHistoryMenuWindow
            // at the end of SetupSidebar needs historyRoot, which SetupMatchHistory may have just
            // created.
            FindReferences();
            LoadAssets();
            SetupBackdrop();
            SetupMatchHistory();
            SetupSidebar();
            SetupProfileDossier();
            SetupProgressHub();
            SetupRankingWindow();
            SetupClanWindow();
            SetupEmblemsWindow();
            SetupCallingCardsWindow();
        }

        /// <summary>
        /// Each lookup runs only while its field is null. transform.Find paths are relative to this
        /// object, and a path containing '/' walks nested children. A missing child leaves the
        /// field null, which the later Setup methods treat as a reason to skip.
        /// </summary>
        public void FindReferences()
        {
            // RequireComponent ensures a bl_BarracksWindow exists on this object, so this lookup
            // succeeds.
            if (barracksWindow == null) barracksWindow = GetComponent<bl_BarracksWindow>();

            if (sidebarContainer == null)
            {
                Transform buttons = transform.Find("Buttons");
                // The 'as' cast gives null for a plain Transform, so a non-UI child named Buttons
                // leaves the field null.
                if (buttons != null) sidebarContainer = buttons as RectTransform;
            }

            if (windowTitleText == null)
            {
                Transform title = transform.Find("Buttons/Title/Title Text");
                if (title != null) windowTitleText = title.GetComponent<TextMeshProUGUI>();
            }

            if (windowsContainer == null)
            {
                Transform windows = transform.Find("Windows");
                if (windows != null) windowsContainer = windows as RectTransform;
            }

            // Local helper that returns null when there is no windows container, so every window
            // root stays null in that case.
            RectTransform FindWindowRoot(string windowName)
            {
                if (windowsContainer == null) return null;
                return windowsContainer.Find(windowName) as RectTransform;
            }

            // Hierarchy names differ from the field names: "Identity" feeds profileRoot and
            // "Avatars" feeds emblemRoot.
            if (profileRoot == null) profileRoot = FindWindowRoot("Identity");
            if (progressRoot == null) progressRoot = FindWindowRoot("Progress");
            if (historyRoot == null) historyRoot = FindWindowRoot("MatchHistory");
            if (rankingRoot == null) rankingRoot = FindWindowRoot("Ranking");
            if (clanRoot == null) clanRoot = FindWindowRoot("Clan");
            if (emblemRoot == null) emblemRoot = FindWindowRoot("Avatars");
            if (callingCardRoot == null) callingCardRoot = FindWindowRoot("Calling Cards");
        }

        public void LoadAssets()
        {
        }

        /// <summary>
        /// Creates a full-size panel under this object, plus a thin accent line pinned to its top
        /// edge. raycastTarget is off so the panel never intercepts clicks meant for the controls
        /// above it.
        /// </summary>
        public void SetupBackdrop()
        {
            var backdrop = EnsureChild<Image>(transform, "LansaFen_Barracks_Backdrop");
            if (backdrop != null)
            {
                backdrop.color = bgObsidian;
                backdrop.raycastTarget = false;
                SetFullStretch(backdrop.rectTransform);

                // Anchors span the full top edge with a top pivot. Zero width in sizeDelta means
                // the line is exactly as wide as the backdrop, and it is 2.5 units tall.
                var horizonLine = EnsureChild<Image>(backdrop.transform, "TacticalHorizonLine");
                if (horizonLine != null)
                {
                    horizonLine.color = accentOrange;
                    horizonLine.raycastTarget = false;
                    var r = horizonLine.rectTransform;
                    r.anchorMin = new Vector2(0f, 1f);
                    r.anchorMax = new Vector2(1f, 1f);
                    r.pivot = new Vector2(0.5f, 1f);
                    r.anchoredPosition = Vector2.zero;
                    r.sizeDelta = new Vector2(0f, 2.5f);
                }
            }

            // UI renders siblings in order, so moving the backdrop first draws it behind the
            // sidebar and windows. It is re-found by name and moved on every Bootstrap, so it
            // returns to the back even if other children were reordered.
            Transform backdropTr = transform.Find("LansaFen_Barracks_Backdrop");
            if (backdropTr != null) backdropTr.SetAsFirstSibling();
        }

        // ───────────────  MATCH LADDER / HISTORY BOARD (DYNAMIC TABLE)  ───────────────
        public void SetupMatchHistory()
        {
            // The only window root this controller will create from nothing. All other window
            // setups return when their root is missing.
            if (windowsContainer == null) return;

            Transform historyTr = windowsContainer.Find("MatchHistory");
            if (historyTr == null)
            {
                // The new window is created with a RectTransform and parented without keeping
                // world position, so it picks up the container's layout space.
                GameObject goHist = new GameObject("MatchHistory", typeof(RectTransform));
                goHist.transform.SetParent(windowsContainer, false);
                historyTr = goHist.transform;
            }

            // Overwrites any inspector value with the child actually found or created, so later
            // calls all target the same object.
            historyRoot = historyTr as RectTransform;
            SetFullStretch(historyRoot);

            // 1. Cinematic Backdrop Plate
            var backdrop = EnsureChild<Image>(historyRoot, "History_Tactical_Backdrop");
            // Backdrop and header line copy the layout from SetupBackdrop. SetAsFirstSibling keeps
            // them behind the heading, summary, headers and scroll view.
            if (backdrop != null)
            {
                backdrop.color = bgObsidian;
                backdrop.raycastTarget = false;
                SetFullStretch(backdrop.rectTransform);
                backdrop.transform.SetAsFirstSibling();

                var topBorder = EnsureChild<Image>(backdrop.transform, "HeaderLine");
                if (topBorder != null)
                {
                    topBorder.color = accentOrange;
                    topBorder.raycastTarget = false;
                    var r = topBorder.rectTransform;
                    r.anchorMin = new Vector2(0f, 1f);
                    r.anchorMax = new Vector2(1f, 1f);
                    r.pivot = new Vector2(0.5f, 1f);
                    r.anchoredPosition = Vector2.zero;
                    r.sizeDelta = new Vector2(0f, 2.5f);
                }
            }

            // 2. Tactical Heading
            var headerTitle = EnsureChildTMP(historyRoot, "HistoryHeaderTitle");
            if (headerTitle != null)
            {
                // TextMeshPro rich text: an orange tagged prefix followed by a smaller white
                // subtitle.
                headerTitle.text = "<color=#FF700D>// REGISTRO DE COMBATE //</color>  <size=12><color=#FFFFFF>HISTÓRICO DE PARTIDAS RANQUEADAS</color></size>";
                headerTitle.font = tacticalFont ?? headerTitle.font;
                headerTitle.fontSize = 11f;
                headerTitle.fontStyle = FontStyles.Bold;
                headerTitle.characterSpacing = 1.5f;
                var hrt = headerTitle.rectTransform;
                hrt.anchorMin = new Vector2(0f, 1f); hrt.anchorMax = new Vector2(1f, 1f); hrt.pivot = new Vector2(0f, 1f);
                // Stretched across the top edge with a top-left pivot: 16 units in from the left
                // and 10 down.
                hrt.anchoredPosition = new Vector2(16f, -10f);
                // An x value of -32 with stretched anchors insets 16 units on both sides. The
                // 22-unit height puts the heading between y -10 and -32.
                hrt.sizeDelta = new Vector2(-32f, 22f);
            }

            // 3. Summary Performance Plate
            SetupHistorySummaryBar();

            // 4. Table Headers Strip
            SetupHistoryTableHeaders();

            // 5. Scroll View Viewport
            SetupHistoryScrollView();

            // 6. Populate Mock/Real matches
            PopulateMatchHistory(GetRankedDataFallback());
        }

        /// <summary>
        /// Creates or restyles the stats plate under the heading. PopulateMatchHistory later fills
        /// its SummaryText child with the figures.
        /// </summary>
        void SetupHistorySummaryBar()
        {
            if (historyRoot == null) return;

            var summaryPlate = EnsureChild<Image>(historyRoot, "History_Summary_Bar");
            if (summaryPlate != null)
            {
                if (chamferSprite != null) { summaryPlate.sprite = chamferSprite; summaryPlate.type = Image.Type.Sliced; }
                summaryPlate.color = cardDark;
                summaryPlate.raycastTarget = false;
                var r = summaryPlate.rectTransform;
                r.anchorMin = new Vector2(0f, 1f); r.anchorMax = new Vector2(1f, 1f); r.pivot = new Vector2(0.5f, 1f);
                // The plate starts at y -38, just under the heading's bottom at -32. Its height of
                // 52 puts the bottom at -90.
                r.anchoredPosition = new Vector2(0f, -38f);
                r.sizeDelta = new Vector2(-32f, 52f);

                var border = EnsureChild<Image>(summaryPlate.transform, "Outline");
                if (border != null)
                {
                    if (chamferStroke != null) { border.sprite = chamferStroke; border.type = Image.Type.Sliced; }
                    border.color = borderDefault;
                    border.raycastTarget = false;
                    SetFullStretch(border.rectTransform);
                }

                var text = EnsureChildTMP(summaryPlate.transform, "SummaryText");
                if (text != null)
                {
                    text.font = tacticalFont ?? text.font;
                    text.fontSize = 11f;
                    text.alignment = TextAlignmentOptions.Midline;
                    text.characterSpacing = 1.2f;
                    // Text fills the plate minus 16 units at left and right, centered vertically
                    // by the Midline alignment.
                    SetFullStretch(text.rectTransform, new Vector2(16f, 0f), new Vector2(-16f, 0f));
                }
            }
        }

        /// <summary>
        /// Builds the column header strip. Its x offsets and widths match the ones CreateMatchRow
        /// uses for the row texts, so labels sit over their columns.
        /// </summary>
        void SetupHistoryTableHeaders()
        {
            if (historyRoot == null) return;

            var headerStrip = EnsureChild<Image>(historyRoot, "Table_Header_Strip");
            if (headerStrip != null)
            {
                headerStrip.color = new Color(0.04f, 0.055f, 0.08f, 0.95f);
                headerStrip.raycastTarget = false;
                var r = headerStrip.rectTransform;
                r.anchorMin = new Vector2(0f, 1f); r.anchorMax = new Vector2(1f, 1f); r.pivot = new Vector2(0.5f, 1f);
                // Starts at y -96, six units under the summary plate's bottom at -90. At 26 units
                // tall it ends at -122.
                r.anchoredPosition = new Vector2(0f, -96f);
                r.sizeDelta = new Vector2(-32f, 26f);

                // Each tuple gives label, x offset, width and alignment. A non-negative x is
                // measured from the strip's left edge. The single negative entry is measured from
                // the right edge, matching the date column in each row.
                var columnHeaders = new (string text, float x, float w, TextAlignmentOptions align)[]
                {
                    ("RESULTADO", 16f, 90f, TextAlignmentOptions.MidlineLeft),
                    ("VARIAÇÃO RP", 115f, 85f, TextAlignmentOptions.MidlineLeft),
                    ("RP TOTAL", 210f, 90f, TextAlignmentOptions.MidlineLeft),
                    ("ABATES / MORTES", 310f, 140f, TextAlignmentOptions.MidlineLeft),
                    ("MODO & MAPA", 460f, 150f, TextAlignmentOptions.MidlineLeft),
                    ("DATA DA PARTIDA", -16f, 120f, TextAlignmentOptions.MidlineRight)
                };

                foreach (var ch in columnHeaders)
                {
                    // The child name is derived from the header text, so renaming a header leaves
                    // its old child behind as an orphan. A '/' would make Find read a path and never
                    // find the child again, so it is replaced too.
                    string childId = "Hdr_" + ch.text.Replace(" ", "_").Replace("/", "-");
                    // EnsureChildTMP reuses the child on later runs, so repeated setup rewrites
                    // the same header objects.
                    var textObj = EnsureChildTMP(headerStrip.transform, childId);
                    if (textObj != null)
                    {
                        textObj.text = $"<color=#6A7E97>{ch.text}</color>";
                        textObj.font = tacticalFont ?? textObj.font;
                        textObj.fontSize = 9f;
                        textObj.fontStyle = FontStyles.Bold;
                        textObj.characterSpacing = 1.2f;
                        textObj.alignment = ch.align;
                        var tr = textObj.rectTransform;
                        // Left columns anchor to the left edge with a left pivot. For example "RP
                        // TOTAL" spans x 210 to 300, and its row column in CreateMatchRow uses the
                        // same range.
                        if (ch.x >= 0f)
                        {
                            tr.anchorMin = new Vector2(0f, 0f); tr.anchorMax = new Vector2(0f, 1f); tr.pivot = new Vector2(0f, 0.5f);
                            tr.anchoredPosition = new Vector2(ch.x, 0f);
                            tr.sizeDelta = new Vector2(ch.w, 0f);
                        }
                        else
                        {
                            // Right-anchored with a right pivot, so x -16 puts the label's right
                            // edge 16 units inside the strip. It is 120 units wide, like the
                            // DateText in each row.
                            tr.anchorMin = new Vector2(1f, 0f); tr.anchorMax = new Vector2(1f, 1f); tr.pivot = new Vector2(1f, 0.5f);
                            tr.anchoredPosition = new Vector2(ch.x, 0f);
                            tr.sizeDelta = new Vector2(ch.w, 0f);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the chain Matches_Scroll_View → Viewport → Content, each part found by name or
        /// created. PopulateMatchHistory relies on exactly this path to find where to place rows.
        /// </summary>
        void SetupHistoryScrollView()
        {
            if (historyRoot == null) return;

            // Only a direct child with this exact name is reused. Otherwise a new object with a
            // ScrollRect is created.
            Transform scrollObj = historyRoot.Find("Matches_Scroll_View");
            if (scrollObj == null)
            {
                GameObject goScroll = new GameObject("Matches_Scroll_View", typeof(RectTransform), typeof(ScrollRect));
                goScroll.transform.SetParent(historyRoot, false);
                scrollObj = goScroll.transform;
            }

            var rtScroll = scrollObj as RectTransform;
            rtScroll.anchorMin = new Vector2(0f, 0f);
            rtScroll.anchorMax = new Vector2(1f, 1f);
            rtScroll.pivot = new Vector2(0.5f, 0.5f);
            rtScroll.offsetMin = new Vector2(16f, 14f);
            // The top offset of -126 starts the list 4 units under the header strip's bottom at
            // -122. The bottom sits 14 units above the window edge, and the sides have 16-unit
            // insets like the other blocks.
            rtScroll.offsetMax = new Vector2(-16f, -126f);

            ScrollRect sr = scrollObj.GetComponent<ScrollRect>();
            // Vertical scrolling only, since the rows have a fixed column layout.
            sr.horizontal = false;
            sr.vertical = true;

            // Viewport
            Transform viewport = scrollObj.Find("Viewport");
            if (viewport == null)
            {
                // RectMask2D clips rows to the viewport rectangle without needing a stencil mask
                // image.
                GameObject vpObj = new GameObject("Viewport", typeof(RectTransform), typeof(RectMask2D));
                vpObj.transform.SetParent(scrollObj, false);
                viewport = vpObj.transform;
            }
            SetFullStretch(viewport as RectTransform);
            // Assigning the viewport lets the ScrollRect measure how far the content overflows it.
            sr.viewport = viewport as RectTransform;

            // Content
            Transform content = viewport.Find("Content");
            if (content == null)
            {
                // The new Content object carries a layout group and a size fitter, so row
                // positions and total height are computed by the layout system.
                GameObject ctGo = new GameObject("Content", typeof(RectTransform), typeof(VerticalLayoutGroup), typeof(ContentSizeFitter));
                ctGo.transform.SetParent(viewport, false);
                content = ctGo.transform;
            }
            RectTransform ctRt = content as RectTransform;
            // Anchored to the top with a top pivot, so the content grows downward as rows are
            // added, and scrolling starts at the first row.
            ctRt.anchorMin = new Vector2(0f, 1f);
            ctRt.anchorMax = new Vector2(1f, 1f);
            ctRt.pivot = new Vector2(0f, 1f);
            ctRt.anchoredPosition = Vector2.zero;
            ctRt.sizeDelta = new Vector2(0f, 0f);

            VerticalLayoutGroup vlg = content.GetComponent<VerticalLayoutGroup>();
            vlg.spacing = 4f;
            // The group drives row width but not row height, so each row keeps its own height.
            // childForceExpandWidth stretches every row to the full content width.
            vlg.childControlHeight = false;
            vlg.childControlWidth = true;
            vlg.childForceExpandHeight = false;
            vlg.childForceExpandWidth = true;

            ContentSizeFitter csf = content.GetComponent<ContentSizeFitter>();
            // PreferredSize makes the content height equal the rows' combined heights plus 4 units
            // per gap. This is what gives the ScrollRect something to scroll.
            csf.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            // Links the content so the ScrollRect moves it.
            sr.content = ctRt;
        }

        /// <summary>
        /// Rewrites the summary bar and rebuilds every row from scratch on each call. It is called
        /// from setup, from the ranked event handlers, and by other code through its public
        /// signature.
        /// </summary>
        public void PopulateMatchHistory(ZENDAVO.Runtime.Ranked.LansaFenPlayerRankedData data)
        {
            if (historyRoot == null) return;
            // A null argument means sample or manager data, so the summary never goes blank.
            if (data == null) data = GetRankedDataFallback();

            // 1. Update Summary Bar
            var summaryText = historyRoot.Find("History_Summary_Bar/SummaryText")?.GetComponent<TextMeshProUGUI>();
            if (summaryText != null)
            {
                // win_rate uses F0, so 77 prints as "77" and 76.6 rounds to "77". rank_score uses
                // N0 with the current culture's group separator, so 4217 shows as "4,217" under
                // en-US. kd_ratio keeps two decimals, so 2.15 prints "2.15".
                summaryText.text = $"<color=#6A7E97>PARTIDAS:</color> <b><color=#FFFFFF>{data.matches_count}</color></b>    " +
                                   $"<color=#555555>│</color>    <color=#6A7E97>VITÓRIAS:</color> <color=#81C784><b>{data.win_count}V</b></color> <color=#4A5A6A>|</color> <color=#E57373><b>{data.lose_count}D</b></color> <color=#888888>({data.win_rate:F0}% WR)</color>    " +
                                   $"<color=#555555>│</color>    <color=#6A7E97>SCORE RP:</color> <color=#FFB800><b>{data.rank_score:N0} RP</b></color>    " +
                                   $"<color=#555555>│</color>    <color=#6A7E97>K/D:</color> <color=#00E5FF><b>{data.kd_ratio:F2}</b></color> <size=9><color=#6A7E97>({data.headshot_count} HS)</color></size>";
            }

            // 2. Content Rows
            Transform content = historyRoot.Find("Matches_Scroll_View/Viewport/Content");
            // Returns after the summary update if the scroll view has not been built, so the
            // summary still refreshes without a table.
            if (content == null) return;

            // Clear current rows
            for (int i = content.childCount - 1; i >= 0; i--)
            {
                // Walks from the last child so DestroyImmediate, which removes children at once in
                // edit mode, never shifts an index not yet visited. In play mode Destroy is
                // deferred to the end of the frame, so the old rows remain children until then.
                GameObject child = content.GetChild(i).gameObject;
                if (Application.isPlaying) Destroy(child);
                else DestroyImmediate(child);
            }

            // Only the sample profile brings sample rows; a player with no ranked matches gets an
            // empty table.
            var matches = data.history ?? new System.Collections.Generic.List<ZENDAVO.Runtime.Ranked.LansaFenRankedHistoryItem>();
            for (int m = 0; m < matches.Count; m++)
            {
                CreateMatchRow(content, matches[m], m);
            }
        }

        /// <summary>
        /// Builds one table row from a history item. The row index drives the alternating tint and
        /// the object name, for example MatchRow_0.
        /// </summary>
        void CreateMatchRow(Transform parent, ZENDAVO.Runtime.Ranked.LansaFenRankedHistoryItem h, int index)
        {
            // Each row brings its own Image for the tinted background and a LayoutElement for the
            // layout group to read.
            GameObject row = new GameObject($"MatchRow_{index}", typeof(RectTransform), typeof(CanvasRenderer), typeof(UnityEngine.UI.Image), typeof(UnityEngine.UI.LayoutElement));
            row.transform.SetParent(parent, false);
            UnityEngine.UI.LayoutElement le = row.GetComponent<UnityEngine.UI.LayoutElement>();
            // Both the minimum and preferred heights are set to 36 units.
            le.preferredHeight = 36f; le.minHeight = 36f;

            Image bg = row.GetComponent<UnityEngine.UI.Image>();
            // Even indices get the slightly lighter tint, so rows 0, 2 and 4 alternate with rows
            // 1, 3 and 5.
            bg.color = (index % 2 == 0) ? new Color(0.06f, 0.08f, 0.125f, 0.92f) : new Color(0.045f, 0.06f, 0.095f, 0.92f);

            // Parse result styling
            bool isWin = !string.IsNullOrEmpty(h.result) && h.result.ToLower().Contains("win") || h.score_change > 0;
            bool isLoss = !string.IsNullOrEmpty(h.result) && h.result.ToLower().Contains("los") || h.score_change < 0;
            Color accentCol = isWin ? colorWin : (isLoss ? colorLoss : accentGold);
            string resText = isWin ? "VITÓRIA" : (isLoss ? "DERROTA" : "EMPATE");
            // Only positive values get an explicit '+', since negatives already carry '-'. So 28
            // gives "+28 RP", -16 gives "-16 RP" and 0 gives "0 RP".
            string rpMod = h.score_change > 0 ? $"+{h.score_change} RP" : $"{h.score_change} RP";

            // 1. Left Accent Sidebar Stripe
            GameObject stripeGo = new GameObject("SideBar", typeof(RectTransform), typeof(CanvasRenderer), typeof(UnityEngine.UI.Image));
            stripeGo.transform.SetParent(row.transform, false);
            RectTransform stripeRt = stripeGo.GetComponent<RectTransform>();
            stripeRt.anchorMin = new Vector2(0f, 0f); stripeRt.anchorMax = new Vector2(0f, 1f); stripeRt.pivot = new Vector2(0f, 0.5f);
            // A 3.5-unit bar pinned to the row's left edge and stretched to full height, in the
            // result color.
            stripeRt.anchoredPosition = Vector2.zero; stripeRt.sizeDelta = new Vector2(3.5f, 0f);
            stripeGo.GetComponent<UnityEngine.UI.Image>().color = accentCol;

            // 2. Result Label
            CreateRowText(row.transform, "ResultText", resText, accentCol, 11f, FontStyles.Bold, new Vector2(16f, 0f), new Vector2(90f, 26f), TextAlignmentOptions.MidlineLeft);

            // 3. RP Change Label
            CreateRowText(row.transform, "RPChangeText", rpMod, accentCol, 11f, FontStyles.Bold, new Vector2(115f, 0f), new Vector2(85f, 26f), TextAlignmentOptions.MidlineLeft);

            // 4. Score After
            CreateRowText(row.transform, "ScoreAfterText", $"{h.score_after:N0} RP", textSilver, 11f, FontStyles.Normal, new Vector2(210f, 0f), new Vector2(90f, 26f), TextAlignmentOptions.MidlineLeft);

            // 5. K / D / HS Block
            float kd = h.deaths > 0 ? (float)h.kills / h.deaths : h.kills;
            // The ratio on the line above avoids division by zero: with no deaths it equals the
            // kill count. So 18 kills and 5 deaths give 3.6, while 7 kills and 0 deaths give 7.0,
            // both printed with one decimal.
            string kdStr = $"{h.kills}K / {h.deaths}D <size=9><color=#6A7E97>({h.headshots} HS • KD {kd:F1})</color></size>";
            CreateRowText(row.transform, "KDText", kdStr, Color.white, 10.5f, FontStyles.Normal, new Vector2(310f, 0f), new Vector2(140f, 26f), TextAlignmentOptions.MidlineLeft);

            // 6. Game Mode & Map Block
            string modeStr = string.IsNullOrEmpty(h.mode) ? "COMPETITIVO" : h.mode.ToUpper();
            // Empty mode and map strings fall back to fixed labels. Non-empty values are
            // uppercased, so "Desert" shows as "DESERT".
            string mapStr = string.IsNullOrEmpty(h.map) ? "DESERT" : h.map.ToUpper();
            CreateRowText(row.transform, "MapText", $"{modeStr} • {mapStr}", textMuted, 10f, FontStyles.Normal, new Vector2(460f, 0f), new Vector2(150f, 26f), TextAlignmentOptions.MidlineLeft);

            // 7. Date
            string dateStr = string.IsNullOrEmpty(h.date) ? "Hoje" : h.date;
            // An empty date gets a fixed label; any other date string is shown verbatim.
            RectTransform drt = CreateRowText(row.transform, "DateText", dateStr, textMuted, 9.5f, FontStyles.Normal, new Vector2(-16f, 0f), new Vector2(120f, 26f), TextAlignmentOptions.MidlineRight);
            // CreateRowText anchors every text to the left edge. Setting the anchors here keeps
            // the already-set position of (-16, 0) and the size. With a right pivot, the date's
            // right edge ends up 16 units inside the row.
            drt.anchorMin = new Vector2(1f, 0.5f); drt.anchorMax = new Vector2(1f, 0.5f); drt.pivot = new Vector2(1f, 0.5f);
        }

        /// <summary>
        /// Always creates a new text object and never reuses one, which suits rows rebuilt from
        /// scratch. The anchor is the vertical middle of the left edge, so pos.x is the distance
        /// from the row's left side.
        /// </summary>
        RectTransform CreateRowText(Transform parent, string name, string text, Color color, float size, FontStyles style, Vector2 pos, Vector2 sizeDelta, TextAlignmentOptions align)
        {
            GameObject go = new GameObject(name, typeof(RectTransform), typeof(TextMeshProUGUI));
            go.transform.SetParent(parent, false);
            RectTransform rt = go.GetComponent<RectTransform>();
            // Anchor and pivot both sit at the left middle, so a y of 0 centers the 26-unit-high
            // text within the row.
            rt.anchorMin = new Vector2(0f, 0.5f); rt.anchorMax = new Vector2(0f, 0.5f); rt.pivot = new Vector2(0f, 0.5f);
            rt.anchoredPosition = pos; rt.sizeDelta = sizeDelta;
            TextMeshProUGUI t = go.GetComponent<TextMeshProUGUI>();
            t.text = text; t.font = tacticalFont ?? t.font;
            t.fontSize = size; t.fontStyle = style; t.color = color; t.alignment = align;
            t.characterSpacing = 1.0f;
            return rt;
        }

        /// <summary>
        /// Manager data is used only in play mode, when both the singleton and its CurrentRanked
        /// exist. In edit mode the built-in profile below is returned every time.
        /// </summary>
        ZENDAVO.Runtime.Ranked.LansaFenPlayerRankedData GetRankedDataFallback()
        {
            if (Application.isPlaying && ZENDAVO.Runtime.Ranked.bl_LansaFenRankedManager.Instance != null && ZENDAVO.Runtime.Ranked.bl_LansaFenRankedManager.Instance.CurrentRanked != null)
                return ZENDAVO.Runtime.Ranked.bl_LansaFenRankedManager.Instance.CurrentRanked;

            // Built-in profile figures. 50 wins plus 15 losses equal the 65 matches, and
            // progress_percent 68 fills the rank bar to 0.68 of its width.
            return new ZENDAVO.Runtime.Ranked.LansaFenPlayerRankedData
            {
                rank_score = 4217,
                medal_id = 35,
                medal_name = "Grand Master",
                tier_name = "Grand Master",
                color = "#FF4500",
                is_calibrating = false,
                matches_count = 65,
                win_count = 50,
                lose_count = 15,
                win_rate = 77f,
                kill_count = 840,
                death_count = 390,
                kd_ratio = 2.15f,
                headshot_count = 342,
                current_streak = 8,
                progress_percent = 68,
                next_rank_score = 4400,
                history = GetMockMatchHistory()
            };
        }

        /// <summary>
        /// Returns six entries, newest first. Each score_after follows from the entry below it. For
        /// example 4149 + 25 = 4174 and 4174 + 31 = 4205, and the top entry ends at 4217, equal to
        /// the profile's rank_score.
        /// </summary>
        System.Collections.Generic.List<ZENDAVO.Runtime.Ranked.LansaFenRankedHistoryItem> GetMockMatchHistory()
        {
            var hist = new System.Collections.Generic.List<ZENDAVO.Runtime.Ranked.LansaFenRankedHistoryItem>();
            hist.Add(new ZENDAVO.Runtime.Ranked.LansaFenRankedHistoryItem { result = "win", score_change = 28, score_after = 4217, kills = 18, deaths = 5, headshots = 8, mode = "COMPETITIVO", map = "Desert", date = "Hoje às 16:40" });
            hist.Add(new ZENDAVO.Runtime.Ranked.LansaFenRankedHistoryItem { result = "loss", score_change = -16, score_after = 4189, kills = 12, deaths = 9, headshots = 4, mode = "COMPETITIVO", map = "Factory", date = "Hoje às 14:15" });
            hist.Add(new ZENDAVO.Runtime.Ranked.LansaFenRankedHistoryItem { result = "win", score_change = 31, score_after = 4205, kills = 22, deaths = 4, headshots = 11, mode = "COMPETITIVO", map = "Village", date = "Ontem às 21:05" });
            hist.Add(new ZENDAVO.Runtime.Ranked.LansaFenRankedHistoryItem { result = "win", score_change = 25, score_after = 4174, kills = 15, deaths = 7, headshots = 5, mode = "COMPETITIVO", map = "Desert", date = "Ontem às 19:30" });
            hist.Add(new ZENDAVO.Runtime.Ranked.LansaFenRankedHistoryItem { result = "loss", score_change = -19, score_after = 4149, kills = 9, deaths = 11, headshots = 3, mode = "COMPETITIVO", map = "Depot", date = "05/11 às 18:00" });
            hist.Add(new ZENDAVO.Runtime.Ranked.LansaFenRankedHistoryItem { result = "win", score_change = 34, score_after = 4168, kills = 25, deaths = 3, headshots = 14, mode = "COMPETITIVO", map = "Warehouse", date = "04/11 às 22:15" });
            return hist;
        }

        // ───────────────  PROGRESSION HUB (LANSAFEN TACTICAL)  ───────────────

        public void SetupProgressHub()
        {
            // Also re-run by UpdateUI whenever a window whose name contains "level" becomes
            // active, so its styling is reapplied on each visit.
            if (progressRoot == null) return;

            var backdrop = EnsureChild<Image>(progressRoot, "Progress_Tactical_Backdrop");
            if (backdrop != null)
            {
                // Same hue as bgObsidian, but at alpha 0.9 instead of 0.95.
                backdrop.color = new Color(bgObsidian.r, bgObsidian.g, bgObsidian.b, 0.9f);
                backdrop.raycastTarget = false;
                // A negative min offset and a positive max offset grow the backdrop 10 units past
                // every edge of the window.
                SetFullStretch(backdrop.rectTransform, new Vector2(-10f, -10f), new Vector2(10f, 10f));
                backdrop.transform.SetAsFirstSibling();
            }

            Transform lpTr = null;
            // Substring match, so the first child whose name contains "LevelProgress" is used,
            // whatever text surrounds it.
            for (int i = 0; i < progressRoot.childCount; i++)
            {
                Transform child = progressRoot.GetChild(i);
                if (child.name.Contains("LevelProgress")) { lpTr = child; break; }
            }

            // Without that panel there is nothing to restyle, so the three sections below are
            // skipped.
            if (lpTr == null) return;

            // Each Style method returns at once on a null argument, so a missing section does not
            // stop the others.
            StyleLevelProgression(lpTr.Find("Level Progression"));
            StyleLevelList(lpTr.Find("Level List"));
            StyleUnlocks(lpTr.Find("Unlocks"));
        }

        /// <summary>
        /// Lays out the left column of the progress window from top to bottom: current header at
        /// -12, current render from -36 to -106, next header at -135, next render from -158 to
        /// -228, and the progress bar from -258 to -286. The card plate behind them ends at -309.
        /// </summary>
        void StyleLevelProgression(Transform lpTr)
        {
            if (lpTr == null) return;

            if (lpTr is RectTransform rt)
            {
                rt.anchorMin = new Vector2(0f, 0f);
                rt.anchorMax = new Vector2(0f, 1f);
                rt.pivot = new Vector2(0f, 1f);
                rt.anchoredPosition = new Vector2(0f, 0f);
                // With vertical anchors 0 to 1 and a sizeDelta y of 0, the column fills the full
                // height. It is 200 units wide from the left edge.
                rt.sizeDelta = new Vector2(200f, 0f);
            }

            var lpBg = lpTr.GetComponent<Image>();
            // The panel's own background is made fully transparent so the generated card plate
            // shows through it.
            if (lpBg != null) { lpBg.color = Color.clear; lpBg.raycastTarget = false; }

            Image card = EnsureChild<Image>(lpTr, "Progression_Card_Plate");
            if (card != null)
            {
                if (chamferSprite != null) { card.sprite = chamferSprite; card.type = Image.Type.Sliced; }
                card.color = cardDark;
                card.raycastTarget = false;
                var r = card.rectTransform;
                r.anchorMin = new Vector2(0f, 1f); r.anchorMax = new Vector2(1f, 1f); r.pivot = new Vector2(0.5f, 1f);
                r.anchoredPosition = new Vector2(0f, -4f);
                // An x value of 8 with stretched anchors and a center pivot makes the plate 4
                // units wider on each side than the column. It starts 4 units below the top and is
                // 305 units tall, ending at -309.
                r.sizeDelta = new Vector2(8f, 305f);
                card.transform.SetAsFirstSibling();

                var border = EnsureChild<Image>(card.transform, "PlateOutline");
                if (border != null)
                {
                    if (chamferStroke != null) { border.sprite = chamferStroke; border.type = Image.Type.Sliced; }
                    border.color = borderDefault;
                    border.raycastTarget = false;
                    SetFullStretch(border.rectTransform);
                }

                var topAccent = EnsureChild<Image>(card.transform, "PlateTopAccent");
                if (topAccent != null)
                {
                    topAccent.color = accentOrange;
                    topAccent.raycastTarget = false;
                    var ar = topAccent.rectTransform;
                    ar.anchorMin = new Vector2(0f, 1f); ar.anchorMax = new Vector2(1f, 1f); ar.pivot = new Vector2(0.5f, 1f);
                    ar.anchoredPosition = Vector2.zero; ar.sizeDelta = new Vector2(0f, 2f);
                }
            }

            // The header texts are found by their generic sibling names "Text (2)" and "Text (3)",
            // so renaming them in the hierarchy breaks this styling silently.
            Transform curHeader = lpTr.Find("Text (2)");
            if (curHeader != null)
            {
                // ApplyTMPHeader also hides an "Image" child of the header, if there is one.
                ApplyTMPHeader(curHeader, "<color=#FF700D>//</color> PATENTE ATUAL", 11f, Color.white);
                (curHeader as RectTransform).anchorMin = new Vector2(0f, 1f);
                (curHeader as RectTransform).anchorMax = new Vector2(1f, 1f);
                (curHeader as RectTransform).pivot = new Vector2(0.5f, 1f);
                (curHeader as RectTransform).anchoredPosition = new Vector2(0f, -12f);
                (curHeader as RectTransform).sizeDelta = new Vector2(-16f, 22f);
            }

            Transform curRender = lpTr.Find("Current Level Render");
            if (curRender != null)
            {
                (curRender as RectTransform).anchorMin = new Vector2(0.5f, 1f);
                (curRender as RectTransform).anchorMax = new Vector2(0.5f, 1f);
                (curRender as RectTransform).pivot = new Vector2(0.5f, 1f);
                (curRender as RectTransform).anchoredPosition = new Vector2(0f, -36f);
                (curRender as RectTransform).sizeDelta = new Vector2(70f, 70f);
                // A font size of 10.5 is passed, so this name's size is overwritten, unlike the -1
                // calls that keep the existing size.
                ApplyTMPStyle(curRender.Find("Background/Name"), accentGold, 10.5f, FontStyles.Bold);
            }

            Transform nextHeader = lpTr.Find("Text (3)");
            if (nextHeader != null)
            {
                ApplyTMPHeader(nextHeader, "<color=#6A7E97>//</color> PRÓXIMO NÍVEL", 10.5f, textSilver);
                (nextHeader as RectTransform).anchorMin = new Vector2(0f, 1f);
                (nextHeader as RectTransform).anchorMax = new Vector2(1f, 1f);
                (nextHeader as RectTransform).pivot = new Vector2(0.5f, 1f);
                (nextHeader as RectTransform).anchoredPosition = new Vector2(0f, -135f);
                (nextHeader as RectTransform).sizeDelta = new Vector2(-16f, 22f);
            }

            Transform nextRender = lpTr.Find("Next Level Render");
            if (nextRender != null)
            {
                (nextRender as RectTransform).anchorMin = new Vector2(0.5f, 1f);
                (nextRender as RectTransform).anchorMax = new Vector2(0.5f, 1f);
                (nextRender as RectTransform).pivot = new Vector2(0.5f, 1f);
                (nextRender as RectTransform).anchoredPosition = new Vector2(0f, -158f);
                (nextRender as RectTransform).sizeDelta = new Vector2(70f, 70f);
                ApplyTMPStyle(nextRender.Find("Background/Name"), textSilver, 10.5f, FontStyles.Bold);
            }

            // The bar's background, fill and label are each found separately, and any missing part
            // is skipped.
            Transform progBar = lpTr.Find("Progress");
            if (progBar != null)
            {
                (progBar as RectTransform).anchorMin = new Vector2(0f, 1f);
                (progBar as RectTransform).anchorMax = new Vector2(1f, 1f);
                (progBar as RectTransform).pivot = new Vector2(0.5f, 1f);
                (progBar as RectTransform).anchoredPosition = new Vector2(0f, -258f);
                (progBar as RectTransform).sizeDelta = new Vector2(-20f, 28f);

                // The "?." on Find only guards a missing child. A child without an Image yields
                // null and is skipped by the check that follows.
                var barBg = progBar.Find("Background")?.GetComponent<Image>();
                if (barBg != null) barBg.color = new Color(0.04f, 0.06f, 0.09f, 0.95f);

                var barFill = progBar.Find("Background/Fill")?.GetComponent<Image>();
                if (barFill != null) barFill.color = accentOrange;

                var barText = progBar.Find("Text")?.GetComponent<TextMeshProUGUI>();
                if (barText != null)
                {
                    barText.font = tacticalFont ?? barText.font;
                    barText.fontSize = 9.5f;
                    barText.fontStyle = FontStyles.Bold;
                    barText.color = textSilver;
                    barText.characterSpacing = 1.2f;
                }
            }
        }

        /// <summary>
        /// Adds a header above the level list and restyles whichever rows exist at the time of the
        /// call.
        /// </summary>
        void StyleLevelList(Transform listTr)
        {
            if (listTr == null) return;

            var header = EnsureChildTMP(listTr, "LadderHeader");
            if (header != null)
            {
                header.text = "<color=#FF700D>//</color> <color=#FFFFFF>HIERARQUIA MILITAR</color>";
                header.font = tacticalFont ?? header.font;
                header.fontSize = 11f;
                header.fontStyle = FontStyles.Bold;
                header.characterSpacing = 1.5f;
                var hr = header.rectTransform;
                hr.anchorMin = new Vector2(0f, 1f);
                hr.anchorMax = new Vector2(1f, 1f);
                // The bottom-left pivot with top-edge anchors and a y of 4 places the header just
                // above the list's top edge, outside its rect.
                hr.pivot = new Vector2(0f, 0f);
                hr.anchoredPosition = new Vector2(0f, 4f);
                hr.sizeDelta = new Vector2(0f, 20f);
            }

            // Only rows present now are styled. Rows added later are covered the next time
            // UpdateUI re-runs SetupProgressHub.
            Transform content = listTr.Find("Viewport/Content");
            if (content == null) return;

            for (int i = 0; i < content.childCount; i++)
            {
                Transform row = content.GetChild(i);
                
                Image rowBg = row.GetComponent<Image>();
                if (rowBg != null) rowBg.color = cardDark;

                // A font size of -1 tells ApplyTMPStyle to keep each label's current size and
                // change only its font, color and style.
                ApplyTMPStyle(row.Find("Level Name Label/Name"), textSilver, -1f, FontStyles.Bold);
                ApplyTMPStyle(row.Find("XP"), accentGold, -1f, FontStyles.Normal);
            }
        }

        /// <summary>
        /// Puts a chamfered backdrop behind the unlocks section and styles its header and unlock
        /// template.
        /// </summary>
        void StyleUnlocks(Transform unlTr)
        {
            if (unlTr == null) return;

            var unlBg = EnsureChild<Image>(unlTr, "Unlocks_Backdrop_Plate");
            if (unlBg != null)
            {
                if (chamferSprite != null) { unlBg.sprite = chamferSprite; unlBg.type = Image.Type.Sliced; }
                unlBg.color = new Color(0.045f, 0.06f, 0.09f, 0.88f);
                unlBg.raycastTarget = false;
                // The backdrop extends 4 units past each side, and SetAsFirstSibling keeps it
                // behind the section's content.
                SetFullStretch(unlBg.rectTransform, new Vector2(-4f, -4f), new Vector2(4f, 4f));
                unlBg.transform.SetAsFirstSibling();

                var border = EnsureChild<Image>(unlBg.transform, "UnlocksOutline");
                if (border != null)
                {
                    if (chamferStroke != null) { border.sprite = chamferStroke; border.type = Image.Type.Sliced; }
                    border.color = borderDefault;
                    border.raycastTarget = false;
                    SetFullStretch(border.rectTransform);
                }
            }

            ApplyTMPHeader(unlTr.Find("Header"), "<color=#FF700D>//</color> RECOMPENSAS & ARSENAL DESBLOQUEÁVEIS", 11f, Color.white);

            // Only the template object at this path is restyled; the rows present in the scroll
            // list are not touched.
            Transform template = unlTr.Find("Scroll Rect/Viewport (1)/Content/Unlock Template");
            if (template != null)
            {
                var tplBg = template.GetComponent<Image>();
                if (tplBg != null)
                {
                    if (chamferSprite != null) { tplBg.sprite = chamferSprite; tplBg.type = Image.Type.Sliced; }
                    tplBg.color = cardDark;
                }
                ApplyTMPStyle(template.Find("Name"), Color.white, -1f, FontStyles.Bold);
                ApplyTMPStyle(template.Find("Level"), accentOrange, -1f, FontStyles.Bold);
            }
        }

        // ───────────────  RANKING LEADERBOARD BOARD  ───────────────

        public void SetupRankingWindow()
        {
            // Also re-run by UpdateUI when a window whose name contains "rank" becomes active.
            if (rankingRoot == null) return;

            var backdrop = EnsureChild<Image>(rankingRoot, "Ranking_Tactical_Backdrop");
            if (backdrop != null)
            {
                backdrop.color = bgObsidian;
                backdrop.raycastTarget = false;
                SetFullStretch(backdrop.rectTransform);
                backdrop.transform.SetAsFirstSibling();

                var headerLine = EnsureChild<Image>(backdrop.transform, "HeaderLine");
                if (headerLine != null)
                {
                    headerLine.color = accentGold;
                    headerLine.raycastTarget = false;
                    var hr = headerLine.rectTransform;
                    hr.anchorMin = new Vector2(0f, 1f); hr.anchorMax = new Vector2(1f, 1f); hr.pivot = new Vector2(0.5f, 1f);
                    hr.anchoredPosition = Vector2.zero; hr.sizeDelta = new Vector2(0f, 2.5f);
                }
            }

            // Tries three ways in order: a direct "Panel" child, a nested path, then the
            // grandparent of a bl_RankingUIPro found among children, inactive ones included. The
            // loop below adds a fourth way, the first child that has its own "Panel".
            Transform panel = rankingRoot.Find("Panel") ?? rankingRoot.Find("Ranking [ZENDAVO1.9]/Panel") ?? rankingRoot.GetComponentInChildren<ZENDAVO.ULogin.bl_RankingUIPro>(true)?.transform.parent?.parent;
            if (panel == null)
            {
                for (int i = 0; i < rankingRoot.childCount; i++)
                {
                    Transform child = rankingRoot.GetChild(i);
                    Transform pt = child.Find("Panel");
                    if (pt != null) { panel = pt; break; }
                }
            }
            // Without a panel only the backdrop is applied.
            if (panel == null) return;

            var panelBg = panel.GetComponent<Image>();
            // Reuses the obsidian hue at alpha 0.92.
            if (panelBg != null) panelBg.color = new Color(bgObsidian.r, bgObsidian.g, bgObsidian.b, 0.92f);

            Transform banner = panel.Find("TopBanner");
            if (banner != null)
            {
                Image bannerBg = banner.GetComponent<Image>();
                if (bannerBg != null)
                {
                    if (chamferSprite != null) { bannerBg.sprite = chamferSprite; bannerBg.type = Image.Type.Sliced; }
                    bannerBg.color = cardDark;
                }

                var bannerTopBorder = EnsureChild<Image>(banner, "BannerTopAccent");
                if (bannerTopBorder != null)
                {
                    bannerTopBorder.color = accentOrange;
                    bannerTopBorder.raycastTarget = false;
                    var br = bannerTopBorder.rectTransform;
                    br.anchorMin = new Vector2(0f, 1f); br.anchorMax = new Vector2(1f, 1f); br.pivot = new Vector2(0.5f, 1f);
                    br.anchoredPosition = Vector2.zero; br.sizeDelta = new Vector2(0f, 2f);
                }

                var bannerBorder = EnsureChild<Image>(banner, "BannerOutline");
                if (bannerBorder != null)
                {
                    if (chamferStroke != null) { bannerBorder.sprite = chamferStroke; bannerBorder.type = Image.Type.Sliced; }
                    bannerBorder.color = borderDefault;
                    bannerBorder.raycastTarget = false;
                    SetFullStretch(bannerBorder.rectTransform);
                }

                var bt = banner.Find("Text")?.GetComponent<TextMeshProUGUI>();
                if (bt != null)
                {
                    // Replaces the banner's text with a rich-text title: an orange tagged prefix
                    // and a larger white subtitle.
                    bt.text = "<color=#FF700D>// TEMPORADA 01 //</color>  <size=14><color=#FFFFFF>TOP OPERADORES • TABELA DE CLASSIFICAÇÃO</color></size>";
                    bt.font = tacticalFont ?? bt.font;
                    bt.fontSize = 13f;
                    bt.fontStyle = FontStyles.Bold;
                    bt.color = Color.white;
                    bt.characterSpacing = 1.5f;
                }

                var refreshBtn = banner.Find("Refresh");
                if (refreshBtn != null)
                {
                    Image rBg = refreshBtn.GetComponent<Image>();
                    if (rBg != null)
                    {
                        if (chamferSprite != null) { rBg.sprite = chamferSprite; rBg.type = Image.Type.Sliced; }
                        rBg.color = new Color(0.10f, 0.14f, 0.20f, 0.95f);
                    }
                }
            }

            Transform infoBar = panel.Find("RankingInfo");
            if (infoBar != null)
            {
                Image infoBg = infoBar.Find("Background")?.GetComponent<Image>();
                if (infoBg == null) infoBg = infoBar.GetComponent<Image>();
                if (infoBg != null) infoBg.color = new Color(0.038f, 0.05f, 0.075f, 0.98f);

                var infoBorder = EnsureChild<Image>(infoBar, "InfoOutline");
                if (infoBorder != null)
                {
                    if (chamferStroke != null) { infoBorder.sprite = chamferStroke; infoBorder.type = Image.Type.Sliced; }
                    infoBorder.color = borderDefault;
                    infoBorder.raycastTarget = false;
                    SetFullStretch(infoBorder.rectTransform);
                }

                // Each column label is looked up separately, and any label that is missing is
                // skipped.
                SetRankingHeaderLabel(infoBar.Find("Rank"), "[ # ]", accentGold);
                SetRankingHeaderLabel(infoBar.Find("Name"), "[ OPERADOR ]", textSilver);
                SetRankingHeaderLabel(infoBar.Find("Score"), "[ PONTUAÇÃO ]", accentGold);
                SetRankingHeaderLabel(infoBar.Find("Kills"), "[ ABATES ]", textSilver);
                SetRankingHeaderLabel(infoBar.Find("Deaths"), "[ MORTES ]", textMuted);
            }

            Transform scrollSub = panel.Find("ScrollView");
            if (scrollSub != null)
            {
                Image scrollBg = scrollSub.GetComponent<Image>();
                if (scrollBg != null) scrollBg.color = new Color(0.02f, 0.03f, 0.05f, 0.85f);

                // Tries the usual Viewport/Content path first, then a direct Content child.
                Transform content = scrollSub.Find("Viewport/Content") ?? scrollSub.Find("Content");
                if (content != null)
                {
                    for (int i = 0; i < content.childCount; i++)
                    {
                        // The sibling index is passed so the top three rows get podium colors and
                        // the row backgrounds alternate.
                        StyleRankingRowItem(content.GetChild(i), i);
                    }
                }
            }
        }

        /// <summary>
        /// Rewrites a column label's text and style. Returns quietly when the transform or its text
        /// component is missing.
        /// </summary>
        void SetRankingHeaderLabel(Transform tr, string label, Color color)
        {
            if (tr == null) return;
            TextMeshProUGUI textComp = tr.GetComponent<TextMeshProUGUI>();
            if (textComp != null)
            {
                textComp.text = label;
                textComp.font = tacticalFont ?? textComp.font;
                textComp.fontSize = 9.5f;
                textComp.fontStyle = FontStyles.Bold;
                textComp.color = color;
                textComp.characterSpacing = 1.2f;
            }
        }

        /// <summary>
        /// Restyles one ranking row in place. It only recolors text that already exists, with
        /// placement colors based on the row's sibling index rather than any rank value shown in
        /// it.
        /// </summary>
        public void StyleRankingRowItem(Transform rowTr, int index)
        {
            if (rowTr == null) return;

            // Uses a "Background" child's Image when present, otherwise the row's own Image.
            Image rowBg = rowTr.Find("Background")?.GetComponent<Image>();
            if (rowBg == null) rowBg = rowTr.GetComponent<Image>();
            if (rowBg != null)
            {
                if (chamferSprite != null) { rowBg.sprite = chamferSprite; rowBg.type = Image.Type.Sliced; }
                rowBg.color = (index % 2 == 0) ? new Color(0.055f, 0.075f, 0.115f, 0.92f) : new Color(0.040f, 0.055f, 0.085f, 0.92f);
            }

            TextMeshProUGUI rankText = rowTr.Find("Rank")?.GetComponent<TextMeshProUGUI>();
            if (rankText != null)
            {
                rankText.font = tacticalFont ?? rankText.font;
                rankText.fontStyle = FontStyles.Bold;
                // Index 0 is gold, index 1 is a pale silver-blue and index 2 a copper tone. Every
                // later row uses textSilver.
                if (index == 0) rankText.color = accentGold;
                else if (index == 1) rankText.color = new Color(0.78f, 0.85f, 0.95f);
                else if (index == 2) rankText.color = new Color(0.85f, 0.55f, 0.30f);
                else rankText.color = textSilver;
            }

            TextMeshProUGUI nameText = rowTr.Find("Name")?.GetComponent<TextMeshProUGUI>();
            if (nameText != null)
            {
                nameText.font = tacticalFont ?? nameText.font;
                nameText.fontStyle = FontStyles.Bold;
                nameText.color = Color.white;
            }

            TextMeshProUGUI scoreText = rowTr.Find("Score")?.GetComponent<TextMeshProUGUI>();
            if (scoreText != null)
            {
                scoreText.font = tacticalFont ?? scoreText.font;
                scoreText.fontStyle = FontStyles.Bold;
                scoreText.color = accentGold;
            }

            TextMeshProUGUI killsText = rowTr.Find("Kills")?.GetComponent<TextMeshProUGUI>();
            if (killsText != null)
            {
                killsText.font = tacticalFont ?? killsText.font;
                killsText.fontStyle = FontStyles.Normal;
                killsText.color = colorWin;
            }

            TextMeshProUGUI deathsText = rowTr.Find("Deaths")?.GetComponent<TextMeshProUGUI>();
            if (deathsText != null)
            {
                deathsText.font = tacticalFont ?? deathsText.font;
                deathsText.fontStyle = FontStyles.Normal;
                deathsText.color = colorLoss;
            }
        }

        // ───────────────  CLAN MANAGEMENT WIDGET  ───────────────

        public void SetupClanWindow()
        {
            // Also re-run by UpdateUI when a window whose name contains "clan" becomes active.
            if (clanRoot == null) return;
            var backdrop = EnsureChild<Image>(clanRoot, "Clan_Tactical_Backdrop");
            if (backdrop != null)
            {
                backdrop.color = bgObsidian;
                backdrop.raycastTarget = false;
                SetFullStretch(backdrop.rectTransform);
                backdrop.transform.SetAsFirstSibling();

                var headerLine = EnsureChild<Image>(backdrop.transform, "HeaderLine");
                if (headerLine != null)
                {
                    headerLine.color = accentOrange;
                    headerLine.raycastTarget = false;
                    var hr = headerLine.rectTransform;
                    hr.anchorMin = new Vector2(0f, 1f); hr.anchorMax = new Vector2(1f, 1f); hr.pivot = new Vector2(0.5f, 1f);
                    hr.anchoredPosition = Vector2.zero; hr.sizeDelta = new Vector2(0f, 2.5f);
                }
            }

            // Looks for a "Clan UI" child first, then the grandparent of a bl_MembersWindow found
            // among children, inactive ones included. The loop that follows falls back to the
            // first child whose name contains "Clan".
            Transform clanUI = clanRoot.Find("Clan UI") ?? clanRoot.GetComponentInChildren<ZENDAVO.Addon.Clan.bl_MembersWindow>(true)?.transform.parent?.parent;
            if (clanUI == null)
            {
                for (int i = 0; i < clanRoot.childCount; i++)
                {
                    Transform child = clanRoot.GetChild(i);
                    if (child.name.Contains("Clan")) { clanUI = child; break; }
                }
            }
            if (clanUI == null) return;

            Transform topMenu = clanUI.Find("Top");
            if (topMenu != null)
            {
                // The two arrays are paired by index: the button named at navObjs[i] gets the
                // label at navLabels[i].
                string[] navLabels = { "[ TODOS OS CLÃS ]", "[ MEU CLÃ ]", "[ CONVITES ]" };
                string[] navObjs = { "Home Button", "My Clan Button", "Invitations Button" };
                for (int i = 0; i < navObjs.Length; i++)
                {
                    Transform nav = topMenu.Find(navObjs[i]);
                    if (nav != null)
                    {
                        Image navBg = nav.GetComponent<Image>();
                        if (navBg != null)
                        {
                            if (chamferSprite != null) { navBg.sprite = chamferSprite; navBg.type = Image.Type.Sliced; }
                            navBg.color = cardDark;
                        }
                        var navBorder = EnsureChild<Image>(nav, "TacticalOutline");
                        if (navBorder != null)
                        {
                            if (chamferStroke != null) { navBorder.sprite = chamferStroke; navBorder.type = Image.Type.Sliced; }
                            navBorder.color = borderDefault;
                            navBorder.raycastTarget = false;
                            SetFullStretch(navBorder.rectTransform);
                        }
                        // The true argument includes inactive objects. The first text found in the
                        // button's subtree receives the label.
                        var navText = nav.GetComponentInChildren<TextMeshProUGUI>(true);
                        if (navText != null)
                        {
                            navText.text = navLabels[i];
                            navText.font = tacticalFont ?? navText.font;
                            navText.fontSize = 10.5f;
                            navText.fontStyle = FontStyles.Bold;
                            navText.color = textSilver;
                            navText.characterSpacing = 1.5f;
                        }
                    }
                }
            }

            Transform winContainer = clanUI.Find("Windows");
            if (winContainer != null)
            {
                // Chained path through the clan windows to the player's clan info panel. Any
                // missing link makes Find return null, and the panel is skipped.
                Transform myClanInfo = winContainer.Find("Player Clan/MyClan/Player Clan Info");
                if (myClanInfo != null)
                {
                    Image infoBg = myClanInfo.GetComponent<Image>();
                    if (infoBg != null)
                    {
                        if (chamferSprite != null) { infoBg.sprite = chamferSprite; infoBg.type = Image.Type.Sliced; }
                        infoBg.color = cardDark;
                    }
                    var infoBorder = EnsureChild<Image>(myClanInfo, "ClanDossierOutline");
                    if (infoBorder != null)
                    {
                        if (chamferStroke != null) { infoBorder.sprite = chamferStroke; infoBorder.type = Image.Type.Sliced; }
                        infoBorder.color = borderDefault;
                        infoBorder.raycastTarget = false;
                        SetFullStretch(infoBorder.rectTransform);
                    }
                    var infoTopBorder = EnsureChild<Image>(myClanInfo, "DossierTopAccent");
                    if (infoTopBorder != null)
                    {
                        infoTopBorder.color = accentOrange;
                        infoTopBorder.raycastTarget = false;
                        var tr = infoTopBorder.rectTransform;
                        tr.anchorMin = new Vector2(0f, 1f); tr.anchorMax = new Vector2(1f, 1f); tr.pivot = new Vector2(0.5f, 1f);
                        tr.anchoredPosition = Vector2.zero; tr.sizeDelta = new Vector2(0f, 2f);
                    }

                    Transform leaveBt = myClanInfo.Find("Leave Clan");
                    if (leaveBt != null)
                    {
                        Image leaveBg = leaveBt.GetComponent<Image>();
                        if (leaveBg != null)
                        {
                            if (chamferSprite != null) { leaveBg.sprite = chamferSprite; leaveBg.type = Image.Type.Sliced; }
                            // Dark red fill with a light red label marks the leave action apart
                            // from the neutral cards.
                            leaveBg.color = new Color(0.35f, 0.08f, 0.08f, 0.95f);
                        }
                        var leaveText = leaveBt.GetComponentInChildren<TextMeshProUGUI>(true);
                        if (leaveText != null)
                        {
                            leaveText.text = "[ SAIR DO CLÃ ]";
                            leaveText.font = tacticalFont ?? leaveText.font;
                            leaveText.fontStyle = FontStyles.Bold;
                            leaveText.color = new Color(1f, 0.4f, 0.4f);
                        }
                    }
                }

                Transform membersPanel = winContainer.Find("Player Clan/MyClan/Members");
                if (membersPanel != null)
                {
                    // Header inserted into the members panel and pinned 8 units from the left and
                    // 4 units below its top.
                    var memHeader = EnsureChildTMP(membersPanel, "MembersHeaderTitle");
                    if (memHeader != null)
                    {
                        memHeader.text = $"<color=#FF700D>//</color> <color=#FFFFFF>OPERADORES DO ESQUADRÃO</color>";
                        memHeader.font = tacticalFont ?? memHeader.font;
                        memHeader.fontSize = 11f;
                        memHeader.fontStyle = FontStyles.Bold;
                        memHeader.characterSpacing = 1.5f;
                        var mr = memHeader.rectTransform;
                        mr.anchorMin = new Vector2(0f, 1f);
                        mr.anchorMax = new Vector2(1f, 1f);
                        mr.pivot = new Vector2(0f, 1f);
                        mr.anchoredPosition = new Vector2(8f, -4f);
                        mr.sizeDelta = new Vector2(-16f, 20f);
                    }

                    // The member template is styled separately from existing rows, so members
                    // created from it later pick up the look.
                    Transform memTpl = membersPanel.Find("Member [Template]");
                    if (memTpl != null) StyleClanMemberTemplate(memTpl);

                    // Tries the nested "List/Panel" path first, then a direct "Panel" child.
                    Transform memList = membersPanel.Find("List/Panel") ?? membersPanel.Find("Panel");
                    if (memList != null)
                    {
                        // Each existing member row is styled with its index, which alternates the
                        // background shade.
                        for (int i = 0; i < memList.childCount; i++) StyleClanMemberRow(memList.GetChild(i), i);
                    }
                }
            }
        }

        /// <summary>
        /// Fixes the template's height at 30 units while keeping its width. It applies the card
        /// look and outline, then styles the name, score and three action buttons.
        /// </summary>
        void StyleClanMemberTemplate(Transform tmpl)
        {
            RectTransform rt = tmpl as RectTransform;
            if (rt != null) rt.sizeDelta = new Vector2(rt.sizeDelta.x, 30f);

            Image memBg = tmpl.GetComponent<Image>();
            if (memBg != null)
            {
                if (chamferSprite != null) { memBg.sprite = chamferSprite; memBg.type = Image.Type.Sliced; }
                memBg.color = cardDark;
            }

            var memBorder = EnsureChild<Image>(tmpl, "MemberOutline");
            if (memBorder != null)
            {
                if (chamferStroke != null) { memBorder.sprite = chamferStroke; memBorder.type = Image.Type.Sliced; }
                memBorder.color = borderDefault;
                memBorder.raycastTarget = false;
                SetFullStretch(memBorder.rectTransform);
            }

            TextMeshProUGUI nameTxt = tmpl.Find("Name")?.GetComponent<TextMeshProUGUI>();
            if (nameTxt != null)
            {
                nameTxt.font = tacticalFont ?? nameTxt.font;
                nameTxt.fontSize = 11f;
                nameTxt.fontStyle = FontStyles.Bold;
                nameTxt.color = Color.white;
            }

            TextMeshProUGUI scoreTxt = tmpl.Find("Score")?.GetComponent<TextMeshProUGUI>();
            if (scoreTxt != null)
            {
                scoreTxt.font = tacticalFont ?? scoreTxt.font;
                scoreTxt.fontSize = 10.5f;
                scoreTxt.fontStyle = FontStyles.Normal;
                scoreTxt.color = accentGold;
            }

            // Action buttons are found by their hierarchy names as they stand, including "Desend".
            // A missing name is skipped by StyleClanActionButton.
            StyleClanActionButton(tmpl.Find("Kick"), new Color(0.45f, 0.1f, 0.1f, 0.95f), "KICK");
            StyleClanActionButton(tmpl.Find("Ascend"), new Color(0.1f, 0.35f, 0.18f, 0.95f), "PROMOVER");
            StyleClanActionButton(tmpl.Find("Desend"), new Color(0.35f, 0.25f, 0.08f, 0.95f), "REBAIXAR");
        }

        /// <summary>
        /// Row counterpart of the template styling. It uses the same height and action buttons,
        /// alternates the background by index and adds no outline child.
        /// </summary>
        public void StyleClanMemberRow(Transform rowTr, int index)
        {
            if (rowTr == null) return;

            RectTransform rt = rowTr as RectTransform;
            if (rt != null) rt.sizeDelta = new Vector2(rt.sizeDelta.x, 30f);

            Image memBg = rowTr.GetComponent<Image>();
            if (memBg != null)
            {
                if (chamferSprite != null) { memBg.sprite = chamferSprite; memBg.type = Image.Type.Sliced; }
                // The even and odd shades match those used for ranking rows.
                memBg.color = (index % 2 == 0) ? new Color(0.055f, 0.075f, 0.115f, 0.92f) : new Color(0.04f, 0.055f, 0.085f, 0.92f);
            }

            TextMeshProUGUI nameTxt = rowTr.Find("Name")?.GetComponent<TextMeshProUGUI>();
            if (nameTxt != null)
            {
                nameTxt.font = tacticalFont ?? nameTxt.font;
                nameTxt.fontStyle = FontStyles.Bold;
                nameTxt.color = Color.white;
            }

            TextMeshProUGUI scoreTxt = rowTr.Find("Score")?.GetComponent<TextMeshProUGUI>();
            if (scoreTxt != null)
            {
                scoreTxt.font = tacticalFont ?? scoreTxt.font;
                scoreTxt.fontStyle = FontStyles.Normal;
                scoreTxt.color = accentGold;
            }

            StyleClanActionButton(rowTr.Find("Kick"), new Color(0.45f, 0.1f, 0.1f, 0.95f), "KICK");
            StyleClanActionButton(rowTr.Find("Ascend"), new Color(0.1f, 0.35f, 0.18f, 0.95f), "PROMOVER");
            StyleClanActionButton(rowTr.Find("Desend"), new Color(0.35f, 0.25f, 0.08f, 0.95f), "REBAIXAR");
        }

        /// <summary>
        /// Gives one button a chamfered fill in the given color and replaces its label text.
        /// </summary>
        void StyleClanActionButton(Transform btnTr, Color bgColor, string label)
        {
            if (btnTr == null) return;

            Image btnBg = btnTr.GetComponent<Image>();
            if (btnBg != null)
            {
                if (chamferSprite != null) { btnBg.sprite = chamferSprite; btnBg.type = Image.Type.Sliced; }
                btnBg.color = bgColor;
            }

            // The first text in the button's subtree, inactive ones included, receives the label
            // at 8.5 pt.
            TextMeshProUGUI btnTxt = btnTr.GetComponentInChildren<TextMeshProUGUI>(true);
            if (btnTxt != null)
            {
                btnTxt.text = label;
                btnTxt.font = tacticalFont ?? btnTxt.font;
                btnTxt.fontSize = 8.5f;
                btnTxt.fontStyle = FontStyles.Bold;
                btnTxt.color = Color.white;
            }
        }

        // ───────────────  SIDEBAR NAVIGATION (CLASSIC LIST)  ───────────────

        public void SetupSidebar()
        {
            // Also builds the tab list; without a sidebar container _tabs is left as it was and no
            // tabs are highlighted.
            if (sidebarContainer == null) return;
            
            sidebarContainer.anchorMin = new Vector2(0f, 0f);
            sidebarContainer.anchorMax = new Vector2(0f, 1f);
            sidebarContainer.pivot = new Vector2(0f, 1f);
            // Anchored to the left edge with a top pivot: 18 units in from the left and 20 down
            // from the top.
            sidebarContainer.anchoredPosition = new Vector2(18f, -20f);
            // 210 units wide. A height delta of -40 against stretched vertical anchors makes the
            // column 40 units shorter than its parent, so it ends 20 units above the bottom.
            sidebarContainer.sizeDelta = new Vector2(210f, -40f);

            Image sidebarPlate = EnsureChild<Image>(sidebarContainer, "Sidebar_Plate");
            if (sidebarPlate != null)
            {
                sidebarPlate.color = sidebarBg;
                sidebarPlate.raycastTarget = false;
                // The plate reaches 6 units past each side and 10 units past the top and bottom of
                // the container.
                SetFullStretch(sidebarPlate.rectTransform, new Vector2(-6f, -10f), new Vector2(6f, 10f));
                sidebarPlate.transform.SetAsFirstSibling();
            }

            if (windowTitleText != null)
            {
                windowTitleText.font = tacticalFont ?? windowTitleText.font;
                windowTitleText.fontStyle = FontStyles.Bold;
                windowTitleText.fontSize = 12f;
                windowTitleText.color = Color.white;
                windowTitleText.characterSpacing = 1.5f;
            }

            // Clearing first keeps repeated Bootstraps from appending duplicate entries for the
            // same buttons.
            _tabs.Clear();

            // Arguments are the button name, tab key, label, breadcrumb and icon. The active tab
            // is decided in UpdateUI by comparing buttons, not by the key.
            BuildTab("Identity Button",      "identity",    "PERFIL",         "// QUARTEL GENERAL  /  <color=#FF700D>PERFIL DO OPERADOR</color>", iconProfile);
            BuildTab("Avatar Button",        "avatars",     "EMBLEMA",        "// QUARTEL GENERAL  /  <color=#FF700D>GALERIA DE EMBLEMAS</color>", iconEmblem);
            BuildTab("Calling Card Button",  "badge",       "CARTÃO",         "// QUARTEL GENERAL  /  <color=#FF700D>CARTÕES DE VISITA</color>", iconCard);

            // The divider stays at its existing sibling position. The call order here only decides
            // when it is styled, not where it appears.
            StyleDivider();

            BuildTab("Clan Button",          "clan",        "CLÃ",            "// QUARTEL GENERAL  /  <color=#FF700D>GESTÃO DE CLÃ</color>", iconClan);
            BuildTab("Level Button",         "level",       "PROGRESSÃO",     "// QUARTEL GENERAL  /  <color=#FF700D>PROGRESSÃO DE PATENTES</color>", iconProgress);
            BuildTab("Ranking Button",       "ranking",     "CLASSIFICAÇÃO",  "// QUARTEL GENERAL  /  <color=#FF700D>TABELA DE CLASSIFICAÇÃO</color>", iconRanking);
            // Runs before the history BuildTab so the new button is cloned from "Identity Button".
            // Otherwise BuildTab would clone from the ranking, level or clan button.
            EnsureHistoryButtonExists();
            BuildTab("History Button",       "history",     "HISTÓRICO",      "// QUARTEL GENERAL  /  <color=#FF700D>HISTÓRICO DE PARTIDAS</color>", iconHistory);

            // Must follow the history BuildTab, because BuildTab clears that button's runtime
            // listeners and this call adds its own listener back.
            RegisterHistoryMenuWindow();
        }

        /// <summary>
        /// Creates the history button only when the sidebar has none, so repeated calls are
        /// harmless.
        /// </summary>
        void EnsureHistoryButtonExists()
        {
            if (sidebarContainer == null) return;
            if (sidebarContainer.Find("History Button") != null) return;

            Transform identityBtn = sidebarContainer.Find("Identity Button");
            if (identityBtn != null)
            {
                // Cloning copies the identity button's components and children, including its
                // text, and SetAsLastSibling places the copy at the bottom of the list.
                GameObject goHist = Instantiate(identityBtn.gameObject, sidebarContainer);
                goHist.name = "History Button";
                goHist.transform.SetAsLastSibling();
            }
            else
            {
                // Without a button to copy, a bare button with a 38-unit preferred height is built
                // instead. It has no text child, so BuildTab finds no label for it.
                GameObject goHist = new GameObject("History Button", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image), typeof(Button), typeof(LayoutElement));
                goHist.transform.SetParent(sidebarContainer, false);
                goHist.transform.SetAsLastSibling();
                goHist.GetComponent<LayoutElement>().preferredHeight = 38f;
            }
        }

        /// <summary>
        /// Adds or updates a "history" entry in the framework's window list. This lets
        /// bl_BarracksWindow open the history window by name and report it through CurrentWindow,
        /// and lets UpdateUI match its OpenButton to the tab.
        /// </summary>
        void RegisterHistoryMenuWindow()
        {
            if (barracksWindow == null || historyRoot == null) return;

            Button histBtn = sidebarContainer != null ? sidebarContainer.Find("History Button")?.GetComponent<Button>() : null;
            if (histBtn == null) return;

            // A null window list is replaced with an empty one so the entry below can be added.
            if (barracksWindow.windows == null)
                barracksWindow.windows = new System.Collections.Generic.List<bl_BarracksWindow.MenuWindow>();

            // Look for existing "history" window entry in the framework
            var historyWindowEntry = barracksWindow.windows.Find(x => x.Name == "history");
            // Exact match on "history". When found, the entry is updated in place rather than
            // added again, so repeated Bootstraps leave a single entry.
            if (historyWindowEntry == null)
            {
                historyWindowEntry = new bl_BarracksWindow.MenuWindow
                {
                    Name = "history",
                    Window = historyRoot.gameObject,
                    OpenButton = histBtn,
                    Active = true
                };
                barracksWindow.windows.Add(historyWindowEntry);
            }
            else
            {
                historyWindowEntry.Window = historyRoot.gameObject;
                historyWindowEntry.OpenButton = histBtn;
                historyWindowEntry.Active = true;
            }

            // Hook the native framework button Open button event
            histBtn.onClick.RemoveListener(OnHistoryTabClicked);
            histBtn.onClick.AddListener(OnHistoryTabClicked);
        }

        /// <summary>
        /// Opens the history window through the framework and schedules a full UI refresh.
        /// </summary>
        void OnHistoryTabClicked()
        {
            if (barracksWindow != null)
            {
                barracksWindow.OpenWindow("history");
            }
            // UpdateNextFrame waits one frame before UpdateUI(true), so the framework's window
            // switch has taken effect when the tabs are recolored.
            StartCoroutine(UpdateNextFrame());
        }

        /// <summary>
        /// Opens the history window. It uses the framework list when one exists, registering a
        /// history entry first if needed, and otherwise toggles the window objects directly.
        /// </summary>
        public void OpenHistoryTab()
        {
            if (barracksWindow != null && barracksWindow.windows != null)
            {
                // A case-insensitive comparison, unlike the exact match in
                // RegisterHistoryMenuWindow, so an entry named "History" is also found here.
                int idx = barracksWindow.windows.FindIndex(x => x.Name.ToLower() == "history");
                if (idx == -1 && historyRoot != null)
                {
                    Button histBtn = sidebarContainer != null ? sidebarContainer.Find("History Button")?.GetComponent<Button>() : null;
                    barracksWindow.windows.Add(new bl_BarracksWindow.MenuWindow
                    {
                        Name = "history",
                        Window = historyRoot.gameObject,
                        OpenButton = histBtn,
                        Active = true
                    });
                    // The entry just appended is the last one, so its index is Count - 1.
                    idx = barracksWindow.windows.Count - 1;
                }
                if (idx != -1) barracksWindow.OpenWindow(idx);
            }
            else if (historyRoot != null)
            {
                // Without the framework list, the window is shown by hand. Every other child of
                // the windows container is deactivated, except those whose names contain
                // "Backdrop", and the history root is activated.
                if (windowsContainer != null)
                {
                    for (int i = 0; i < windowsContainer.childCount; i++)
                    {
                        Transform child = windowsContainer.GetChild(i);
                        if (child != historyRoot && !child.name.Contains("Backdrop"))
                            child.gameObject.SetActive(false);
                    }
                }
                historyRoot.gameObject.SetActive(true);
            }
            StartCoroutine(UpdateNextFrame());
        }

        /// <summary>
        /// Styles the divider between the first three tabs and the rest. The divider is found by a
        /// child whose name is a run of dashes.
        /// </summary>
        void StyleDivider()
        {
            if (sidebarContainer == null) return;

            // Returns when no child has exactly that name.
            Transform divider = sidebarContainer.Find("---------------");
            if (divider == null) return;

            RectTransform divRt = divider as RectTransform;
            // Height becomes 24 units and the width is kept.
            if (divRt != null) divRt.sizeDelta = new Vector2(divRt.sizeDelta.x, 24f);

            Image divImg = divider.GetComponentInChildren<Image>();
            if (divImg != null) divImg.color = borderDefault;

            var divLabel = EnsureChildTMP(divider, "DividerLabel");
            if (divLabel != null)
            {
                divLabel.text = "<color=#FF700D>//</color> <color=#4B6078>CARREIRA & RANK</color>";
                divLabel.font = tacticalFont ?? divLabel.font;
                divLabel.fontSize = 8.5f;
                divLabel.fontStyle = FontStyles.Bold;
                divLabel.characterSpacing = 1.5f;
                divLabel.alignment = TextAlignmentOptions.MidlineLeft;
                var lr = divLabel.rectTransform;
                lr.anchorMin = new Vector2(0f, 0.5f);
                lr.anchorMax = new Vector2(1f, 0.5f);
                lr.anchoredPosition = new Vector2(10f, 0f);
                lr.sizeDelta = new Vector2(-20f, 18f);
            }
        }

        /// <summary>
        /// Finds or clones one sidebar button, styles it, and records its handles in _tabs. Returns
        /// without recording anything when there is no button to find or copy, or the object has no
        /// Button.
        /// </summary>
        void BuildTab(string goName, string tabKey, string labelText, string breadcrumb, Sprite icon)
        {
            if (sidebarContainer == null) return;

            Transform trans = sidebarContainer.Find(goName);
            if (trans == null)
            {
                // Clone sources in order of preference: the ranking, level, then clan button. Only
                // a missing button is cloned; existing buttons are restyled in place.
                Transform sourceBtn = sidebarContainer.Find("Ranking Button") ?? sidebarContainer.Find("Level Button") ?? sidebarContainer.Find("Clan Button");
                if (sourceBtn != null)
                {
                    GameObject goTab = Instantiate(sourceBtn.gameObject, sidebarContainer);
                    goTab.name = goName;
                    trans = goTab.transform;
                }
                else return;
            }

            Button btn = trans.GetComponent<Button>();
            // Without a Button component nothing is styled and no TabData is added.
            if (btn == null) return;

            // Wire open history tab button
            if (tabKey == "history")
            {
                // RemoveAllListeners drops every runtime listener on the history button, including
                // any added by HookTabButtons or RegisterHistoryMenuWindow. Only OpenHistoryTab is
                // added back here.
                btn.onClick.RemoveAllListeners();
                btn.onClick.AddListener(OpenHistoryTab);
            }

            RectTransform btnRect = trans as RectTransform;
            // Each tab is 38 units tall, and its width comes from the existing layout.
            if (btnRect != null) btnRect.sizeDelta = new Vector2(btnRect.sizeDelta.x, 38f);

            Image btnMainBg = trans.GetComponent<Image>();
            if (btnMainBg != null)
            {
                if (chamferSprite != null)
                {
                    btnMainBg.sprite = chamferSprite;
                    btnMainBg.type = Image.Type.Sliced;
                }
                btnMainBg.color = cardDark;
            }

            // ColorBlock is a struct, so it is copied, modified and assigned back. Editing
            // btn.colors in place would not reach the button.
            var bColors = btn.colors;
            bColors.normalColor = cardDark;
            bColors.highlightedColor = new Color(0.12f, 0.17f, 0.25f, 0.98f);
            bColors.pressedColor = new Color(0.04f, 0.055f, 0.08f, 1f);
            // A non-interactable button shows the active fill, which matches UpdateUI treating a
            // non-interactable tab as selected.
            bColors.disabledColor = cardActive;
            bColors.colorMultiplier = 1f;
            btn.colors = bColors;

            Image border = null;
            Image tacticalBorder = EnsureChild<Image>(trans, "TacticalBorder");
            if (tacticalBorder != null)
            {
                if (chamferStroke != null) { tacticalBorder.sprite = chamferStroke; tacticalBorder.type = Image.Type.Sliced; }
                tacticalBorder.color = borderDefault;
                tacticalBorder.raycastTarget = false;
                SetFullStretch(tacticalBorder.rectTransform);
                border = tacticalBorder;
            }

            Image indicator = null;
            // A 3.5-unit orange bar on the tab's left edge. UpdateUI shows it only for the active
            // tab.
            Image activeInd = EnsureChild<Image>(trans, "ActiveIndicator");
            if (activeInd != null)
            {
                activeInd.color = accentOrange;
                activeInd.raycastTarget = false;
                var ir = activeInd.rectTransform;
                ir.anchorMin = new Vector2(0f, 0f);
                ir.anchorMax = new Vector2(0f, 1f);
                ir.pivot = new Vector2(0f, 0.5f);
                ir.anchoredPosition = Vector2.zero;
                ir.sizeDelta = new Vector2(3.5f, 0f);
                indicator = activeInd;
            }

            Image iconImg = null;
            // With a null sprite no TabIcon child is touched, and iconImage stays null in the
            // recorded TabData.
            if (icon != null)
            {
                Image tabIcon = EnsureChild<Image>(trans, "TabIcon");
                if (tabIcon != null)
                {
                    tabIcon.sprite = icon;
                    tabIcon.color = textMuted;
                    tabIcon.raycastTarget = false;
                    var ir = tabIcon.rectTransform;
                    ir.anchorMin = new Vector2(0f, 0.5f);
                    ir.anchorMax = new Vector2(0f, 0.5f);
                    ir.pivot = new Vector2(0.5f, 0.5f);
                    // The icon is centered 18 units from the left and spans 9 to 27. The label's
                    // 36-unit left offset leaves a gap after it.
                    ir.anchoredPosition = new Vector2(18f, 0f);
                    ir.sizeDelta = new Vector2(18f, 18f);
                    iconImg = tabIcon;
                }
            }

            // The first active text in the button's subtree becomes the label. For a cloned button
            // that is the source's text, which is rewritten here.
            TextMeshProUGUI label = trans.GetComponentInChildren<TextMeshProUGUI>();
            if (label != null)
            {
                label.text = labelText;
                label.font = tacticalFont ?? label.font;
                label.fontSize = 11f;
                label.fontStyle = FontStyles.Bold;
                label.characterSpacing = 1.5f;
                label.color = textSilver;
                label.alignment = TextAlignmentOptions.MidlineLeft;
                var lr = label.rectTransform;
                lr.anchorMin = new Vector2(0f, 0f);
                lr.anchorMax = new Vector2(1f, 1f);
                lr.offsetMin = new Vector2(36f, 0f);
                // The label fills the button, minus 36 units on the left for the icon and
                // indicator and 10 on the right.
                lr.offsetMax = new Vector2(-10f, 0f);
            }

            // Stores a copy of the struct. The handles inside reference scene objects, so UpdateUI
            // can still recolor them through the copy.
            _tabs.Add(new TabData
            {
                button = btn,
                background = btnMainBg,
                border = border,
                iconImage = iconImg,
                indicator = indicator != null ? indicator.gameObject : null,
                label = label,
                breadcrumb = breadcrumb,
                windowKey = tabKey
            });
        }

        /// <summary>
        /// Attaches OnTabClicked to every recorded tab button so a click triggers a full refresh on
        /// the next frame.
        /// </summary>
        void HookTabButtons()
        {
            foreach (var t in _tabs)
            {
                if (t.button == null) continue;
                // Removing first prevents a second Start-time hook from stacking a duplicate
                // listener.
                t.button.onClick.RemoveListener(OnTabClicked);
                t.button.onClick.AddListener(OnTabClicked);
            }
        }

        /// <summary>
        /// The framework handles the click itself. This listener only schedules the deferred
        /// restyle.
        /// </summary>
        void OnTabClicked() { StartCoroutine(UpdateNextFrame()); }

        /// <summary>
        /// Skips a frame with "yield return null" before forcing UpdateUI, so the tab highlight
        /// reflects the window state after the click.
        /// </summary>
        IEnumerator UpdateNextFrame() { yield return null; UpdateUI(true); }

        // ───────────────  PROFILE DOSSIER  ───────────────

        public void SetupProfileDossier()
        {
            // Also re-run by UpdateUI when a window whose name contains "profile" or "ident"
            // becomes active.
            if (profileRoot == null) return;

            Transform profTemplate = profileRoot.Find("Profile Template");
            // Every part of the dossier hangs off "Profile Template", so nothing is styled without
            // it.
            if (profTemplate == null) return;

            var dossBg = EnsureChild<Image>(profTemplate, "Dossier_Tactical_Backdrop");
            if (dossBg != null)
            {
                if (chamferSprite != null) { dossBg.sprite = chamferSprite; dossBg.type = Image.Type.Sliced; }
                dossBg.color = bgObsidian;
                dossBg.raycastTarget = false;
                dossBg.transform.SetAsFirstSibling();
                var r = dossBg.rectTransform;
                r.anchorMin = new Vector2(0.5f, 0.5f); r.anchorMax = new Vector2(0.5f, 0.5f); r.pivot = new Vector2(0.5f, 0.5f);
                r.anchoredPosition = new Vector2(0f, -15f);
                // A 900 × 345 panel centered 15 units below the template's center, spanning x -450
                // to 450 and y -187.5 to 157.5.
                r.sizeDelta = new Vector2(900f, 345f);

                var dossTop = EnsureChild<Image>(dossBg.transform, "HeaderLine");
                if (dossTop != null)
                {
                    dossTop.color = accentOrange;
                    dossTop.raycastTarget = false;
                    var tr = dossTop.rectTransform;
                    tr.anchorMin = new Vector2(0f, 1f); tr.anchorMax = new Vector2(1f, 1f); tr.pivot = new Vector2(0.5f, 1f);
                    tr.anchoredPosition = Vector2.zero; tr.sizeDelta = new Vector2(0f, 2f);
                }

                var dossHeader = EnsureChildTMP(dossBg.transform, "DossierTitle");
                if (dossHeader != null)
                {
                    dossHeader.text = "<color=#FF700D>// IDENTIDADE MILITAR //</color>  <size=12><color=#FFFFFF>DOSSIÊ DO OPERADOR</color></size>";
                    dossHeader.font = tacticalFont ?? dossHeader.font;
                    dossHeader.fontSize = 11f;
                    dossHeader.fontStyle = FontStyles.Bold;
                    dossHeader.characterSpacing = 1.5f;
                    var dr = dossHeader.rectTransform;
                    dr.anchorMin = new Vector2(0f, 1f); dr.anchorMax = new Vector2(1f, 1f); dr.pivot = new Vector2(0f, 1f);
                    dr.anchoredPosition = new Vector2(18f, -10f);
                    dr.sizeDelta = new Vector2(-36f, 24f);
                }
            }

            // Four boxes in two columns: width 260 at x -285, spanning -415 to -155, and width 300
            // at x 5, spanning -145 to 155. Upper boxes span y -30 to 120 and lower boxes -175 to
            // -55. The rank box at x 295 fills the third column from 165 to 425.
            StyleModuleBox(profTemplate.Find("Emblem Box"), new Vector2(-285f, 45f), new Vector2(260f, 150f), "// EMBLEMA DE COMBATE", "[ CLIQUE NA ABA EMBLEMA PARA TROCAR ]", iconEmblem);
            StyleModuleBox(profTemplate.Find("Clan Tag Box"), new Vector2(-285f, -115f), new Vector2(260f, 120f), "// ESQUADRÃO / CLÃ", "[ CLIQUE NA ABA CLÃ PARA GERENCIAR ]", iconClan);
            StyleModuleBox(profTemplate.Find("Calling Card Box"), new Vector2(5f, 45f), new Vector2(300f, 150f), "// CARTÃO DE IDENTIFICAÇÃO", "[ CLIQUE NA ABA CARTÃO PARA TROCAR ]", iconCard);
            StyleModuleBox(profTemplate.Find("Level Box"), new Vector2(5f, -115f), new Vector2(300f, 120f), "// PATENTE DE CARREIRA", "[ CLIQUE NA ABA PROGRESSÃO PARA DETALHES ]", iconProgress);

            // The rank box must exist before UpdateRankedDossierUI, which looks it up by path and
            // returns when it is missing.
            SetupCompetitiveRankModule(profTemplate);
            // Uses manager data in play mode and the built-in profile otherwise, so the box is
            // filled as soon as it is built.
            UpdateRankedDossierUI(GetRankedDataFallback());
        }

        /// <summary>
        /// Builds or reuses the rank box and its parts: header, season subtitle, medal frame, rank
        /// name, score, win/loss line, mini progress bar and history button. UpdateRankedDossierUI
        /// later fills these by their names.
        /// </summary>
        void SetupCompetitiveRankModule(Transform template)
        {
            Transform rankBox = template.Find("Ranked_Dossier_Box");
            // Created with an Image so the box can carry the chamfered card fill.
            if (rankBox == null)
            {
                GameObject go = new GameObject("Ranked_Dossier_Box", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
                go.transform.SetParent(template, false);
                rankBox = go.transform;
            }

            (rankBox as RectTransform).anchorMin = new Vector2(0.5f, 0.5f);
            (rankBox as RectTransform).anchorMax = new Vector2(0.5f, 0.5f);
            (rankBox as RectTransform).pivot = new Vector2(0.5f, 0.5f);
            (rankBox as RectTransform).anchoredPosition = new Vector2(295f, -18.5f);
            (rankBox as RectTransform).sizeDelta = new Vector2(260f, 283f);

            Image boxBg = rankBox.GetComponent<Image>();
            if (boxBg != null)
            {
                if (chamferSprite != null) { boxBg.sprite = chamferSprite; boxBg.type = Image.Type.Sliced; }
                boxBg.color = cardDark;
            }

            var boxOutline = EnsureChild<Image>(rankBox, "TacticalOutline");
            if (boxOutline != null)
            {
                if (chamferStroke != null) { boxOutline.sprite = chamferStroke; boxOutline.type = Image.Type.Sliced; }
                boxOutline.color = borderDefault;
                boxOutline.raycastTarget = false;
                SetFullStretch(boxOutline.rectTransform);
            }

            var boxHeaderBorder = EnsureChild<Image>(rankBox, "BoxAccentBar");
            if (boxHeaderBorder != null)
            {
                boxHeaderBorder.color = accentOrange;
                boxHeaderBorder.raycastTarget = false;
                var r = boxHeaderBorder.rectTransform;
                r.anchorMin = new Vector2(0f, 1f);
                r.anchorMax = new Vector2(1f, 1f);
                r.pivot = new Vector2(0.5f, 1f);
                r.anchoredPosition = Vector2.zero;
                r.sizeDelta = new Vector2(0f, 2.5f);
            }

            var header = EnsureChildTMP(rankBox, "RankHeader");
            if (header != null)
            {
                header.text = "<color=#FF700D>//</color> RANK COMPETITIVO";
                header.font = tacticalFont ?? header.font;
                header.fontSize = 10.5f;
                header.fontStyle = FontStyles.Bold;
                header.characterSpacing = 1.5f;
                header.color = Color.white;
                var r = header.rectTransform;
                r.anchorMin = new Vector2(0f, 1f);
                r.anchorMax = new Vector2(1f, 1f);
                r.pivot = new Vector2(0.5f, 1f);
                r.anchoredPosition = new Vector2(0f, -8f);
                r.sizeDelta = new Vector2(-20f, 18f);
            }

            var seasonSub = EnsureChildTMP(rankBox, "RankSeasonSubtitle");
            if (seasonSub != null)
            {
                seasonSub.text = "<color=#6A7E97>TEMPORADA 1 • CLASSIFICATÓRIA</color>";
                seasonSub.font = tacticalFont ?? seasonSub.font;
                seasonSub.fontSize = 7.5f;
                seasonSub.fontStyle = FontStyles.Bold;
                seasonSub.characterSpacing = 1f;
                var r = seasonSub.rectTransform;
                r.anchorMin = new Vector2(0f, 1f);
                r.anchorMax = new Vector2(1f, 1f);
                r.pivot = new Vector2(0.5f, 1f);
                r.anchoredPosition = new Vector2(0f, -24f);
                r.sizeDelta = new Vector2(-20f, 14f);
            }

            Transform medalContainer = rankBox.Find("MedalContainer");
            // The medal frame, mini progress bar and history button are positioned only when first
            // created. Existing ones keep whatever layout they already have.
            if (medalContainer == null)
            {
                GameObject go = new GameObject("MedalContainer", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
                go.transform.SetParent(rankBox, false);
                medalContainer = go.transform;
                (medalContainer as RectTransform).anchorMin = new Vector2(0.5f, 0.5f);
                (medalContainer as RectTransform).anchorMax = new Vector2(0.5f, 0.5f);
                (medalContainer as RectTransform).pivot = new Vector2(0.5f, 0.5f);
                (medalContainer as RectTransform).anchoredPosition = new Vector2(0f, 38f);
                (medalContainer as RectTransform).sizeDelta = new Vector2(66f, 66f);
            }

            Image medalBg = medalContainer.GetComponent<Image>();
            if (medalBg != null)
            {
                medalBg.color = new Color(0.03f, 0.045f, 0.07f, 0.90f);
                medalBg.raycastTarget = false;
            }

            // The medal image fills its frame minus a 2-unit border on each side. Its sprite is
            // set later by UpdateRankedDossierUI.
            Image medalImg = EnsureChild<Image>(medalContainer, "MedalImage");
            if (medalImg != null)
            {
                medalImg.raycastTarget = false;
                SetFullStretch(medalImg.rectTransform, new Vector2(2f, 2f), new Vector2(-2f, -2f));
            }

            var rankNameTxt = EnsureChildTMP(rankBox, "RankNameText");
            if (rankNameTxt != null)
            {
                rankNameTxt.font = tacticalFont ?? rankNameTxt.font;
                rankNameTxt.fontSize = 13f;
                rankNameTxt.fontStyle = FontStyles.Bold;
                rankNameTxt.characterSpacing = 1.5f;
                rankNameTxt.alignment = TextAlignmentOptions.Center;
                var r = rankNameTxt.rectTransform;
                r.anchorMin = new Vector2(0f, 0.5f);
                r.anchorMax = new Vector2(1f, 0.5f);
                r.pivot = new Vector2(0.5f, 0.5f);
                // Name, score and win/loss lines sit below the box center at y -6, -28 and -48.
                // They stack under the medal, which is centered at +38.
                r.anchoredPosition = new Vector2(0f, -6f);
                r.sizeDelta = new Vector2(-16f, 22f);
            }

            var rankScoreTxt = EnsureChildTMP(rankBox, "RankScoreText");
            if (rankScoreTxt != null)
            {
                rankScoreTxt.font = tacticalFont ?? rankScoreTxt.font;
                rankScoreTxt.fontSize = 13.5f;
                rankScoreTxt.fontStyle = FontStyles.Bold;
                rankScoreTxt.alignment = TextAlignmentOptions.Center;
                rankScoreTxt.color = accentGold;
                var r = rankScoreTxt.rectTransform;
                r.anchorMin = new Vector2(0f, 0.5f);
                r.anchorMax = new Vector2(1f, 0.5f);
                r.pivot = new Vector2(0.5f, 0.5f);
                r.anchoredPosition = new Vector2(0f, -28f);
                r.sizeDelta = new Vector2(-16f, 22f);
            }

            var winLossTxt = EnsureChildTMP(rankBox, "WinLossText");
            if (winLossTxt != null)
            {
                winLossTxt.font = tacticalFont ?? winLossTxt.font;
                winLossTxt.fontSize = 9.5f;
                winLossTxt.fontStyle = FontStyles.Normal;
                winLossTxt.alignment = TextAlignmentOptions.Center;
                var r = winLossTxt.rectTransform;
                r.anchorMin = new Vector2(0f, 0.5f);
                r.anchorMax = new Vector2(1f, 0.5f);
                r.pivot = new Vector2(0.5f, 0.5f);
                r.anchoredPosition = new Vector2(0f, -48f);
                r.sizeDelta = new Vector2(-16f, 18f);
            }

            // A 4-unit-high bar, 210 units wide, whose Fill child's right anchor expresses
            // progress as a fraction.
            Transform progContainer = rankBox.Find("MiniProgressBar");
            if (progContainer == null)
            {
                GameObject go = new GameObject("MiniProgressBar", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
                go.transform.SetParent(rankBox, false);
                progContainer = go.transform;
                (progContainer as RectTransform).anchorMin = new Vector2(0.5f, 0.5f);
                (progContainer as RectTransform).anchorMax = new Vector2(0.5f, 0.5f);
                (progContainer as RectTransform).pivot = new Vector2(0.5f, 0.5f);
                (progContainer as RectTransform).anchoredPosition = new Vector2(0f, -65f);
                (progContainer as RectTransform).sizeDelta = new Vector2(210f, 4f);
            }

            Image progBg = progContainer.GetComponent<Image>();
            if (progBg != null)
            {
                progBg.color = new Color(0.04f, 0.06f, 0.09f, 0.95f);
                progBg.raycastTarget = false;
            }

            Image progFill = EnsureChild<Image>(progContainer, "Fill");
            if (progFill != null)
            {
                progFill.color = accentOrange;
                progFill.raycastTarget = false;
                var r = progFill.rectTransform;
                r.anchorMin = new Vector2(0f, 0f);
                // Starts at 0.68 of the width. UpdateRankedDossierUI overwrites this right anchor
                // with the real progress.
                r.anchorMax = new Vector2(0.68f, 1f);
                r.offsetMin = Vector2.zero;
                r.offsetMax = Vector2.zero;
            }

            // A button along the bottom edge, 10 units up, that opens the history tab.
            Transform btnHist = rankBox.Find("Btn_ViewMatchHistory");
            if (btnHist == null)
            {
                GameObject go = new GameObject("Btn_ViewMatchHistory", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image), typeof(Button));
                go.transform.SetParent(rankBox, false);
                btnHist = go.transform;
                (btnHist as RectTransform).anchorMin = new Vector2(0.5f, 0f);
                (btnHist as RectTransform).anchorMax = new Vector2(0.5f, 0f);
                (btnHist as RectTransform).pivot = new Vector2(0.5f, 0f);
                (btnHist as RectTransform).anchoredPosition = new Vector2(0f, 10f);
                (btnHist as RectTransform).sizeDelta = new Vector2(218f, 30f);
            }

            Image histBtnBg = btnHist.GetComponent<Image>();
            if (histBtnBg != null)
            {
                if (chamferSprite != null) { histBtnBg.sprite = chamferSprite; histBtnBg.type = Image.Type.Sliced; }
                histBtnBg.color = new Color(0.10f, 0.13f, 0.19f, 0.98f);
            }

            Button histBt = btnHist.GetComponent<Button>();
            if (histBt != null)
            {
                var histBtnColors = histBt.colors;
                histBtnColors.normalColor = new Color(0.1f, 0.13f, 0.19f, 0.98f);
                histBtnColors.highlightedColor = new Color(0.20f, 0.14f, 0.06f, 1f);
                histBtnColors.pressedColor = new Color(0.05f, 0.06f, 0.08f, 1f);
                histBt.colors = histBtnColors;
                // A Button's transition tints its target graphic by multiplying with the Image
                // color. Setting the image to white makes the ColorBlock colors show as given.
                if (histBtnBg != null && histBt.targetGraphic == histBtnBg) histBtnBg.color = Color.white;

                // Removing before adding keeps exactly one OpenHistoryTab listener across repeated
                // setups.
                histBt.onClick.RemoveListener(OpenHistoryTab);
                histBt.onClick.AddListener(OpenHistoryTab);
            }

            var btnHistTxt = EnsureChildTMP(btnHist, "BtnLabel");
            if (btnHistTxt != null)
            {
                btnHistTxt.text = "<color=#FF700D>>></color>  <b>VER HISTÓRICO DE PARTIDAS</b>";
                btnHistTxt.font = tacticalFont ?? btnHistTxt.font;
                btnHistTxt.fontSize = 9.5f;
                btnHistTxt.fontStyle = FontStyles.Bold;
                btnHistTxt.color = Color.white;
                btnHistTxt.alignment = TextAlignmentOptions.Center;
                btnHistTxt.characterSpacing = 1.0f;
                SetFullStretch(btnHistTxt.rectTransform);
            }
        }

        /// <summary>
        /// Fills the rank box from ranked data. Returns when the box has not been built, and uses
        /// the fallback profile when data is null.
        /// </summary>
        public void UpdateRankedDossierUI(ZENDAVO.Runtime.Ranked.LansaFenPlayerRankedData data)
        {
            if (profileRoot == null) return;

            Transform rankBox = profileRoot.Find("Profile Template/Ranked_Dossier_Box");
            if (rankBox == null) return;

            // This null check comes after the box lookup, so a missing box returns before any
            // fallback data is built.
            if (data == null) data = GetRankedDataFallback();

            Color rankCol = new Color(1.0f, 0.75f, 0.1f);
            // The hex string from the data, for example "#FF4500", sets the accent, rank name and
            // progress colors. The gold default applies only when the string is null or empty.
            if (!string.IsNullOrEmpty(data.color)) ColorUtility.TryParseHtmlString(data.color, out rankCol);

            var accent = rankBox.Find("BoxAccentBar")?.GetComponent<Image>();
            if (accent != null) accent.color = rankCol;

            var img = rankBox.Find("MedalContainer/MedalImage")?.GetComponent<Image>();
            if (img != null)
            {
                Sprite medalSpr = null;
                // The medal sprite is looked up in order: the manager's GetRankedSprite, then
                // Resources "Ranked/<medal_id>", then Resources "Ranked/35".
                if (ZENDAVO.Runtime.Ranked.bl_LansaFenRankedManager.Instance != null)
                    medalSpr = ZENDAVO.Runtime.Ranked.bl_LansaFenRankedManager.Instance.GetRankedSprite(data.medal_id);
                
                if (medalSpr == null)
                    medalSpr = Resources.Load<Sprite>($"Ranked/{data.medal_id}") ?? Resources.Load<Sprite>("Ranked/35");

                // When none of the sources yields a sprite, the image keeps whatever sprite and
                // state it already had.
                if (medalSpr != null)
                {
                    img.sprite = medalSpr;
                    img.color = Color.white;
                    img.enabled = true;
                }
            }

            var ranktxt = rankBox.Find("RankNameText")?.GetComponent<TextMeshProUGUI>();
            if (ranktxt != null)
            {
                // While calibrating, the text shows placements done out of 5, for example
                // "CALIBRANDO (3/5)". Otherwise it shows the medal name in upper case.
                ranktxt.text = data.is_calibrating ? $"CALIBRANDO ({data.placement_done}/5)" : data.medal_name.ToUpper();
                ranktxt.color = rankCol;
            }

            var scoretxt = rankBox.Find("RankScoreText")?.GetComponent<TextMeshProUGUI>();
            if (scoretxt != null)
            {
                // N0 groups thousands by the current culture, so 4217 shows as "4,217" under
                // en-US.
                scoretxt.text = $"<b>{data.rank_score:N0}</b> <size=10><color=#AAAAAA>RP</color></size>";
            }

            var recordtxt = rankBox.Find("WinLossText")?.GetComponent<TextMeshProUGUI>();
            if (recordtxt != null)
            {
                recordtxt.text = $"<color=#81C784><b>{data.win_count}</b>V</color> <color=#4A5A6A>|</color> <color=#E57373><b>{data.lose_count}</b>D</color>  <color=#888888>({data.win_rate:F0}% WR)</color>";
            }

            var pbar = rankBox.Find("MiniProgressBar/Fill")?.GetComponent<Image>();
            if (pbar != null)
            {
                pbar.color = rankCol;
                // Clamp01 keeps the fill inside the bar: 150 gives 1 and -5 gives 0.
                float prog = Mathf.Clamp01(data.progress_percent / 100f);
                // The fill's width is the real progress: 68 gives 0.68, 3 gives 0.03.
                pbar.rectTransform.anchorMax = new Vector2(prog, 1);
            }
        }

        /// <summary>
        /// Places one module box by center position and size, then gives it a chamfered card,
        /// outline, neutral accent bar, retitled header and hint line.
        /// </summary>
        void StyleModuleBox(Transform boxTr, Vector2 pos, Vector2 size, string header, string hint, Sprite icon)
        {
            if (boxTr == null) return;

            RectTransform rt = boxTr as RectTransform;
            if (rt != null)
            {
                rt.anchorMin = new Vector2(0.5f, 0.5f);
                rt.anchorMax = new Vector2(0.5f, 0.5f);
                rt.pivot = new Vector2(0.5f, 0.5f);
                rt.anchoredPosition = pos;
                rt.sizeDelta = size;
            }
            
            Image boxBg = boxTr.GetComponent<Image>();
            if (boxBg != null)
            {
                if (chamferSprite != null) { boxBg.sprite = chamferSprite; boxBg.type = Image.Type.Sliced; }
                boxBg.color = cardDark;
            }

            var boxOutline = EnsureChild<Image>(boxTr, "TacticalOutline");
            if (boxOutline != null)
            {
                if (chamferStroke != null) { boxOutline.sprite = chamferStroke; boxOutline.type = Image.Type.Sliced; }
                boxOutline.color = borderDefault;
                boxOutline.raycastTarget = false;
                SetFullStretch(boxOutline.rectTransform);
            }

            var boxHeaderBorder = EnsureChild<Image>(boxTr, "BoxAccentBar");
            if (boxHeaderBorder != null)
            {
                // The module boxes use a neutral border-colored accent. UpdateRankedDossierUI
                // recolors only the rank box's accent bar to the rank color.
                boxHeaderBorder.color = new Color(borderDefault.r, borderDefault.g, borderDefault.b, 0.9f);
                boxHeaderBorder.raycastTarget = false;
                var r = boxHeaderBorder.rectTransform;
                r.anchorMin = new Vector2(0f, 1f);
                r.anchorMax = new Vector2(1f, 1f);
                r.pivot = new Vector2(0.5f, 1f);
                r.anchoredPosition = Vector2.zero;
                r.sizeDelta = new Vector2(0f, 2f);
            }

            // The title is the box's existing "Text (1)" child. Its text is replaced by the header
            // argument.
            Transform titleObj = boxTr.Find("Text (1)");
            if (titleObj != null)
            {
                TextMeshProUGUI t = titleObj.GetComponent<TextMeshProUGUI>();
                if (t != null)
                {
                    t.text = header;
                    t.font = tacticalFont ?? t.font;
                    t.fontSize = 10f;
                    t.fontStyle = FontStyles.Bold;
                    t.color = accentOrange;
                    t.characterSpacing = 1.5f;
                    var r = t.rectTransform;
                    r.anchorMin = new Vector2(0f, 1f);
                    r.anchorMax = new Vector2(1f, 1f);
                    r.pivot = new Vector2(0.5f, 1f);
                    r.anchoredPosition = new Vector2(0f, -6f);
                    r.sizeDelta = new Vector2(-20f, 20f);
                }

                Transform imgObj = titleObj.Find("Image");
                // Hides the icon image next to the old title.
                if (imgObj != null) imgObj.gameObject.SetActive(false);
            }

            // The hint sits 5 units above the box's bottom edge, across its width minus 8 units on
            // each side.
            var hintObj = EnsureChildTMP(boxTr, "BoxActionHint");
            if (hintObj != null)
            {
                hintObj.text = hint;
                hintObj.font = tacticalFont ?? hintObj.font;
                hintObj.fontSize = 7.5f;
                hintObj.fontStyle = FontStyles.Normal;
                hintObj.color = textMuted;
                hintObj.alignment = TextAlignmentOptions.Center;
                hintObj.characterSpacing = 1.0f;
                var r = hintObj.rectTransform;
                r.anchorMin = new Vector2(0f, 0f);
                r.anchorMax = new Vector2(1f, 0f);
                r.pivot = new Vector2(0.5f, 0f);
                r.anchoredPosition = new Vector2(0f, 5f);
                r.sizeDelta = new Vector2(-16f, 16f);
            }
        }

        // ───────────────  UPDATE & DYNAMIC INPUT  ───────────────

        public void UpdateUI(bool force)
        {
            // Without the framework or its window list there is nothing to compare against, so
            // even FormatXP is skipped.
            if (barracksWindow == null || barracksWindow.windows == null) return;

            int active = barracksWindow.CurrentWindow;
            // When the polled window is unchanged, only the XP label is reformatted. This keeps
            // the 0.12 s poll cheap.
            if (!force && active == _lastActive)
            {
                FormatXP();
                return;
            }
            // Remembered before the work below, so the next non-forced poll with the same window
            // takes the cheap path.
            _lastActive = active;

            if (active >= 0 && active < barracksWindow.windows.Count)
            {
                string wName = barracksWindow.windows[active].Name.ToLower();
                // Only the matching window's setup re-runs, chosen by substring in this order:
                // "level", "rank", "clan", then "profile" or "ident". A name containing both
                // "rank" and "clan" goes to the ranking setup. A window named "history" matches
                // none.
                if (wName.Contains("level")) SetupProgressHub();
                else if (wName.Contains("rank")) SetupRankingWindow();
                else if (wName.Contains("clan")) SetupClanWindow();
                else if (wName.Contains("profile") || wName.Contains("ident")) SetupProfileDossier();
            }

            for (int i = 0; i < _tabs.Count; i++)
            {
                var tab = _tabs[i];
                if (tab.button == null) continue;

                // A tab counts as active when its button is not interactable, or when the current
                // window's OpenButton is that same button.
                bool isActive = !tab.button.interactable;
                if (!isActive && active >= 0 && active < barracksWindow.windows.Count)
                    isActive = barracksWindow.windows[active].OpenButton == tab.button;

                if (tab.indicator != null) tab.indicator.SetActive(isActive);
                if (tab.background != null) tab.background.color = isActive ? cardActive : cardDark;
                if (tab.border != null) tab.border.color = isActive ? borderActive : borderDefault;
                if (tab.label != null)
                {
                    tab.label.color = isActive ? Color.white : textSilver;
                    tab.label.fontStyle = isActive ? FontStyles.Bold : FontStyles.Normal;
                }
                if (tab.iconImage != null)
                    tab.iconImage.color = isActive ? accentOrange : textMuted;

                // When several tabs count as active, the last one in _tabs order sets the title.
                if (isActive && windowTitleText != null)
                    windowTitleText.text = tab.breadcrumb;
            }

            // Runs on the forced path too, so a freshly shown progress window gets its formatted
            // XP in the same pass.
            FormatXP();
        }

        void FormatXP()
        {
            // Does nothing while the progress window is hidden, so polling costs little on other
            // tabs.
            if (progressRoot == null || !progressRoot.gameObject.activeInHierarchy) return;

            TextMeshProUGUI xp = null;
            for (int i = 0; i < progressRoot.childCount; i++)
            {
                Transform child = progressRoot.GetChild(i);
                if (child.name.Contains("LevelProgress"))
                {
                    xp = child.Find("Level Progression/Progress/Text")?.GetComponent<TextMeshProUGUI>();
                    break;
                }
            }
            if (xp == null) return;

            string txt = xp.text;
            // The comma check stops reformatting text already produced here, whose N0 numbers of
            // 1000 or more carry group separators. A smaller rewritten value still fails to parse
            // because of its tags, so it is left unchanged.
            if (string.IsNullOrEmpty(txt) || txt.Contains(",") || !txt.Contains("/")) return;

            string[] parts = txt.Split('/');
            if (parts.Length < 2) return;

            // Example: "1200 / 5000 XP" splits into "1200" and "5000 XP".
            string cur = parts[0].Trim();
            string max = parts[1].Trim();

            // "XP" is removed first, so "1200XP" also parses. The maximum is the first
            // space-separated word, "5000".
            if (long.TryParse(cur.Replace("XP", "").Trim(), out long current))
            {
                // An unparsable maximum leaves the text as it was.
                string[] maxSplit = max.Split(' ');
                if (maxSplit.Length > 0 && long.TryParse(maxSplit[0].Trim(), out long maxVal))
                {
                    // 1200 of 5000 gives 0.24, shown as "(24%)". A current value above the maximum
                    // clamps to 100%, and a maximum of 0 also shows 100%.
                    float pct = maxVal > 0 ? Mathf.Clamp01((float)current / maxVal) * 100f : 100f;
                    xp.text = $"<color=#FFFFFF><b>{current:N0}</b></color> / <color=#8899AA>{maxVal:N0} XP</color>  <color=#FFB800>({pct:F0}%)</color>";
                }
            }
        }

        // ─────────────────────  HELPERS FOR AUTOMATIC DYNAMIC UI GENERATION  ───────────────────────

        static T EnsureChild<T>(Transform parent, string childName) where T : Component
        {
            // Find with a plain name searches only direct children, and the first child with that
            // name wins. Creating only on a miss is what makes every setup pass repeatable without
            // duplicates.
            Transform t = parent.Find(childName);
            if (t == null)
            {
                // A CanvasRenderer is included so a Graphic such as Image can draw. T is added
                // just below if it is not already present.
                GameObject go = new GameObject(childName, typeof(RectTransform), typeof(CanvasRenderer));
                go.transform.SetParent(parent, false);
                t = go.transform;
            }
            T c = t.GetComponent<T>();
            // An existing child missing T gets it added, so the returned component is never null.
            if (c == null) c = t.gameObject.AddComponent<T>();
            return c;
        }

        static TextMeshProUGUI EnsureChildTMP(Transform parent, string childName)
        {
            // Same find-or-create rule as EnsureChild, specialised for text.
            Transform t = parent.Find(childName);
            if (t == null)
            {
                // No CanvasRenderer is added here because TextMeshProUGUI, as a Graphic, brings
                // one itself when it is added.
                GameObject go = new GameObject(childName, typeof(RectTransform));
                go.transform.SetParent(parent, false);
                t = go.transform;
            }
            TextMeshProUGUI c = t.GetComponent<TextMeshProUGUI>();
            if (c == null) c = t.gameObject.AddComponent<TextMeshProUGUI>();
            return c;
        }

        static void SetFullStretch(RectTransform rt, Vector2 minOffset = default, Vector2 maxOffset = default)
        {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            // Both offsets default to zero, so the rect matches its parent. A negative min with a
            // positive max grows it past the edges, and the reverse insets it.
            rt.offsetMin = minOffset;
            rt.offsetMax = maxOffset;
        }

        void ApplyTMPHeader(Transform tr, string text, float fontSize, Color color)
        {
            // Returns when the transform or its text component is missing, so callers can pass
            // Find results directly.
            if (tr == null) return;
            TextMeshProUGUI t = tr.GetComponent<TextMeshProUGUI>();
            if (t == null) return;
            t.text = text;
            t.font = tacticalFont ?? t.font;
            t.fontSize = fontSize;
            t.fontStyle = FontStyles.Bold;
            t.color = color;
            t.characterSpacing = 1.5f;

            // Hides an "Image" child next to the header.
            Transform img = tr.Find("Image");
            if (img != null) img.gameObject.SetActive(false);
        }

        /// <summary>
        /// Restyles existing text without changing its content. A font size of 0 or less keeps the
        /// current size.
        /// </summary>
        void ApplyTMPStyle(Transform tr, Color color, float fontSize, FontStyles style)
        {
            if (tr == null) return;
            TextMeshProUGUI t = tr.GetComponent<TextMeshProUGUI>();
            if (t == null) return;
            t.font = tacticalFont ?? t.font;
            t.color = color;
            t.fontStyle = style;
            // This is where the -1 passed by StyleLevelList and StyleUnlocks keeps each label's
            // own size.
            if (fontSize > 0) t.fontSize = fontSize;
        }

        // ─────────────────────────  EMBLEMS GALLERY BACKDROP  ─────────────────────────
        public void SetupEmblemsWindow()
        {
            // Looks the "Avatars" window up again in case emblemRoot is still null, then gives it
            // the standard backdrop and orange header line.
            if (emblemRoot == null && windowsContainer != null)
            {
                Transform emblemTr = windowsContainer.Find("Avatars");
                if (emblemTr != null) emblemRoot = emblemTr as RectTransform;
            }
            if (emblemRoot == null) return;

            var backdrop = EnsureChild<Image>(emblemRoot, "Emblems_Tactical_Backdrop");
            if (backdrop != null)
            {
                backdrop.color = bgObsidian;
                backdrop.raycastTarget = false;
                SetFullStretch(backdrop.rectTransform);
                backdrop.transform.SetAsFirstSibling();

                var headerLine = EnsureChild<Image>(backdrop.transform, "HeaderLine");
                if (headerLine != null)
                {
                    headerLine.color = accentOrange;
                    headerLine.raycastTarget = false;
                    var r = headerLine.rectTransform;
                    r.anchorMin = new Vector2(0f, 1f); r.anchorMax = new Vector2(1f, 1f); r.pivot = new Vector2(0.5f, 1f);
                    r.anchoredPosition = Vector2.zero; r.sizeDelta = new Vector2(0f, 2.5f);
                }
            }
        }

        // ─────────────────────────  CALLING CARDS GALLERY BACKDROP  ─────────────────────────
        public void SetupCallingCardsWindow()
        {
            // Same pattern as SetupEmblemsWindow, applied to the "Calling Cards" window.
            if (callingCardRoot == null && windowsContainer != null)
            {
                Transform cardTr = windowsContainer.Find("Calling Cards");
                if (cardTr != null) callingCardRoot = cardTr as RectTransform;
            }
            if (callingCardRoot == null) return;

            var backdrop = EnsureChild<Image>(callingCardRoot, "Cards_Tactical_Backdrop");
            if (backdrop != null)
            {
                backdrop.color = bgObsidian;
                backdrop.raycastTarget = false;
                SetFullStretch(backdrop.rectTransform);
                backdrop.transform.SetAsFirstSibling();

                var headerLine = EnsureChild<Image>(backdrop.transform, "HeaderLine");
                if (headerLine != null)
                {
                    headerLine.color = accentOrange;
                    headerLine.raycastTarget = false;
                    var r = headerLine.rectTransform;
                    r.anchorMin = new Vector2(0f, 1f); r.anchorMax = new Vector2(1f, 1f); r.pivot = new Vector2(0.5f, 1f);
                    r.anchoredPosition = Vector2.zero; r.sizeDelta = new Vector2(0f, 2.5f);
                }
            }
        }
    }
}
