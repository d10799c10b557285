/*
 * Recolours the UI under this GameObject into a bright cartoon palette, picking the screen to
 * theme (profile, ranking, clan, battle pass or shop) from a substring of the GameObject's own
 * name. Each screen method walks a fixed list of child paths relative to this transform and hands
 * them to the helpers, which set Image colours, set text colours or add text drop shadows. Missing
 * paths or components are skipped without error, so a screen whose hierarchy differs is only
 * partly themed. Within a screen, later calls overwrite earlier ones, so broad text recolours come
 * before the narrower button overrides.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace ZENDAVO.Runtime.UI
{
    /// <summary>
    /// A component that themes the hierarchy beneath it each time it wakes or is enabled; it holds
    /// no per-instance state beyond its Transform and GameObject name.
    /// </summary>
    [AddComponentMenu("LansaFen/UI/Cartoon Theme")]
    public class bl_LansaFenCartoonTheme : MonoBehaviour
    {

        // ========== Palette ==========

        public static readonly Color BgWhite = new Color(0.97f, 0.98f, 1.00f, 1f);
        /// <summary>
        /// Shared static colours used by all the screen methods; all are fully opaque except the
        /// two overlays and Transparent.
        /// </summary>
        public static readonly Color BgCream = new Color(1.00f, 0.98f, 0.90f, 1f);
        public static readonly Color CardBlue = new Color(0.15f, 0.55f, 1.00f, 1f);
        public static readonly Color CardBlueDark = new Color(0.08f, 0.38f, 0.85f, 1f);
        public static readonly Color CardYellow = new Color(1.00f, 0.80f, 0.08f, 1f);
        public static readonly Color CardOrange = new Color(1.00f, 0.55f, 0.10f, 1f);
        public static readonly Color CardRed = new Color(1.00f, 0.22f, 0.22f, 1f);
        public static readonly Color CardGreen = new Color(0.12f, 0.88f, 0.35f, 1f);
        public static readonly Color CardPurple = new Color(0.58f, 0.18f, 1.00f, 1f);
        public static readonly Color CardPink = new Color(1.00f, 0.30f, 0.65f, 1f);
        public static readonly Color InkDark = new Color(0.07f, 0.07f, 0.10f, 1f);
        public static readonly Color TextWhite = Color.white;
        public static readonly Color TextDark = new Color(0.10f, 0.10f, 0.14f, 1f);
        /// <summary>
        /// The overlays keep some alpha (0.88 and 0.80), so the content behind them stays faintly
        /// visible.
        /// </summary>
        public static readonly Color OverlayDark = new Color(0.07f, 0.07f, 0.10f, 0.88f);
        public static readonly Color OverlayBlue = new Color(0.10f, 0.35f, 0.90f, 0.80f);
        public static readonly Color Transparent = new Color(0f, 0f, 0f, 0f);

        public const string FONT_BANGERS_GUID = "125cb55b44b24c4393181402bc6200e6";
        public const string FONT_ANTON_GUID = "8a89fa14b10d46a99122fd4f73fca9a2";
        public const string FONT_KHULA_GUID = "65bab3a880c5c3a4dbf6d1c8afb8de16";

        // ========== Lifecycle ==========

        void Awake()
        {
            // On an object that starts active, Awake and then OnEnable both run, so Apply runs
            // twice on first activation; that is harmless because every step only assigns colours
            // or reuses an existing Shadow.
            Apply();
        }

        void OnEnable()
        {
            // Re-applying on every enable restores the theme after the object has been hidden and
            // shown again.
            Apply();
        }

        public void Apply()
        {
            // Dispatch depends on the object's name, so renaming the GameObject changes or
            // disables the theme.
            string n = gameObject.name;

            // The checks run in order and the first match wins, so a name containing both
            // "Profile" and "Shop" gets only the profile theme; a name matching none of them
            // leaves everything unchanged.
            if (n.Contains("Profile"))
            {
                ApplyProfile();
            }
            else if (n.Contains("Ranking"))
            {
                ApplyRanking();
            }
            else if (n.Contains("Clan"))
            {
                ApplyClan();
            }
            else if (n.Contains("BattlePass") || n.Contains("Battle Pass"))
            {
                // Both the joined and the spaced spelling are accepted, so "BattlePass" and
                // "Battle Pass" both select this theme.
                ApplyBattlePass();
            }
            else if (n.Contains("Shop"))
            {
                ApplyShop();
            }
        }

        // =================================================================
        //  PROFILE
        // =================================================================

        void ApplyProfile()
        {
            // Root background
            SetImageColor("Account/Window", BgWhite);

            // Header bar
            SetImageColor("Account/Window/TopBar", CardBlue);

            // Avatar frame ring
            SetImageColor("Account/Window/AvatarFrame", CardYellow);

            // Settings panel
            SetImageColor("Account/Settings", BgCream);
            // Both the Settings root and its Background child are tinted cream, covering either
            // layout where the Image sits.
            SetImageColor("Account/Settings/Background", BgCream);

            // Stat cards — cycle through colors
            var cardColors = new[] { CardBlue, CardYellow, CardRed, CardGreen, CardPurple, CardOrange };
            // The six card paths pair with the six colours by index, so each card gets a distinct
            // colour.
            var cardPaths = new[]
            {
                "Account/Window/Layout/Card0",
                "Account/Window/Layout/Card1",
                "Account/Window/Layout/Card2",
                "Account/Window/Layout/Card3",
                "Account/Window/Layout/Card4",
                "Account/Window/Layout/Card5",
            };
            for (int i = 0; i < cardPaths.Length; i++)
            {
                // The modulo wraps the colour index; with six of each, Card3 gets index 3
                // (CardGreen), while a seventh path would wrap to index 0 (CardBlue).
                SetImageColor(cardPaths[i], cardColors[i % cardColors.Length]);
            }

            // Edit & Logout buttons
            SetImageColor("Account/Window/EditButton", CardGreen);
            // Edit is green and Logout is red, so the destructive action stands out.
            SetImageColor("Account/Window/LogoutButton", CardRed);

            // Set white text on top bar title
            SetTextColor("Account/Window/TopBar/Title", TextWhite);

            // Make card labels white
            SetTextAllInChildren("Account/Window/Layout", TextWhite);

            // Settings text to dark
            SetTextAllInChildren("Account/Settings", TextDark);

            // Shadow on text
            AddShadowToChildren("Account/Window/TopBar");

            // A message is logged on every successful dispatch, including the repeated calls from
            // Awake and OnEnable.
            Debug.Log("[CartoonTheme] Profile applied.");
        }

        // =================================================================
        //  RANKING
        // =================================================================

        void ApplyRanking()
        {
            // Leaderboard panel
            SetImageColor("Content/Ranking/Panel", BgWhite);

            // Header banner & refresh button
            SetImageColor("Content/Ranking/Panel/TopBanner", CardBlue);
            // Refresh is set after TopBanner because it is a separate child with its own Image;
            // the banner colour does not reach it.
            SetImageColor("Content/Ranking/Panel/TopBanner/Refresh", CardYellow);

            // Column header strip
            SetImageColor("Content/Ranking/Panel/RankingInfo/Background", CardYellow);

            // Rows area
            SetImageColor("Content/Ranking/Panel/ScrollView", BgCream);

            // Banner text white, column titles and rows dark
            SetTextAllInChildren("Content/Ranking/Panel/TopBanner", TextWhite);
            // Column titles and rows are recoloured dark so they read against the yellow strip and
            // the cream scroll area.
            SetTextAllInChildren("Content/Ranking/Panel/RankingInfo", TextDark);
            SetTextAllInChildren("Content/Ranking/Panel/ScrollView", TextDark);

            // Shadow on banner text
            AddShadowToChildren("Content/Ranking/Panel/TopBanner");

            Debug.Log("[CartoonTheme] Ranking applied.");
        }

        // =================================================================
        //  CLAN
        // =================================================================

        void ApplyClan()
        {
            // Dimmed backdrop
            SetImageColor("Fade", OverlayBlue);

            // Navigation buttons
            SetImageColor("Top/My Clan Button", CardBlue);
            // Each navigation button gets its own colour so the three tabs are easy to tell apart.
            SetImageColor("Top/Home Button", CardYellow);
            SetImageColor("Top/Invitations Button", CardPurple);

            // Clan list
            SetImageColor("Windows/Clans/TopClans/Top (1)", BgWhite);
            SetImageColor("Windows/Clans/Search Clan/Search Button", CardGreen);

            // Create clan
            SetImageColor("Windows/Player Clan/Create Clan/Creation Form/Create Button", CardOrange);
            SetImageColor("Windows/Player Clan/Create Clan/Purchase Window", BgCream);

            // My clan
            SetImageColor("Windows/Player Clan/MyClan/Player Clan Info", BgWhite);
            SetImageColor("Windows/Player Clan/MyClan/Player Clan Info/Leave Clan", CardRed);

            // Invitations
            SetImageColor("Windows/Invitations/Player Invite Form/Invite Button", CardGreen);

            // Panels dark text, button labels white
            SetTextAllInChildren("Windows", TextDark);
            // The whole "Windows" subtree was just set dark; the following calls then override
            // specific button labels back to white, so this ordering must be kept.
            SetTextAllInChildren("Top", TextWhite);
            // These four overrides must stay after the "Windows" call, or the dark pass would
            // repaint the button labels.
            SetTextAllInChildren("Windows/Clans/Search Clan/Search Button", TextWhite);
            SetTextAllInChildren("Windows/Player Clan/Create Clan/Creation Form/Create Button", TextWhite);
            SetTextAllInChildren("Windows/Player Clan/MyClan/Player Clan Info/Leave Clan", TextWhite);
            SetTextAllInChildren("Windows/Invitations/Player Invite Form/Invite Button", TextWhite);

            // Shadow on navigation text
            AddShadowToChildren("Top");

            Debug.Log("[CartoonTheme] Clan applied.");
        }

        // =================================================================
        //  BATTLE PASS
        // =================================================================

        void ApplyBattlePass()
        {
            // Top header
            SetImageColor("Content/TopPanel", CardBlue);

            // Level badge
            SetImageColor("Content/TextGroup/SeasonBg", CardYellow);

            // Upgrade button
            SetImageColor("Content/TextGroup/UpgradeButton", CardRed);

            // Premium panel
            SetImageColor("Content/ScollRect/Content/PremiumPanel", CardYellow);

            // Free panel
            SetImageColor("Content/ScollRect/Content/FreePanel", CardGreen);

            // Item slots
            SetImageColor("Content/ScollRect/Content/PremiumPanel/BPItem [Template]", BgWhite);

            // Lock & Unlocked overlays
            SetImageColor("Content/Lock", CardBlue);
            // Lock and Unlocked are direct children of Content, separate from the item panels.
            SetImageColor("Content/Unlocked", CardGreen);

            // Text colors: header & labels white, dark labels dark
            SetTextColor("Content/TopPanel/Title", TextWhite);
            // The battle pass uses single-object SetTextColor rather than subtree recolours, so
            // only these three named text objects change.
            SetTextColor("Content/TextGroup/Name", TextDark);
            SetTextColor("Content/TextGroup/UpgradeButton/Text", TextWhite);

            // Shadows on header and button text
            AddShadowToChildren("Content/TopPanel");
            AddShadowToChildren("Content/TextGroup/UpgradeButton");

            // Only the header and upgrade button get shadows; the other labels keep their existing
            // look.
            Debug.Log("[CartoonTheme] BattlePass applied.");
        }

        // =================================================================
        //  SHOP
        // =================================================================

        void ApplyShop()
        {
            // Shop screen
            SetImageColor("Content/Background", BgCream);
            SetImageColor("Content/LeftPanel", BgWhite);
            // The Buy button is a child of LeftPanel but has its own Image, so it keeps red
            // despite the white panel.
            SetImageColor("Content/LeftPanel/Buy Button", CardRed);
            SetImageColor("Content/ShopPanel", BgWhite);

            // Bottom tabs
            SetImageColor("Content/ShopPanel/Bottom/Shop", CardBlue);
            SetImageColor("Content/ShopPanel/Bottom/Inventory", CardPurple);
            SetImageColor("Content/ShopPanel/Bottom/Coins", CardYellow);

            // Item card
            SetImageColor("Content/ShopPanel/Scroll View/Viewport/Content/ShopItem (Template)", CardBlue);

            // Checkout, after purchase & coin packs
            SetImageColor("Checkout/Content/Overlay", OverlayDark);
            // The checkout panel sits above the dark overlay, which dims the shop behind it.
            SetImageColor("Checkout/Content/Panel", BgWhite);
            SetImageColor("Checkout/Content/Panel/Purchase Info/Coin Prices/Buy Button", CardGreen);
            SetImageColor("Checkout/Content/Cancel", CardRed);
            SetImageColor("After Purchase/Content", BgWhite);
            SetImageColor("After Purchase/Content/Continue Button", CardGreen);
            SetImageColor("Coins Pack Window/Content/Panel", BgCream);
            SetImageColor("Coins Pack Window/Content/Panel/Panel/Coin Pack", CardYellow);

            // Text colors: panels dark, buttons, tabs and cards white
            SetTextAllInChildren("Content/LeftPanel", TextDark);
            // LeftPanel text is set dark first, then the Buy button subtree is overridden to
            // white; swapping the two lines would leave the button text dark.
            SetTextAllInChildren("Content/LeftPanel/Buy Button", TextWhite);
            SetTextAllInChildren("Content/ShopPanel/Bottom", TextWhite);
            SetTextAllInChildren("Content/ShopPanel/Scroll View/Viewport/Content/ShopItem (Template)", TextWhite);
            SetTextAllInChildren("Checkout/Content/Panel", TextDark);
            SetTextAllInChildren("Checkout/Content/Panel/Purchase Info/Coin Prices/Buy Button", TextWhite);
            SetTextAllInChildren("Checkout/Content/Cancel", TextWhite);
            SetTextAllInChildren("After Purchase/Content", TextDark);
            SetTextAllInChildren("After Purchase/Content/Continue Button", TextWhite);

            // Shadows on button text
            AddShadowToChildren("Content/LeftPanel/Buy Button");
            AddShadowToChildren("Content/ShopPanel/Bottom");

            Debug.Log("[CartoonTheme] Shop applied.");
        }

        // =================================================================
        //  Helpers
        // =================================================================

        /// <summary>
        /// Change Image.color on a child found by relative path from this component's transform.
        /// </summary>
        private void SetImageColor(string path, Color color)
        {
            // Transform.Find treats the slash-separated string as a path from this transform, so
            // every path in the screen methods is relative to the themed object.
            Transform t = transform.Find(path);
            if (t == null) return;

            // Only an Image on the found object itself is recoloured; Images on its children are
            // left alone.
            Image img = t.GetComponent<Image>();
            if (img != null)
            {
                img.color = color;
            }
        }

        /// <summary>
        /// Change Text.color on a child found by relative path.
        /// </summary>
        private void SetTextColor(string path, Color color)
        {
            // Unlike the subtree helpers, this touches only the object at the exact path, not its
            // descendants.
            Transform t = transform.Find(path);
            if (t == null) return;

            // TextMeshPro and legacy Text are each checked, and whichever is present is coloured.
            TextMeshProUGUI tmp = t.GetComponent<TextMeshProUGUI>();
            if (tmp != null) tmp.color = color;

            // Both checks run independently, so an object carrying both text types gets both
            // recoloured.
            Text txt = t.GetComponent<Text>();
            if (txt != null) txt.color = color;
        }

        /// <summary>
        /// Change ALL TextMeshProUGUI and Text colors in the child hierarchy.
        /// </summary>
        private void SetTextAllInChildren(string path, Color color)
        {
            // A missing parent makes the whole call a no-op, which leaves any later override calls
            // with nothing to override.
            Transform parent = transform.Find(path);
            if (parent == null) return;

            // Passing true includes inactive descendants, so hidden panels are already themed when
            // they are shown; the results also include the parent itself.
            var allText = parent.GetComponentsInChildren<TextMeshProUGUI>(true);
            for (int i = 0; i < allText.Length; i++)
            {
                allText[i].color = color;
            }

            // The legacy UI Text pass mirrors the TextMeshPro pass, so screens that mix both
            // systems get one colour.
            var allLegacyText = parent.GetComponentsInChildren<Text>(true);
            for (int i = 0; i < allLegacyText.Length; i++)
            {
                allLegacyText[i].color = color;
            }
        }

        /// <summary>
        /// Add a drop shadow to all TextMeshProUGUI components in the hierarchy.
        /// </summary>
        private void AddShadowToChildren(string path)
        {
            // Shadows go only on TextMeshProUGUI objects in the subtree, including inactive ones;
            // legacy Text objects get none.
            Transform parent = transform.Find(path);
            if (parent == null) return;

            var allText = parent.GetComponentsInChildren<TextMeshProUGUI>(true);
            for (int i = 0; i < allText.Length; i++)
            {
                // An existing Shadow is reused instead of adding another, so calling Apply
                // repeatedly never stacks duplicate shadows.
                var shadow = allText[i].GetComponent<Shadow>();
                if (shadow == null)
                {
                    shadow = allText[i].gameObject.AddComponent<Shadow>();
                }
                // The shadow colour matches InkDark's RGB with alpha 0.9, and it is reassigned
                // even on a reused Shadow, so any earlier setting is overwritten.
                shadow.effectColor = new Color(0.07f, 0.07f, 0.10f, 0.9f);
                // An offset of (3, -3) puts the shadow 3 units right of and 3 units below the
                // text.
                shadow.effectDistance = new Vector2(3f, -3f);
            }
        }
    }
}
