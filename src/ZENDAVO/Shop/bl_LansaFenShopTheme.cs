/*
 * Restyles a shop user interface in place by finding named children under this object and setting
 * their colours, sprites, fonts, texts and RectTransform layout. ApplyTheme is the single entry
 * point: it fills any missing font and sprite references by name lookup, then runs one or more
 * styling passes depending on which named children exist. The passes share the palette fields and
 * the three asset references, and they reuse small helpers that create or reuse outline, accent
 * and header children by name. Because every helper looks up before it creates, calling ApplyTheme
 * repeatedly updates the same objects instead of adding duplicates.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace ZENDAVO.Shop
{
    /// <summary>
    /// ExecuteAlways makes Awake, OnEnable and Start run in edit mode as well, so the theme is
    /// written into the open scene or prefab while editing, not only at play time.
    /// </summary>
    [ExecuteAlways]
    public class bl_LansaFenShopTheme : MonoBehaviour
    {
        /// <summary>
        /// Serialized palette; the initialisers only seed new component instances, and values saved
        /// in the inspector win afterwards. Each styling pass reads these colours at the moment it
        /// runs, so edits take effect on the next ApplyTheme.
        /// </summary>
        [Header("Tactical Palette")]
        public Color bgObsidian = new Color(0.028f, 0.038f, 0.055f, 0.96f);
        public Color panelCardDark = new Color(0.055f, 0.075f, 0.115f, 0.94f);
        /// <summary>
        /// Used at full alpha for the item name strip, and with its alpha replaced by 0.35 for an
        /// item's overlay.
        /// </summary>
        public Color panelCardInner = new Color(0.038f, 0.05f, 0.075f, 0.92f);
        /// <summary>
        /// Colour for every chamfer stroke outline and for Outline effects on secondary cards.
        /// </summary>
        public Color panelBorder = new Color(0.16f, 0.22f, 0.32f, 0.8f);
        public Color accentOrange = new Color(1.0f, 0.44f, 0.05f, 1.0f);
        public Color accentCyan = new Color(0.0f, 0.88f, 1.0f, 1.0f);
        public Color accentGold = new Color(1.0f, 0.76f, 0.12f, 1.0f);
        public Color accentGreen = new Color(0.0f, 0.95f, 0.55f, 1.0f);
        public Color textSilver = new Color(0.88f, 0.92f, 0.96f, 0.98f);
        /// <summary>
        /// Used only for an item's TypeText line.
        /// </summary>
        public Color textMuted = new Color(0.48f, 0.55f, 0.65f, 0.85f);

        /// <summary>
        /// One fill colour per stat bar, matched by StyleShopUI to the four InfoPanel fields in
        /// order: Field, Field (1), Field (2), Field (3).
        /// </summary>
        [Header("Stat Bars")]
        public Color statTrackColor = new Color(0.05f, 0.07f, 0.1f, 1.0f);
        public Color statFillDamage = new Color(1.0f, 0.28f, 0.34f, 1.0f);
        public Color statFillFireRate = new Color(1.0f, 0.62f, 0.11f, 1.0f);
        public Color statFillAccuracy = new Color(0.0f, 0.9f, 1.0f, 1.0f);
        public Color statFillWeight = new Color(0.0f, 0.95f, 0.55f, 1.0f);

        /// <summary>
        /// When left empty these are filled by LoadAssetsIfNeeded; when still empty after the
        /// search, texts keep their current font and images keep their current sprite.
        /// </summary>
        [Header("Assets Reference")]
        public TMP_FontAsset tacticalFont;
        /// <summary>
        /// Filled shape applied with Image.Type.Sliced to panels and buttons.
        /// </summary>
        public Sprite chamferSprite;
        /// <summary>
        /// Stroke-only shape laid over panels as an outline child, also sliced.
        /// </summary>
        public Sprite chamferStroke;

        /// <summary>
        /// Awake, OnEnable and Start all apply the theme; since the helpers reuse existing children
        /// and components, running it two or three times in a row leaves one set of added objects.
        /// </summary>
        private void Awake()
        {
            LoadAssetsIfNeeded();
            ApplyTheme();
        }

        private void OnEnable()
        {
            LoadAssetsIfNeeded();
            ApplyTheme();
        }

        /// <summary>
        /// Start runs once after the first OnEnable, so the layout is applied again after other
        /// components have run their own Awake and OnEnable.
        /// </summary>
        private void Start()
        {
            ApplyTheme();
        }

        /// <summary>
        /// Only null fields are searched for, so references set in the inspector are never
        /// replaced.
        /// </summary>
        public void LoadAssetsIfNeeded()
        {
            if (tacticalFont == null)
            {
                // FindObjectsOfTypeAll returns every loaded font asset, including ones not placed
                // in a scene; the first whose name contains either fragment wins, so when several
                // match, the choice follows the array order.
                TMP_FontAsset[] fonts = Resources.FindObjectsOfTypeAll<TMP_FontAsset>();
                foreach (var f in fonts)
                {
                    if (f != null && (f.name.Contains("THBold") || f.name.Contains("Khula-Bold")))
                    {
                        tacticalFont = f;
                        break;
                    }
                }
            }

            // Runs when either sprite is missing; one pass over all loaded sprites fills both.
            if (chamferSprite == null || chamferStroke == null)
            {
                Sprite[] all = Resources.FindObjectsOfTypeAll<Sprite>();
                foreach (var s in all)
                {
                    if (s == null) continue;
                    // No break here because two names are being looked for; the null checks keep
                    // the first exact match of each, so later sprites with the same name do not
                    // overwrite it.
                    if (chamferSprite == null && s.name == "quad-side-45") chamferSprite = s;
                    if (chamferStroke == null && s.name == "quad-side-stroke-45px") chamferStroke = s;
                }
            }
        }

        /// <summary>
        /// The context menu entry lets the theme be applied by hand from the inspector, on top of
        /// the automatic lifecycle calls.
        /// </summary>
        [ContextMenu("Apply LansaFen Shop Theme")]
        public void ApplyTheme()
        {
            // Asset lookup is repeated here so a manual call from the context menu also works when
            // the references were cleared after Awake.
            LoadAssetsIfNeeded();

            // The three checks are independent, so a root that holds children from more than one
            // group is styled by each matching pass in turn.
            if (transform.Find("Content/LeftPanel") != null || transform.Find("Content/ShopPanel") != null)
            {
                StyleShopUI();
            }

            // Bottom Notification is styled inside StyleShopScreens but is not part of this test,
            // so on a root that only has Bottom Notification it stays unstyled.
            if (transform.Find("Checkout") != null || transform.Find("After Purchase") != null || transform.Find("Coins Pack Window") != null)
            {
                StyleShopScreens();
            }

            // Both NameBack and BuyUI must exist, which identifies a root that is a single shop
            // item rather than the whole shop.
            if (transform.Find("NameBack") != null && transform.Find("BuyUI") != null)
            {
                StyleShopItem();
            }
        }

        private void StyleShopUI()
        {
            // 1. Background & Top Status Horizon Line
            Transform bgTr = transform.Find("Content/Background");
            if (bgTr != null)
            {
                Image bgImg = bgTr.GetComponent<Image>();
                if (bgImg != null) bgImg.color = bgObsidian;

                // The line is created on the first run and reused after that; a 2.5 unit tall
                // strip anchored to the full top edge of the background.
                Image horizonLine = EnsureChild<Image>(bgTr, "TacticalHorizonLine");
                if (horizonLine != null)
                {
                    horizonLine.color = accentOrange;
                    // Added children are appended after existing siblings and so draw on top;
                    // turning off raycastTarget keeps them from swallowing clicks meant for the
                    // controls underneath.
                    horizonLine.raycastTarget = false;
                    RectTransform lineRt = horizonLine.rectTransform;
                    lineRt.anchorMin = new Vector2(0f, 1f);
                    lineRt.anchorMax = new Vector2(1f, 1f);
                    lineRt.pivot = new Vector2(0.5f, 1f);
                    lineRt.anchoredPosition = Vector2.zero;
                    lineRt.sizeDelta = new Vector2(0f, 2.5f);
                }
            }

            // 2. Left Panel styling
            Transform leftPanelTr = transform.Find("Content/LeftPanel");
            if (leftPanelTr != null)
            {
                RectTransform leftRt = leftPanelTr.GetComponent<RectTransform>();
                if (leftRt != null)
                {
                    // Anchors pin the panel to the left edge and stretch it vertically: it is 340
                    // wide, 24 in from the left, and 115 shorter than its parent, and with the
                    // pivot at mid-height the loss splits as 57.5 at top and 57.5 at bottom.
                    leftRt.anchorMin = new Vector2(0f, 0f);
                    leftRt.anchorMax = new Vector2(0f, 1f);
                    leftRt.pivot = new Vector2(0f, 0.5f);
                    leftRt.anchoredPosition = new Vector2(24f, 0f);
                    leftRt.sizeDelta = new Vector2(340f, -115f);
                }

                Image leftImg = leftPanelTr.GetComponent<Image>();
                if (leftImg != null)
                {
                    // The sprite is swapped only if one was found; the colour is set either way,
                    // so without the sprite the existing image is just recoloured.
                    if (chamferSprite != null)
                    {
                        leftImg.sprite = chamferSprite;
                        leftImg.type = Image.Type.Sliced;
                    }
                    leftImg.color = panelCardDark;
                }

                Image leftOutline = EnsureChild<Image>(leftPanelTr, "TacticalOutline");
                if (leftOutline != null)
                {
                    if (chamferStroke != null)
                    {
                        leftOutline.sprite = chamferStroke;
                        leftOutline.type = Image.Type.Sliced;
                    }
                    leftOutline.color = panelBorder;
                    leftOutline.raycastTarget = false;
                    // The outline fills the panel exactly, so the stroke sprite traces the panel's
                    // chamfered edge.
                    SetFullStretch(leftOutline.rectTransform);
                }

                // Same 2.5 unit top strip as the horizon line, here pinned to the top of the left
                // panel.
                Image leftAccent = EnsureChild<Image>(leftPanelTr, "LeftTopAccent");
                if (leftAccent != null)
                {
                    leftAccent.color = accentOrange;
                    leftAccent.raycastTarget = false;
                    RectTransform accentRt = leftAccent.rectTransform;
                    accentRt.anchorMin = new Vector2(0f, 1f);
                    accentRt.anchorMax = new Vector2(1f, 1f);
                    accentRt.pivot = new Vector2(0.5f, 1f);
                    accentRt.anchoredPosition = Vector2.zero;
                    accentRt.sizeDelta = new Vector2(0f, 2.5f);
                }

                Transform titleTr = leftPanelTr.Find("Title");
                if (titleTr != null)
                {
                    RectTransform titleRt = titleTr.GetComponent<RectTransform>();
                    if (titleRt != null)
                    {
                        // Stretched across the panel's width: a sizeDelta.x of -24 with a centred
                        // pivot leaves 12 units of margin on each side; the title sits 14 below
                        // the top and is 24 tall.
                        titleRt.anchorMin = new Vector2(0f, 1f);
                        titleRt.anchorMax = new Vector2(1f, 1f);
                        titleRt.pivot = new Vector2(0.5f, 1f);
                        titleRt.anchoredPosition = new Vector2(0f, -14f);
                        titleRt.sizeDelta = new Vector2(-24f, 24f);
                    }

                    // GetComponentInChildren with true also finds text on inactive children, so
                    // the title is styled even while hidden.
                    TextMeshProUGUI titleTxt = titleTr.GetComponentInChildren<TextMeshProUGUI>(true);
                    if (titleTxt != null)
                    {
                        // The text is overwritten with rich text whose first colour tag, FF700D,
                        // is accentOrange written in hex: 1.0, 0.44 and 0.05 of 255 round to 255,
                        // 112 and 13.
                        titleTxt.text = "<color=#FF700D>// ARSENAL</color> <color=#FFFFFF>ESPECIFICAÇÕES TÁTICAS</color>";
                        titleTxt.font = tacticalFont ?? titleTxt.font;
                        titleTxt.fontSize = 11.5f;
                        titleTxt.fontStyle = FontStyles.Bold;
                        titleTxt.characterSpacing = 1.5f;
                    }
                }

                Transform nameTr = leftPanelTr.Find("Name/Name");
                if (nameTr != null)
                {
                    TextMeshProUGUI nameTxt = nameTr.GetComponent<TextMeshProUGUI>();
                    if (nameTxt != null)
                    {
                        nameTxt.font = tacticalFont ?? nameTxt.font;
                        nameTxt.fontStyle = FontStyles.Bold;
                        nameTxt.fontSize = 18f;
                        nameTxt.characterSpacing = 1.8f;
                        nameTxt.color = Color.white;
                    }
                }

                // Any image in the panel whose object name contains Icon or Preview keeps its
                // aspect ratio, including images on inactive objects.
                Image[] previewImages = leftPanelTr.GetComponentsInChildren<Image>(true);
                foreach (var imgComp in previewImages)
                {
                    if (imgComp.gameObject.name.Contains("Icon") || imgComp.gameObject.name.Contains("Preview"))
                    {
                        imgComp.preserveAspect = true;
                    }
                }

                Transform infoPanelTr = leftPanelTr.Find("InfoPanel");
                if (infoPanelTr != null)
                {
                    // Each field is passed through as found; StyleStatField returns early on null,
                    // so a missing field is simply skipped. The label text is replaced with the
                    // given word.
                    StyleStatField(infoPanelTr.Find("Field"), statFillDamage, "DANO");
                    StyleStatField(infoPanelTr.Find("Field (1)"), statFillFireRate, "CADÊNCIA");
                    StyleStatField(infoPanelTr.Find("Field (2)"), statFillAccuracy, "PRECISÃO");
                    StyleStatField(infoPanelTr.Find("Field (3)"), statFillWeight, "MOBILIDADE");
                }

                Transform leftLineTr = leftPanelTr.Find("Line");
                if (leftLineTr != null)
                {
                    Image leftLineImg = leftLineTr.GetComponent<Image>();
                    if (leftLineImg != null)
                    {
                        // Keeps accentOrange's red, green and blue and only lowers alpha to 0.75.
                        leftLineImg.color = new Color(accentOrange.r, accentOrange.g, accentOrange.b, 0.75f);
                    }
                }

                Transform buyBtnTr = leftPanelTr.Find("Buy Button");
                if (buyBtnTr != null)
                {
                    RectTransform buyRt = buyBtnTr.GetComponent<RectTransform>();
                    if (buyRt != null)
                    {
                        // Pinned across the bottom of the left panel: 44 tall, 16 above the bottom
                        // edge, and 28 narrower than the panel, so 14 units of margin on each
                        // side.
                        buyRt.anchorMin = new Vector2(0f, 0f);
                        buyRt.anchorMax = new Vector2(1f, 0f);
                        buyRt.pivot = new Vector2(0.5f, 0f);
                        buyRt.anchoredPosition = new Vector2(0f, 16f);
                        buyRt.sizeDelta = new Vector2(-28f, 44f);
                    }

                    StyleTacticalChamferButton(buyBtnTr.gameObject, accentOrange, new Color(1.0f, 0.58f, 0.18f, 1f), new Color(0.8f, 0.35f, 0.03f, 1f));
                    
                    // Only the direct child named Text gets the new label, size and colour; the
                    // loop below gives every other text under the button the font and bold style
                    // without touching its content.
                    TextMeshProUGUI buyTxt = buyBtnTr.Find("Text")?.GetComponent<TextMeshProUGUI>();
                    if (buyTxt != null)
                    {
                        buyTxt.text = "ADQUIRIR ARMA";
                        buyTxt.font = tacticalFont ?? buyTxt.font;
                        buyTxt.fontStyle = FontStyles.Bold;
                        buyTxt.characterSpacing = 2f;
                        buyTxt.fontSize = 13f;
                        buyTxt.color = Color.white;
                    }

                    foreach(var txt in buyBtnTr.GetComponentsInChildren<TextMeshProUGUI>(true))
                    {
                        if (txt != buyTxt)
                        {
                            txt.font = tacticalFont ?? txt.font;
                            txt.fontStyle = FontStyles.Bold;
                        }
                    }
                }
            }

            // 3. Shop Panel
            Transform shopTr = transform.Find("Content/ShopPanel");
            if (shopTr != null)
            {
                RectTransform shopRt = shopTr.GetComponent<RectTransform>();
                if (shopRt != null)
                {
                    // Stretched to the parent with edge offsets. The left edge sits 385 in; the
                    // left panel ends at 24 + 340 = 364, so a 21 unit gap separates the two
                    // panels. The right edge is 24 in, the top 65 down and the bottom 40 up.
                    shopRt.anchorMin = new Vector2(0f, 0f);
                    shopRt.anchorMax = new Vector2(1f, 1f);
                    shopRt.pivot = new Vector2(0.5f, 0.5f);
                    shopRt.offsetMin = new Vector2(385f, 40f);
                    shopRt.offsetMax = new Vector2(-24f, -65f);
                }

                Image shopImg = shopTr.GetComponent<Image>();
                // An Image is added when missing so the panel always has a background.
                // AddComponent can still return null, for example when the object already holds
                // another Graphic, hence the null check that follows.
                if (shopImg == null) shopImg = shopTr.gameObject.AddComponent<Image>();

                if (shopImg != null)
                {
                    if (chamferSprite != null)
                    {
                        shopImg.sprite = chamferSprite;
                        shopImg.type = Image.Type.Sliced;
                    }
                    // A fixed colour slightly darker than bgObsidian and more transparent; it is
                    // not read from the palette fields.
                    shopImg.color = new Color(0.025f, 0.035f, 0.05f, 0.88f);
                }

                Image shopOutline = EnsureChild<Image>(shopTr, "ShopPanelTacticalOutline");
                if (shopOutline != null)
                {
                    if (chamferStroke != null)
                    {
                        shopOutline.sprite = chamferStroke;
                        shopOutline.type = Image.Type.Sliced;
                    }
                    shopOutline.color = panelBorder;
                    shopOutline.raycastTarget = false;
                    SetFullStretch(shopOutline.rectTransform);
                }

                // The header is created on the first run with its own RectTransform,
                // CanvasRenderer and TextMeshProUGUI, then reused and rewritten on later runs.
                TextMeshProUGUI titleHeader = EnsureChildTMP(shopTr, "ShopPanelTacticalHeader");
                if (titleHeader != null)
                {
                    titleHeader.text = "<color=#FF700D>// MERCADO NEGRO</color>  <size=12><color=#A0B0C4>CATÁLOGO DE ARMAS & EQUIPAMENTOS</color></size>";
                    titleHeader.font = tacticalFont ?? titleHeader.font;
                    titleHeader.fontSize = 13f;
                    titleHeader.fontStyle = FontStyles.Bold;
                    titleHeader.characterSpacing = 1.5f;
                    RectTransform hRt = titleHeader.rectTransform;
                    // The pivot is at the top left, so anchoredPosition (16, -14) places the
                    // header's top-left corner 16 in and 14 down; the width is the panel width
                    // minus 32 and the height is 26.
                    hRt.anchorMin = new Vector2(0f, 1f);
                    hRt.anchorMax = new Vector2(1f, 1f);
                    hRt.pivot = new Vector2(0f, 1f);
                    hRt.anchoredPosition = new Vector2(16f, -14f);
                    hRt.sizeDelta = new Vector2(-32f, 26f);
                }

                Transform botTr = shopTr.Find("Bottom");
                if (botTr != null)
                {
                    RectTransform botRt = botTr.GetComponent<RectTransform>();
                    if (botRt != null)
                    {
                        // A 38 unit tall strip, 10 above the panel's bottom and inset 14 on each
                        // side, holding the tabs on the left and the dropdown on the right.
                        botRt.anchorMin = new Vector2(0f, 0f);
                        botRt.anchorMax = new Vector2(1f, 0f);
                        botRt.pivot = new Vector2(0.5f, 0f);
                        botRt.anchoredPosition = new Vector2(0f, 10f);
                        botRt.sizeDelta = new Vector2(-28f, 38f);
                    }

                    Transform tShop = botTr.Find("Shop");
                    Transform tInv = botTr.Find("Inventory");
                    Transform tCoins = botTr.Find("Coins");
                    Transform tDrop = botTr.Find("CategorysDropDown");

                    if (tShop != null)
                    {
                        RectTransform rt = tShop.GetComponent<RectTransform>();
                        if (rt != null)
                        {
                            // The three left-side controls share a left-middle anchor and are
                            // placed by x offset: Shop spans 0 to 145, Inventory 155 to 320 and
                            // Coins 330 to 480, which leaves 10 units between neighbours. Each is
                            // 36 tall inside the 38 unit strip.
                            rt.anchorMin = new Vector2(0f, 0.5f);
                            rt.anchorMax = new Vector2(0f, 0.5f);
                            rt.pivot = new Vector2(0f, 0.5f);
                            rt.anchoredPosition = new Vector2(0f, 0f);
                            rt.sizeDelta = new Vector2(145f, 36f);
                        }
                        StyleNavTab(tShop, "[ LOJA OFICIAL ]");
                    }

                    if (tInv != null)
                    {
                        RectTransform rt = tInv.GetComponent<RectTransform>();
                        if (rt != null)
                        {
                            rt.anchorMin = new Vector2(0f, 0.5f);
                            rt.anchorMax = new Vector2(0f, 0.5f);
                            rt.pivot = new Vector2(0f, 0.5f);
                            rt.anchoredPosition = new Vector2(155f, 0f);
                            rt.sizeDelta = new Vector2(165f, 36f);
                        }
                        StyleNavTab(tInv, "[ MEU INVENTÁRIO ]");
                    }

                    if (tCoins != null)
                    {
                        RectTransform rt = tCoins.GetComponent<RectTransform>();
                        if (rt != null)
                        {
                            rt.anchorMin = new Vector2(0f, 0.5f);
                            rt.anchorMax = new Vector2(0f, 0.5f);
                            rt.pivot = new Vector2(0f, 0.5f);
                            rt.anchoredPosition = new Vector2(330f, 0f);
                            rt.sizeDelta = new Vector2(150f, 36f);
                        }
                        // The coins control is styled as a chamfer button in slate colours, not as
                        // a tab, and then gets a gold Outline effect with gold text to set it
                        // apart.
                        StyleTacticalChamferButton(tCoins.gameObject, new Color(0.12f, 0.15f, 0.2f, 0.9f), new Color(0.22f, 0.28f, 0.36f, 1f), new Color(0.08f, 0.1f, 0.14f, 1f));
                        EnsureOutline(tCoins, accentGold, new Vector2(1f, -1f));
                        TextMeshProUGUI coinsTxt = tCoins.GetComponentInChildren<TextMeshProUGUI>(true);
                        if (coinsTxt != null)
                        {
                            coinsTxt.text = "[ + MOEDAS VIP ]";
                            coinsTxt.font = tacticalFont ?? coinsTxt.font;
                            coinsTxt.fontStyle = FontStyles.Bold;
                            coinsTxt.color = accentGold;
                            coinsTxt.characterSpacing = 1.5f;
                            coinsTxt.fontSize = 11f;
                        }
                    }

                    if (tDrop != null)
                    {
                        RectTransform rt = tDrop.GetComponent<RectTransform>();
                        if (rt != null)
                        {
                            // Anchored and pivoted at the right middle, so the 180 wide dropdown
                            // ends flush with the strip's right edge.
                            rt.anchorMin = new Vector2(1f, 0.5f);
                            rt.anchorMax = new Vector2(1f, 0.5f);
                            rt.pivot = new Vector2(1f, 0.5f);
                            rt.anchoredPosition = new Vector2(0f, 0f);
                            rt.sizeDelta = new Vector2(180f, 36f);
                        }

                        Image dropImg = tDrop.GetComponent<Image>();
                        if (dropImg != null)
                        {
                            if (chamferSprite != null)
                            {
                                dropImg.sprite = chamferSprite;
                                dropImg.type = Image.Type.Sliced;
                            }
                            dropImg.color = panelCardDark;
                        }
                        EnsureOutline(tDrop, panelBorder, new Vector2(1f, -1f));

                        // Covers the caption and the item label in the template, including
                        // inactive ones, so the options list uses the same font and colour.
                        foreach(var tmp in tDrop.GetComponentsInChildren<TextMeshProUGUI>(true))
                        {
                            tmp.font = tacticalFont ?? tmp.font;
                            tmp.color = textSilver;
                            tmp.fontStyle = FontStyles.Bold;
                            tmp.fontSize = 11f;
                        }

                        // The template is the list shown when the dropdown opens; it gets the
                        // darkest background and an orange outline.
                        Transform tmplTr = tDrop.Find("Template");
                        if (tmplTr != null)
                        {
                            Image tmplImg = tmplTr.GetComponent<Image>();
                            if (tmplImg != null)
                            {
                                tmplImg.color = bgObsidian;
                            }
                            EnsureOutline(tmplTr, accentOrange, new Vector2(1.5f, -1.5f));
                        }
                    }
                }

                Transform scrollTr = shopTr.Find("Scroll View");
                if (scrollTr != null)
                {
                    RectTransform scrollRt = scrollTr.GetComponent<RectTransform>();
                    if (scrollRt != null)
                    {
                        scrollRt.anchorMin = new Vector2(0f, 0f);
                        scrollRt.anchorMax = new Vector2(1f, 1f);
                        // Inset 14 at each side. The bottom offset of 56 clears the bottom strip,
                        // which ends at 10 + 38 = 48, and the top offset of 44 clears the header,
                        // which ends at 14 + 26 = 40.
                        scrollRt.offsetMin = new Vector2(14f, 56f);
                        scrollRt.offsetMax = new Vector2(-14f, -44f);
                    }

                    Image scrollImg = scrollTr.GetComponent<Image>();
                    if (scrollImg != null)
                    {
                        scrollImg.color = new Color(0.015f, 0.022f, 0.032f, 0.65f);
                    }

                    Transform scrollbarTr = scrollTr.Find("Scrollbar Vertical");
                    if (scrollbarTr != null)
                    {
                        Image sbBg = scrollbarTr.GetComponent<Image>();
                        if (sbBg != null)
                        {
                            sbBg.color = new Color(0.05f, 0.06f, 0.08f, 0.85f);
                        }
                        // The handle keeps accentOrange's hue at 0.75 alpha, matching the left
                        // panel's divider line.
                        Transform sbHandleTr = scrollbarTr.Find("Sliding Area/Handle");
                        if (sbHandleTr != null)
                        {
                            Image sbHandleImg = sbHandleTr.GetComponent<Image>();
                            if (sbHandleImg != null)
                            {
                                sbHandleImg.color = new Color(accentOrange.r, accentOrange.g, accentOrange.b, 0.75f);
                            }
                        }
                    }

                    Transform contTr = scrollTr.Find("Viewport/Content");
                    if (contTr != null)
                    {
                        GridLayoutGroup grid = contTr.GetComponent<GridLayoutGroup>();
                        if (grid != null)
                        {
                            // The cell size matches the 235 by 125 size that StyleItemTransform
                            // gives an item. With a Flexible constraint the column count follows
                            // the content width, and cells fill from the upper left.
                            grid.cellSize = new Vector2(235f, 125f);
                            grid.spacing = new Vector2(14f, 14f);
                            grid.padding = new RectOffset(8, 8, 8, 8);
                            grid.constraint = GridLayoutGroup.Constraint.Flexible;
                            grid.childAlignment = TextAnchor.UpperLeft;
                        }
                    }

                    // Only the child with this exact name is styled from here; any other item
                    // under Content is untouched by this pass.
                    Transform itemTr = scrollTr.Find("Viewport/Content/ShopItem (Template)");
                    if (itemTr != null)
                    {
                        StyleItemTransform(itemTr);
                    }
                }
            }

            // 4. No Coins / Low Funds Modal
            Transform noCoinsTr = transform.Find("Content/NoCoins");
            if (noCoinsTr != null)
            {
                // Only the NoCoins child named Image is styled, along with its Button (3) child;
                // NoCoins itself keeps its own look.
                Transform modalBoxTr = noCoinsTr.Find("Image");
                if (modalBoxTr != null)
                {
                    Image modalImg = modalBoxTr.GetComponent<Image>();
                    if (modalImg != null) modalImg.color = bgObsidian;
                    EnsureOutline(modalBoxTr, accentGold, new Vector2(1.5f, -1.5f));

                    Transform dismissBtnTr = modalBoxTr.Find("Button (3)");
                    if (dismissBtnTr != null)
                    {
                        StyleTacticalChamferButton(dismissBtnTr.gameObject, accentGold, new Color(1f, 0.88f, 0.4f, 1f), new Color(0.8f, 0.6f, 0.1f, 1f));
                    }
                }
            }
        }

        /// <summary>
        /// Styles one stat row: the label under Text, the track image on Bar with a thin outline,
        /// and the fill image on Bar (1) nested in the track. A missing row or missing part is
        /// skipped silently.
        /// </summary>
        private void StyleStatField(Transform fieldTr, Color fillColor, string defaultLabel)
        {
            if (fieldTr == null) return;

            TextMeshProUGUI label = fieldTr.Find("Text")?.GetComponent<TextMeshProUGUI>();
            if (label != null)
            {
                // The label is always replaced with the word passed in, whatever text the row held
                // before.
                label.text = defaultLabel;
                label.font = tacticalFont ?? label.font;
                label.fontStyle = FontStyles.Bold;
                label.fontSize = 11f;
                label.characterSpacing = 1.5f;
                label.color = textSilver;
            }

            Transform trackTr = fieldTr.Find("Bar");
            if (trackTr != null)
            {
                Image trackImg = trackTr.GetComponent<Image>();
                if (trackImg != null) trackImg.color = statTrackColor;
                // A fixed thin outline colour that is not from the palette; the offset of (1, -1)
                // draws it one unit right and one unit down.
                EnsureOutline(trackTr, new Color(0.18f, 0.22f, 0.3f, 0.6f), new Vector2(1f, -1f));

                Transform fillTr = trackTr.Find("Bar (1)");
                if (fillTr != null)
                {
                    Image fillImg = fillTr.GetComponent<Image>();
                    if (fillImg != null)
                    {
                        fillImg.color = fillColor;
                    }
                }
            }
        }

        /// <summary>
        /// Tabs get their own fixed colours instead of going through StyleTacticalChamferButton.
        /// As there, a background that the button tints is left white, so the tints show as given.
        /// </summary>
        private void StyleNavTab(Transform tabTr, string labelText)
        {
            Image bg = tabTr.GetComponent<Image>();
            if (bg != null)
            {
                if (chamferSprite != null)
                {
                    bg.sprite = chamferSprite;
                    bg.type = Image.Type.Sliced;
                }
                // This colour holds only when there is no Button tinting bg; in that case it is
                // the tab's final look.
                bg.color = new Color(0.09f, 0.115f, 0.155f, 0.9f);
            }

            Image outline = EnsureChild<Image>(tabTr, "NavOutline");
            if (outline != null)
            {
                if (chamferStroke != null)
                {
                    outline.sprite = chamferStroke;
                    outline.type = Image.Type.Sliced;
                }
                outline.color = panelBorder;
                outline.raycastTarget = false;
                SetFullStretch(outline.rectTransform);
            }

            TextMeshProUGUI txt = tabTr.GetComponentInChildren<TextMeshProUGUI>(true);
            if (txt != null)
            {
                txt.text = labelText;
                txt.font = tacticalFont ?? txt.font;
                txt.fontStyle = FontStyles.Bold;
                txt.fontSize = 11.5f;
                txt.characterSpacing = 2f;
                txt.color = textSilver;
            }

            Button btn = tabTr.GetComponent<Button>();
            if (btn != null)
            {
                btn.transition = Selectable.Transition.ColorTint;
                ColorBlock cb = btn.colors;
                cb.normalColor = new Color(0.09f, 0.115f, 0.155f, 0.9f);
                cb.highlightedColor = new Color(0.18f, 0.23f, 0.32f, 0.98f);
                cb.pressedColor = new Color(0.05f, 0.065f, 0.09f, 1.0f);
                // Unlike StyleTacticalChamferButton, the selected colour differs from normal, so
                // the last clicked tab stays visibly marked. The disabled colour, multiplier and
                // fade duration keep their current values.
                cb.selectedColor = new Color(0.14f, 0.18f, 0.25f, 1.0f);
                btn.colors = cb;
                if (bg != null && btn.targetGraphic == bg) bg.color = Color.white;
            }
        }

        /// <summary>
        /// Styles the checkout modal, the post-purchase screen, the coin pack window and the bottom
        /// notification, each only when its named child exists under this object.
        /// </summary>
        private void StyleShopScreens()
        {
            Transform checkoutTr = transform.Find("Checkout");
            if (checkoutTr != null)
            {
                // The overlay behind the modal is a near-black, 92% opaque colour that dims the
                // rest of the screen.
                Transform overlayBg = checkoutTr.Find("Content/Overlay");
                if (overlayBg != null)
                {
                    Image overlayImg = overlayBg.GetComponent<Image>();
                    if (overlayImg != null) overlayImg.color = new Color(0.015f, 0.025f, 0.04f, 0.92f);
                }

                Transform panelTr = checkoutTr.Find("Content/Panel");
                if (panelTr != null)
                {
                    Image panelImg = panelTr.GetComponent<Image>();
                    if (panelImg != null)
                    {
                        if (chamferSprite != null)
                        {
                            panelImg.sprite = chamferSprite;
                            panelImg.type = Image.Type.Sliced;
                        }
                        panelImg.color = bgObsidian;
                    }

                    Image modalOutline = EnsureChild<Image>(panelTr, "ModalOutline");
                    if (modalOutline != null)
                    {
                        if (chamferStroke != null)
                        {
                            modalOutline.sprite = chamferStroke;
                            modalOutline.type = Image.Type.Sliced;
                        }
                        modalOutline.color = panelBorder;
                        modalOutline.raycastTarget = false;
                        SetFullStretch(modalOutline.rectTransform);
                    }

                    // The same 2.5 unit accent strip used on the left panel, here on the modal's
                    // top edge.
                    Image modalTopAccent = EnsureChild<Image>(panelTr, "ModalTopAccent");
                    if (modalTopAccent != null)
                    {
                        modalTopAccent.color = accentOrange;
                        modalTopAccent.raycastTarget = false;
                        RectTransform accRt = modalTopAccent.rectTransform;
                        accRt.anchorMin = new Vector2(0f, 1f);
                        accRt.anchorMax = new Vector2(1f, 1f);
                        accRt.pivot = new Vector2(0.5f, 1f);
                        accRt.anchoredPosition = Vector2.zero;
                        accRt.sizeDelta = new Vector2(0f, 2.5f);
                    }

                    Transform headerTr = panelTr.Find("Purchase Info/Header");
                    if (headerTr != null)
                    {
                        TextMeshProUGUI hTxt = headerTr.GetComponent<TextMeshProUGUI>();
                        if (hTxt != null)
                        {
                            hTxt.text = "<color=#FF700D>// REQUISIÇÃO</color> <color=#FFFFFF>CONFIRMAÇÃO DE COMPRA</color>";
                            hTxt.font = tacticalFont ?? hTxt.font;
                            hTxt.fontStyle = FontStyles.Bold;
                            hTxt.fontSize = 16f;
                            hTxt.characterSpacing = 2f;
                            hTxt.color = Color.white;
                        }
                    }

                    Transform itemNameTr = panelTr.Find("Purchase Info/Left Panel/Name/Item Name Text");
                    if (itemNameTr != null)
                    {
                        TextMeshProUGUI iTxt = itemNameTr.GetComponent<TextMeshProUGUI>();
                        if (iTxt != null)
                        {
                            iTxt.font = tacticalFont ?? iTxt.font;
                            iTxt.fontStyle = FontStyles.Bold;
                            iTxt.fontSize = 18f;
                            iTxt.characterSpacing = 2f;
                            iTxt.color = Color.white;
                        }
                    }

                    Transform leftPanelTr = panelTr.Find("Purchase Info/Left Panel");
                    if (leftPanelTr != null)
                    {
                        Image leftImg = leftPanelTr.GetComponent<Image>();
                        if (leftImg != null)
                        {
                            if (chamferSprite != null)
                            {
                                leftImg.sprite = chamferSprite;
                                leftImg.type = Image.Type.Sliced;
                            }
                            leftImg.color = panelCardDark;
                        }
                        EnsureOutline(leftPanelTr, panelBorder, new Vector2(1f, -1f));
                    }

                    Transform buyBtnTr = panelTr.Find("Purchase Info/Coin Prices/Buy Button");
                    if (buyBtnTr != null)
                    {
                        StyleTacticalChamferButton(buyBtnTr.gameObject, accentOrange, new Color(1.0f, 0.58f, 0.18f, 1f), new Color(0.8f, 0.35f, 0.03f, 1f));
                        foreach(var tmp in buyBtnTr.GetComponentsInChildren<TextMeshProUGUI>(true))
                        {
                            tmp.font = tacticalFont ?? tmp.font;
                            tmp.fontStyle = FontStyles.Bold;
                            tmp.color = Color.white;
                        }
                    }

                    Transform depositBtnTr = panelTr.Find("No Funds/Buy Coins Button");
                    if (depositBtnTr != null)
                    {
                        // The gold deposit button gets black text for contrast, unlike the orange
                        // buy button above it, which gets white.
                        StyleTacticalChamferButton(depositBtnTr.gameObject, accentGold, new Color(1f, 0.88f, 0.4f, 1f), new Color(0.8f, 0.6f, 0.1f, 1f));
                        foreach(var tmp in depositBtnTr.GetComponentsInChildren<TextMeshProUGUI>(true))
                        {
                            tmp.font = tacticalFont ?? tmp.font;
                            tmp.fontStyle = FontStyles.Bold;
                            tmp.color = Color.black;
                        }
                    }
                }

                // Cancel is found directly under Content, outside the panel, and uses the same
                // slate colours as the coin pack window's close button.
                Transform cancelCheckTr = checkoutTr.Find("Content/Cancel");
                if (cancelCheckTr != null)
                {
                    StyleTacticalChamferButton(cancelCheckTr.gameObject, new Color(0.12f, 0.15f, 0.2f, 0.9f), new Color(0.2f, 0.25f, 0.32f, 0.95f), new Color(0.08f, 0.1f, 0.14f, 1f));
                    TextMeshProUGUI ctTxt = cancelCheckTr.GetComponentInChildren<TextMeshProUGUI>(true);
                    if (ctTxt != null)
                    {
                        ctTxt.text = "[ CANCELAR ]";
                        ctTxt.font = tacticalFont ?? ctTxt.font;
                        ctTxt.fontStyle = FontStyles.Bold;
                        ctTxt.color = textSilver;
                    }
                }
            }

            Transform afterTr = transform.Find("After Purchase");
            if (afterTr != null)
            {
                Transform postContTr = afterTr.Find("Content");
                if (postContTr != null)
                {
                    Image postBg = postContTr.GetComponent<Image>();
                    if (postBg != null)
                    {
                        if (chamferSprite != null)
                        {
                            postBg.sprite = chamferSprite;
                            postBg.type = Image.Type.Sliced;
                        }
                        postBg.color = bgObsidian;
                    }
                    // A green outline two units thick marks the success screen, matching its green
                    // header and continue button.
                    EnsureOutline(postContTr, accentGreen, new Vector2(2f, -2f));

                    Transform headTr = postContTr.Find("Header");
                    if (headTr != null)
                    {
                        TextMeshProUGUI headTxt = headTr.GetComponent<TextMeshProUGUI>();
                        if (headTxt != null)
                        {
                            // The header is replaced with two lines; the second line uses its own
                            // size and colour tags, and the component colour is only the default
                            // for text outside those tags.
                            headTxt.text = "<color=#00FF9D>// AQUISIÇÃO CONCLUÍDA //</color>\n<size=12><color=#FFFFFF>ITEM ADICIONADO AO SEU ARSENAL</color></size>";
                            headTxt.font = tacticalFont ?? headTxt.font;
                            headTxt.fontStyle = FontStyles.Bold;
                            headTxt.fontSize = 17f;
                            headTxt.characterSpacing = 2f;
                            headTxt.color = accentGreen;
                        }
                    }

                    Transform contBtnTr = postContTr.Find("Continue Button");
                    if (contBtnTr != null)
                    {
                        // The green button takes black text, like the gold buttons do.
                        StyleTacticalChamferButton(contBtnTr.gameObject, accentGreen, new Color(0.15f, 0.95f, 0.55f, 1f), new Color(0.04f, 0.65f, 0.3f, 1f));
                        TextMeshProUGUI contTxt = contBtnTr.GetComponentInChildren<TextMeshProUGUI>(true);
                        if (contTxt != null)
                        {
                            contTxt.text = "[ CONTINUAR ]";
                            contTxt.font = tacticalFont ?? contTxt.font;
                            contTxt.fontStyle = FontStyles.Bold;
                            contTxt.color = Color.black;
                        }
                    }
                }
            }

            Transform packTr = transform.Find("Coins Pack Window");
            if (packTr != null)
            {
                Transform packPanelTr = packTr.Find("Content/Panel");
                if (packPanelTr != null)
                {
                    Image packPanelImg = packPanelTr.GetComponent<Image>();
                    if (packPanelImg != null)
                    {
                        if (chamferSprite != null)
                        {
                            packPanelImg.sprite = chamferSprite;
                            packPanelImg.type = Image.Type.Sliced;
                        }
                        packPanelImg.color = bgObsidian;
                    }
                    EnsureOutline(packPanelTr, accentGold, new Vector2(1.5f, -1.5f));

                    // Only the first card named Coin Pack under the inner Panel is styled; other
                    // pack cards with different names are left alone.
                    Transform packCardTr = packPanelTr.Find("Panel/Coin Pack");
                    if (packCardTr != null)
                    {
                        Image cardImg = packCardTr.GetComponent<Image>();
                        if (cardImg != null)
                        {
                            if (chamferSprite != null)
                            {
                                cardImg.sprite = chamferSprite;
                                cardImg.type = Image.Type.Sliced;
                            }
                            cardImg.color = panelCardDark;
                        }
                        EnsureOutline(packCardTr, panelBorder, new Vector2(1f, -1f));

                        TextMeshProUGUI pTxt = packCardTr.Find("NameText")?.GetComponent<TextMeshProUGUI>();
                        if (pTxt != null)
                        {
                            pTxt.font = tacticalFont ?? pTxt.font;
                            pTxt.fontStyle = FontStyles.Bold;
                            pTxt.color = Color.white;
                        }

                        TextMeshProUGUI bTxt = packCardTr.Find("BonusText")?.GetComponent<TextMeshProUGUI>();
                        if (bTxt != null)
                        {
                            bTxt.font = tacticalFont ?? bTxt.font;
                            bTxt.fontStyle = FontStyles.Bold;
                            bTxt.color = accentOrange;
                        }

                        Transform buyPackBtnTr = packCardTr.Find("Buy Button");
                        if (buyPackBtnTr != null)
                        {
                            StyleTacticalChamferButton(buyPackBtnTr.gameObject, accentGold, new Color(1f, 0.88f, 0.35f, 1f), new Color(0.75f, 0.55f, 0.1f, 1f));
                            TextMeshProUGUI buyPackTxt = buyPackBtnTr.GetComponentInChildren<TextMeshProUGUI>(true);
                            if (buyPackTxt != null)
                            {
                                buyPackTxt.font = tacticalFont ?? buyPackTxt.font;
                                buyPackTxt.fontStyle = FontStyles.Bold;
                                buyPackTxt.color = Color.black;
                            }
                        }
                    }

                    // Only colours and the sprite change here; the close button's text is left
                    // untouched.
                    Transform closeBtnTr = packPanelTr.Find("Close Button");
                    if (closeBtnTr != null)
                    {
                        StyleTacticalChamferButton(closeBtnTr.gameObject, new Color(0.12f, 0.15f, 0.2f, 0.9f), new Color(0.2f, 0.25f, 0.32f, 0.95f), new Color(0.08f, 0.1f, 0.14f, 1f));
                    }
                }
            }

            Transform notifTr = transform.Find("Bottom Notification");
            if (notifTr != null)
            {
                // Notification box gets a cyan outline, the only use of accentCyan in the shown
                // passes.
                Transform notifBoxTr = notifTr.Find("Content/Image");
                if (notifBoxTr != null)
                {
                    Image nImg = notifBoxTr.GetComponent<Image>();
                    if (nImg != null) nImg.color = new Color(0.05f, 0.07f, 0.1f, 0.95f);
                    EnsureOutline(notifBoxTr, accentCyan, new Vector2(1.5f, -1.5f));

                    TextMeshProUGUI nTxt = notifBoxTr.Find("Text")?.GetComponent<TextMeshProUGUI>();
                    if (nTxt != null)
                    {
                        nTxt.font = tacticalFont ?? nTxt.font;
                        nTxt.fontStyle = FontStyles.Bold;
                        nTxt.characterSpacing = 1.5f;
                        nTxt.color = Color.white;
                    }
                }
            }
        }

        /// <summary>
        /// Used when this component sits on an item root itself; it applies the same styling the
        /// shop pass gives to the template item.
        /// </summary>
        private void StyleShopItem()
        {
            StyleItemTransform(transform);
        }

        /// <summary>
        /// Public so one item can be styled from outside as well as from the shop pass. Unlike the
        /// panel styling, it never creates children here: only existing Outline, Line, Overlay,
        /// NameBack, TypeText, Icon, BuyUI and Owned children are changed.
        /// </summary>
        public void StyleItemTransform(Transform tr)
        {
            RectTransform rt = tr.GetComponent<RectTransform>();
            if (rt != null)
            {
                // Only the size is set; anchors and position are left to the parent, which for the
                // template is the grid that places each cell.
                rt.sizeDelta = new Vector2(235f, 125f);
            }

            Image bgImg = tr.GetComponent<Image>();
            if (bgImg != null)
            {
                if (chamferSprite != null)
                {
                    bgImg.sprite = chamferSprite;
                    bgImg.type = Image.Type.Sliced;
                }
                bgImg.color = panelCardDark;
            }

            // Styled only if it already exists; EnsureChild is not used for it.
            Transform outlineTr = tr.Find("Outline");
            if (outlineTr != null)
            {
                RectTransform olRt = outlineTr.GetComponent<RectTransform>();
                if (olRt != null)
                {
                    SetFullStretch(olRt);
                }
                Image olImg = outlineTr.GetComponent<Image>();
                if (olImg != null)
                {
                    if (chamferStroke != null)
                    {
                        olImg.sprite = chamferStroke;
                        olImg.type = Image.Type.Sliced;
                    }
                    olImg.color = panelBorder;
                }

                Transform lineTr = outlineTr.Find("Line");
                if (lineTr != null)
                {
                    RectTransform lRt = lineTr.GetComponent<RectTransform>();
                    if (lRt != null)
                    {
                        // A 3 unit orange strip across the full top edge of the outline, slightly
                        // thicker than the 2.5 unit panel accents.
                        lRt.anchorMin = new Vector2(0f, 1f);
                        lRt.anchorMax = new Vector2(1f, 1f);
                        lRt.pivot = new Vector2(0.5f, 1f);
                        lRt.anchoredPosition = Vector2.zero;
                        lRt.sizeDelta = new Vector2(0f, 3f);
                    }
                    Image lImg = lineTr.GetComponent<Image>();
                    if (lImg != null)
                    {
                        lImg.color = accentOrange;
                    }
                }

                Transform overlayTr = outlineTr.Find("Overlay");
                if (overlayTr != null)
                {
                    RectTransform oRt = overlayTr.GetComponent<RectTransform>();
                    if (oRt != null)
                    {
                        SetFullStretch(oRt);
                    }
                    Image oImg = overlayTr.GetComponent<Image>();
                    if (oImg != null)
                    {
                        // Uses panelCardInner's colour with alpha fixed at 0.35, whatever alpha
                        // the palette field holds.
                        oImg.color = new Color(panelCardInner.r, panelCardInner.g, panelCardInner.b, 0.35f);
                    }
                }
            }

            Transform nameBackTr = tr.Find("NameBack");
            if (nameBackTr != null)
            {
                RectTransform nRt = nameBackTr.GetComponent<RectTransform>();
                if (nRt != null)
                {
                    // Name strip across the top: inset 8 on each side, 4 below the top edge and 22
                    // tall, so it covers from 4 to 26 below the top.
                    nRt.anchorMin = new Vector2(0f, 1f);
                    nRt.anchorMax = new Vector2(1f, 1f);
                    nRt.pivot = new Vector2(0.5f, 1f);
                    nRt.anchoredPosition = new Vector2(0f, -4f);
                    nRt.sizeDelta = new Vector2(-16f, 22f);
                }
                Image nImg = nameBackTr.GetComponent<Image>();
                if (nImg != null) nImg.color = panelCardInner;

                TextMeshProUGUI nTxt = nameBackTr.GetComponentInChildren<TextMeshProUGUI>(true);
                if (nTxt != null)
                {
                    nTxt.font = tacticalFont ?? nTxt.font;
                    nTxt.fontStyle = FontStyles.Bold;
                    nTxt.fontSize = 11.5f;
                    nTxt.characterSpacing = 1.2f;
                    nTxt.alignment = TextAlignmentOptions.MidlineLeft;
                    nTxt.color = textSilver;
                }
            }

            Transform typeTextTr = tr.Find("TypeText");
            if (typeTextTr != null)
            {
                RectTransform tRt = typeTextTr.GetComponent<RectTransform>();
                if (tRt != null)
                {
                    // The type line's top edge sits 24 below the item's top and is 14 tall,
                    // reaching 38 down, with the same 8 unit side margins as the name strip.
                    tRt.anchorMin = new Vector2(0f, 1f);
                    tRt.anchorMax = new Vector2(1f, 1f);
                    tRt.pivot = new Vector2(0.5f, 1f);
                    tRt.anchoredPosition = new Vector2(0f, -24f);
                    tRt.sizeDelta = new Vector2(-16f, 14f);
                }
                TextMeshProUGUI tTxt = typeTextTr.GetComponentInChildren<TextMeshProUGUI>(true);
                if (tTxt != null)
                {
                    tTxt.font = tacticalFont ?? tTxt.font;
                    tTxt.fontStyle = FontStyles.Bold;
                    tTxt.fontSize = 8.5f;
                    tTxt.characterSpacing = 1.2f;
                    tTxt.alignment = TextAlignmentOptions.MidlineLeft;
                    tTxt.color = textMuted;
                }
            }

            // Searches every image under the item, inactive ones included, and matches exact
            // object names, unlike the left panel's substring match.
            foreach (var img in tr.GetComponentsInChildren<Image>(true))
            {
                if (img.gameObject.name == "Icon" || img.gameObject.name == "MaskIcon" || img.gameObject.name == "CamoIcon")
                {
                    img.preserveAspect = true;
                    RectTransform imgRt = img.rectTransform;
                    if (img.gameObject.name == "Icon")
                    {
                        // Only Icon is re-laid out. Stretched to the item with sizeDelta (-28,
                        // -46) it is 14 narrower on each side and 46 shorter, and moving the
                        // centre down 4 makes the top inset 23 + 4 = 27 and the bottom inset 23 -
                        // 4 = 19.
                        imgRt.anchorMin = new Vector2(0f, 0f);
                        imgRt.anchorMax = new Vector2(1f, 1f);
                        imgRt.pivot = new Vector2(0.5f, 0.5f);
                        imgRt.anchoredPosition = new Vector2(0f, -4f);
                        imgRt.sizeDelta = new Vector2(-28f, -46f);
                    }
                }
            }

            Transform buyUiTr = tr.Find("BuyUI");
            if (buyUiTr != null)
            {
                RectTransform buyRt = buyUiTr.GetComponent<RectTransform>();
                if (buyRt != null)
                {
                    // A 26 unit tall strip, 6 above the bottom with 8 units of margin on each
                    // side; Owned below is given nearly the same spot.
                    buyRt.anchorMin = new Vector2(0f, 0f);
                    buyRt.anchorMax = new Vector2(1f, 0f);
                    buyRt.pivot = new Vector2(0.5f, 0f);
                    buyRt.anchoredPosition = new Vector2(0f, 6f);
                    buyRt.sizeDelta = new Vector2(-16f, 26f);
                }

                // Transform.Find returns a plain null when nothing matches, so ?? falls back to a
                // child named Button.
                Transform bBtnTr = buyUiTr.Find("Buy Button") ?? buyUiTr.Find("Button");
                if (bBtnTr != null)
                {
                    StyleTacticalChamferButton(bBtnTr.gameObject, accentOrange, new Color(1f, 0.58f, 0.18f, 1f), new Color(0.8f, 0.35f, 0.03f, 1f));
                    TextMeshProUGUI bTxt = bBtnTr.GetComponentInChildren<TextMeshProUGUI>(true);
                    if (bTxt != null)
                    {
                        bTxt.font = tacticalFont ?? bTxt.font;
                        bTxt.fontStyle = FontStyles.Bold;
                        bTxt.characterSpacing = 1.2f;
                        bTxt.fontSize = 10f;
                        bTxt.color = Color.white;
                    }
                }

                // Same fallback pattern: Prices first, then Price. Every text under it, hidden
                // ones included, turns gold.
                Transform pricesTr = buyUiTr.Find("Prices") ?? buyUiTr.Find("Price");
                if (pricesTr != null)
                {
                    foreach(var tmp in pricesTr.GetComponentsInChildren<TextMeshProUGUI>(true))
                    {
                        tmp.font = tacticalFont ?? tmp.font;
                        tmp.fontStyle = FontStyles.Bold;
                        tmp.characterSpacing = 1f;
                        tmp.fontSize = 10f;
                        tmp.color = accentGold;
                    }
                }
            }

            Transform ownedTr = tr.Find("Owned");
            if (ownedTr != null)
            {
                RectTransform oRt = ownedTr.GetComponent<RectTransform>();
                if (oRt != null)
                {
                    oRt.anchorMin = new Vector2(0f, 0f);
                    oRt.anchorMax = new Vector2(1f, 0f);
                    oRt.pivot = new Vector2(0.5f, 0f);
                    oRt.anchoredPosition = new Vector2(0f, 6f);
                    oRt.sizeDelta = new Vector2(-16f, 24f);
                }
                // Prefers an image on a child named Image and only falls back to the Owned
                // object's own image when that child or its image is missing.
                Image oImg = ownedTr.Find("Image")?.GetComponent<Image>();
                if (oImg == null) oImg = ownedTr.GetComponent<Image>();
                if (oImg != null)
                {
                    if (chamferSprite != null)
                    {
                        oImg.sprite = chamferSprite;
                        oImg.type = Image.Type.Sliced;
                    }
                    oImg.color = new Color(0.04f, 0.22f, 0.12f, 0.9f);
                }

                TextMeshProUGUI oTxt = ownedTr.GetComponentInChildren<TextMeshProUGUI>(true);
                if (oTxt != null)
                {
                    // The text is replaced with fixed rich text whose colour tag sets the visible
                    // colour; the component's text colour is left unchanged.
                    oTxt.text = "<color=#00FF9D><b>[ ADQUIRIDO ]</b></color>";
                    oTxt.font = tacticalFont ?? oTxt.font;
                    oTxt.fontStyle = FontStyles.Bold;
                    oTxt.fontSize = 9.5f;
                    oTxt.characterSpacing = 1.5f;
                }
            }
        }

        /// <summary>
        /// A ColorTint transition multiplies the target graphic's colour by the active tint, so the
        /// image the button tints is left white and shows the tint colours as given; an image with
        /// no button tinting it takes "normal" itself.
        /// </summary>
        private void StyleTacticalChamferButton(GameObject go, Color normal, Color hover, Color press)
        {
            if (go == null) return;
            Image img = go.GetComponent<Image>();
            if (img != null)
            {
                if (chamferSprite != null)
                {
                    img.sprite = chamferSprite;
                    img.type = Image.Type.Sliced;
                }
                img.color = normal;
            }

            Button btn = go.GetComponent<Button>();
            if (btn != null)
            {
                btn.transition = Selectable.Transition.ColorTint;
                ColorBlock cb = btn.colors;
                cb.normalColor = normal;
                cb.highlightedColor = hover;
                cb.pressedColor = press;
                cb.selectedColor = normal;
                // Disabled keeps the normal colour at 40% alpha; for accentOrange that is (1,
                // 0.44, 0.05, 0.4), shown as given because the target image is left white.
                cb.disabledColor = new Color(normal.r, normal.g, normal.b, 0.4f);
                // A multiplier of 1 applies each tint unscaled, and a 0.08 second fade makes state
                // changes nearly immediate.
                cb.colorMultiplier = 1f;
                cb.fadeDuration = 0.08f;
                btn.colors = cb;
                // Only when the button tints this same image; if it tints another graphic, the
                // image keeps the normal colour set above.
                if (img != null && btn.targetGraphic == img) img.color = Color.white;
            }
        }

        /// <summary>
        /// Reuses an existing Outline rather than adding another, so repeated theme runs do not
        /// stack outlines; an object that already had one has its colour and offset replaced.
        /// </summary>
        private static void EnsureOutline(Transform tr, Color color, Vector2 dist)
        {
            if (tr == null) return;
            Outline ol = tr.GetComponent<Outline>();
            if (ol == null) ol = tr.gameObject.AddComponent<Outline>();
            ol.effectColor = color;
            ol.effectDistance = dist;
            // With useGraphicAlpha off, the outline's opacity comes from the colour alone and is
            // not multiplied by the graphic's alpha.
            ol.useGraphicAlpha = false;
        }

        /// <summary>
        /// Returns the component of type T on the named direct child, creating the child and the
        /// component when either is missing. A null result means the parent was null or the
        /// component could not be added.
        /// </summary>
        private static T EnsureChild<T>(Transform parent, string childName) where T : Component
        {
            if (parent == null) return null;
            Transform childTr = parent.Find(childName);
            if (childTr == null)
            {
                // The new object is created with a RectTransform so it can be laid out in the UI,
                // and with T already attached.
                GameObject go = new GameObject(childName, typeof(RectTransform), typeof(T));
                // Passing false keeps the local values, so the new child starts at its parent's
                // origin with unit scale instead of being moved to keep a world position.
                go.transform.SetParent(parent, false);
                childTr = go.transform;
            }
            T comp = childTr.GetComponent<T>();
            if (comp == null)
            {
                // A child with the right name but without T gets T added rather than being
                // replaced.
                comp = childTr.gameObject.AddComponent<T>();
            }
            return comp;
        }

        /// <summary>
        /// Same lookup and create rule as EnsureChild, but the CanvasRenderer is listed along with
        /// the text component on creation.
        /// </summary>
        private static TextMeshProUGUI EnsureChildTMP(Transform parent, string childName)
        {
            if (parent == null) return null;
            Transform childTr = parent.Find(childName);
            if (childTr == null)
            {
                GameObject go = new GameObject(childName, typeof(RectTransform), typeof(CanvasRenderer), typeof(TextMeshProUGUI));
                go.transform.SetParent(parent, false);
                childTr = go.transform;
            }
            TextMeshProUGUI comp = childTr.GetComponent<TextMeshProUGUI>();
            if (comp == null)
            {
                comp = childTr.gameObject.AddComponent<TextMeshProUGUI>();
            }
            return comp;
        }

        /// <summary>
        /// Anchors at both corners with zero offsets make the rect cover its parent exactly and
        /// follow it when the parent resizes.
        /// </summary>
        private static void SetFullStretch(RectTransform rt)
        {
            if (rt == null) return;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.anchoredPosition = Vector2.zero;
            rt.sizeDelta = Vector2.zero;
        }
    }
}
