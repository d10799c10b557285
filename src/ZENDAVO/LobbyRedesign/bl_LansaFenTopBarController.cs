/*
 * Restyles a lobby top bar every frame by reading state that other components set. CacheTabs
 * collects the Button children of the buttons container. Update marks a tab active when its button
 * is not interactable, then recolors its label and toggles its ActiveIndicator. It also rewrites
 * the player name to show a red [ADMIN] tag and adds group separators to the credit and coin
 * labels, remembering the last text seen so unchanged labels are skipped. At most every 0.35 s of
 * unscaled time it pushes sibling panels, the Overall Windows container and the lobby window roots
 * down below the bar, and ExecuteAlways makes all of this run in the editor too.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace ZENDAVO.LobbyRedesign
{
    /// <summary>
    /// LansaFen Elite Top Bar Interactive Controller
    /// Handles Top Bar Tabs (active state indicator coloring), Player Name Formatting/Colouring ([ADMIN] label),
    /// and normal AutoFormat comma separators for credits/coins.
    /// </summary>
    [ExecuteAlways]
    public class bl_LansaFenTopBarController : MonoBehaviour
    {
        /// <summary>
        /// Any reference left empty is filled by CacheTabs from fixed paths under this object:
        /// Buttons, Profile/PlayerName, Profile/Gold Coin/amount and Profile/XP Coin/amount.
        /// </summary>
        [Header("References")]
        public Transform buttonsContainer;
        public TextMeshProUGUI playerNameText;
        public TextMeshProUGUI creditsText;
        public TextMeshProUGUI coinsText;

        [Header("Colors")]
        public Color normalTextColor = new Color(0.72f, 0.78f, 0.86f, 0.9f);
        public Color activeTextColor = Color.white;
        /// <summary>
        /// Used in place of the normal and active text colors for tabs tagged as battle pass.
        /// </summary>
        public Color bpNormalTextColor = new Color(1.0f, 0.82f, 0.35f, 0.95f);
        public Color bpActiveTextColor = new Color(1.0f, 0.95f, 0.7f, 1.0f);

        [Header("Content Positioning Below Top Bar")]
        public float topBarHeight = 50f;
        public bool enforceContentBelowBar = true;

        /// <summary>
        /// One entry per Button child of the container. The indicator and label can be null, and
        /// both are checked before use.
        /// </summary>
        private struct TabItem
        {
            public Button button;
            public Image background;
            public TextMeshProUGUI label;
            public GameObject indicator;
            public bool isBattlePass;
        }

        private List<TabItem> tabs = new List<TabItem>();

        // Text formatting caches
        private string lastRawPlayerName = "";
        private string lastRawCredits = "";
        private string lastRawCoins = "";
        /// <summary>
        /// Holds the unscaled time of the last enforcement pass. Because it starts at 0, the first
        /// periodic pass runs once 0.35 s of unscaled time have passed.
        /// </summary>
        private float lastEnforceTime = 0f;

        void Awake()
        {
            // Awake and OnEnable both run when the object starts active, so the first enable
            // caches and enforces twice. OnEnable repeats both on every later re-enable.
            CacheTabs();
            EnforceWindowsBelowTopBar();
        }

        void OnEnable()
        {
            CacheTabs();
            EnforceWindowsBelowTopBar();
        }

        public void CacheTabs()
        {
            // The list is rebuilt from scratch, so calling this again after the hierarchy changes
            // drops stale entries.
            tabs.Clear();
            if (buttonsContainer == null)
            {
                Transform buttons = transform.Find("Buttons");
                if (buttons != null) buttonsContainer = buttons;
            }

            if (buttonsContainer == null) return;

            for (int i = 0; i < buttonsContainer.childCount; i++)
            {
                Transform child = buttonsContainer.GetChild(i);
                Button btn = child.GetComponent<Button>();
                // Children without a Button are skipped, so tab order follows the sibling order of
                // the Button children only.
                if (btn == null) continue;

                TabItem tab = new TabItem();
                tab.button = btn;
                tab.background = child.GetComponent<Image>();
                // This lookup includes inactive children, but the battle pass check below looks
                // only at active text, so a hidden label can be styled but is never used for
                // tagging.
                tab.label = child.GetComponentInChildren<TextMeshProUGUI>(true);
                tab.indicator = null;

                // Tag if Battle Pass
                bool isBP = child.name.ToLower().Contains("battlepass") || (child.GetComponentInChildren<TextMeshProUGUI>()?.text.ToLower().Contains("battlepass") == true);
                // For example, a child named "BattlePass_Tab" matches through its lowercased name,
                // and so does a label reading "BattlePass". A label reading "Battle Pass", with a
                // space, does not match.
                tab.isBattlePass = isBP;

                // Find the indicator bar
                Transform indicatorTf = child.Find("ActiveIndicator");
                // The indicator is optional. Without one, the tab's state shows only through its
                // label color.
                if (indicatorTf != null)
                {
                    tab.indicator = indicatorTf.gameObject;
                }

                tabs.Add(tab);
            }

            // Cache profile texts
            if (playerNameText == null)
            {
                Transform playerTf = transform.Find("Profile/PlayerName");
                if (playerTf != null) playerNameText = playerTf.GetComponent<TextMeshProUGUI>();
            }
            if (creditsText == null)
            {
                Transform creditsTf = transform.Find("Profile/Gold Coin/amount");
                if (creditsTf != null) creditsText = creditsTf.GetComponent<TextMeshProUGUI>();
            }
            if (coinsText == null)
            {
                Transform coinsTf = transform.Find("Profile/XP Coin/amount");
                if (coinsTf != null) coinsText = coinsTf.GetComponent<TextMeshProUGUI>();
            }
        }

        void Update()
        {
            // Tabs, name and coins are checked every frame, because the code that changes them
            // sets no event here.
            UpdateTabsState();
            UpdatePlayerNameFormat();
            UpdateCoinsFormat();

            // Periodically enforce lobby content windows below the bar
            if (enforceContentBelowBar && Time.unscaledTime - lastEnforceTime > 0.35f)
            {
                // For example, if the last pass ran at 10.0 s, the next runs on the first frame
                // after 10.35 s. Unscaled time keeps this running while timeScale is 0.
                lastEnforceTime = Time.unscaledTime;
                EnforceWindowsBelowTopBar();
            }
        }

        public void EnforceWindowsBelowTopBar()
        {
            if (!enforceContentBelowBar) return;

            // 1. Enforce peer elements of the TopBar (e.g. the background card)
            if (transform.parent != null)
            {
                // Every sibling with a RectTransform is passed on, but PositionRectBelow only
                // moves those anchored near the top.
                for (int i = 0; i < transform.parent.childCount; i++)
                {
                    Transform peer = transform.parent.GetChild(i);
                    if (peer == transform) continue;
                    RectTransform rt = peer.GetComponent<RectTransform>();
                    if (rt != null)
                    {
                        PositionRectBelow(rt, topBarHeight);
                    }
                }
            }

            // 2. Locate MainView_UI shared window container
            Transform mainUi = (transform.parent != null && transform.parent.parent != null && transform.parent.parent.parent != null) 
                ? transform.parent.parent.parent : null;

            // mainUi is the bar's great-grandparent, so finding Overall Windows depends on the bar
            // sitting exactly three levels below that container.
            if (mainUi != null)
            {
                // Find "Overall Windows" container
                Transform overallWindows = mainUi.Find("Overall Windows");
                if (overallWindows != null)
                {
                    RectTransform rt = overallWindows.GetComponent<RectTransform>();
                    if (rt != null)
                    {
                        PositionRectBelow(rt, topBarHeight);
                    }
                }
            }

            // 3. Proactively find and push all lobby windows from the ZENDAVO dictionary
            if (bl_LobbyUI.Instance != null && bl_LobbyUI.Instance.windows != null)
            {
                for (int i = 0; i < bl_LobbyUI.Instance.windows.Count; i++)
                {
                    bl_LobbyUI.WindowUI win = bl_LobbyUI.Instance.windows[i];
                    // The bar's own root is excluded so it is never pushed below itself.
                    if (win != null && win.UIRoot != null && win.UIRoot != gameObject)
                    {
                        RectTransform rt = win.UIRoot.GetComponent<RectTransform>();
                        if (rt != null)
                        {
                            PositionRectBelow(rt, topBarHeight);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only rects with anchorMax.y of at least 0.95 are changed. The top offset is set to
        /// -topOffset unless it is already no higher than 0.5 above that. With topOffset 50, an
        /// offsetMax.y of 0 is greater than -49.5 and becomes -50, while -50 or -60 are left alone.
        /// If anchorMin.y is at most 0.05, a negative bottom offset is raised to 0.
        /// </summary>
        public static void PositionRectBelow(RectTransform rt, float topOffset)
        {
            if (rt == null) return;

            // Only adjust windows anchored to the top edge (anchorMax.y >= 0.95f)
            if (rt.anchorMax.y >= 0.95f)
            {
                Vector2 offsetMax = rt.offsetMax;
                if (offsetMax.y > -topOffset + 0.5f)
                {
                    offsetMax.y = -topOffset;
                    rt.offsetMax = offsetMax;
                }

                // Also trim the bottom if it is fully stretched to keep the content area tidy
                if (rt.anchorMin.y <= 0.05f)
                {
                    Vector2 offsetMin = rt.offsetMin;
                    if (offsetMin.y < 0f)
                    {
                        offsetMin.y = 0f;
                        rt.offsetMin = offsetMin;
                    }
                }
            }
        }

        private void UpdateTabsState()
        {
            // Caches again when the list is empty but buttons exist, for example when children
            // were added after the component was enabled.
            if (tabs.Count == 0 && buttonsContainer != null && buttonsContainer.childCount > 0)
            {
                CacheTabs();
            }

            for (int i = 0; i < tabs.Count; i++)
            {
                TabItem tab = tabs[i];
                if (tab.button == null) continue;

                // State is read, not tracked here, so any code that makes a button
                // non-interactable makes its tab look selected.
                bool active = !tab.button.interactable; // clicked button is non-interactable by ZENDAVO TopBarController

                // Update indicator line
                if (tab.indicator != null && tab.indicator.activeSelf != active)
                {
                    tab.indicator.SetActive(active);
                }

                // Update label text colors
                if (tab.label != null)
                {
                    Color targetText;
                    if (tab.isBattlePass)
                    {
                        targetText = active ? bpActiveTextColor : bpNormalTextColor;
                    }
                    else
                    {
                        targetText = active ? activeTextColor : normalTextColor;
                    }

                    // Colors are assigned only when they change, so frames with no change leave
                    // the label untouched.
                    if (tab.label.color != targetText)
                    {
                        tab.label.color = targetText;
                    }
                }
            }
        }

        private void UpdatePlayerNameFormat()
        {
            if (playerNameText == null) return;
            string current = playerNameText.text;
            // The cache holds the raw text last seen. After a rewrite, the label's new text
            // differs from the cache, so the next frame processes it once more. The rewritten text
            // contains "ADMIN", not "Admin", so that second pass changes nothing.
            if (string.IsNullOrEmpty(current) || current == lastRawPlayerName) return;
            lastRawPlayerName = current;

            string processed = current;

            // Admin tag color format: [ADMIN]
            if (processed.Contains("(Admin)") || processed.Contains("Admin"))
            {
                // Case-insensitively replaces a color tag whose only content is Admin, with
                // optional parentheses and spaces. For example, "<color=#00FF00> (Admin) </color>"
                // becomes the red bold [ADMIN] tag.
                processed = Regex.Replace(processed, @"<color=#[0-9a-fA-F]+>\s*\(?Admin\)?\s*</color>", "<color=#FF3344><b>[ADMIN]</b></color>", RegexOptions.IgnoreCase);
                if (processed.Contains("(Admin)"))
                {
                    // A bare "(Admin)" with no color tag is replaced as well. A bare "Admin"
                    // without parentheses is left as it is.
                    processed = processed.Replace("(Admin)", "<color=#FF3344><b>[ADMIN]</b></color>");
                }
            }

            if (processed != current)
            {
                playerNameText.text = processed;
            }
        }

        private void UpdateCoinsFormat()
        {
            FormatNumberWithCommas(creditsText, ref lastRawCredits);
            FormatNumberWithCommas(coinsText, ref lastRawCoins);
        }

        /// <summary>
        /// Strips commas, parses the text as a long and writes it back with N0, which uses the
        /// current culture's group separator. For example, "1234567" and "1,234,567" both show as
        /// "1,234,567" under an English culture. Text that is not a whole number, such as "12.5" or
        /// "1.2K", is cached but not changed.
        /// </summary>
        private void FormatNumberWithCommas(TextMeshProUGUI label, ref string cache)
        {
            if (label == null) return;
            string current = label.text;
            if (string.IsNullOrEmpty(current) || current == cache) return;
            cache = current;

            string clean = current.Replace(",", "").Trim();
            if (long.TryParse(clean, out long val))
            {
                // AutoFormat comma integration
                string formatted = val.ToString("N0");
                if (formatted != current)
                {
                    label.text = formatted;
                    // Caching the formatted text lets the next frame see the label as unchanged
                    // and skip parsing it again.
                    cache = formatted;
                }
            }
        }
    }
}
