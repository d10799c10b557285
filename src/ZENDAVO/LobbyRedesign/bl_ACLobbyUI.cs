/*
 * Wires a lobby header of tab, region and action buttons to the scene's bl_LobbyUI. Wire, called
 * from Start, gives each button a click listener that keeps the button's list index, so tab i
 * opens tabWindows[i] through ChangeWindow and region i passes i to ChangeServerCloud. The tab
 * lists are matched only by index, so a tab with no label, underline or window name can still be
 * selected and just skips the missing part. Every action finds the lobby through the static Lobby
 * property, which caches the first instance found and shares it across all instances of this
 * component.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;
using TMPro;

namespace ZENDAVO.LobbyRedesign
{
    /// <summary>
    /// Arctic Combat-style lobby header.
    /// Each tab opens the ZENDAVO window named at the same index in tabWindows.
    /// Also handles the channel / region strip and the play, options and quit actions.
    /// </summary>
    [AddComponentMenu("ZENDAVO/Lobby/AC Lobby UI")]
    public class bl_ACLobbyUI : MonoBehaviour
    {
        /// <summary>
        /// Index i in tabButtons, tabLabels and tabUnderlines is the same tab. The lists may have
        /// different lengths: RefreshTabVisuals walks tabButtons and skips a label or underline
        /// that lies past the end of its list.
        /// </summary>
        [Header("Navigation (index aligned)")]
        public List<Button> tabButtons = new List<Button>();
        public List<TextMeshProUGUI> tabLabels = new List<TextMeshProUGUI>();
        public List<Image> tabUnderlines = new List<Image>();
        /// <summary>
        /// ZENDAVO window names. Order = same index as tabButtons / labels.
        /// </summary>
        [Tooltip("ZENDAVO window name opened by each tab. Must exist in bl_LobbyUI.windows.")]
        public List<string> tabWindows = new List<string>();

        /// <summary>
        /// The index of the clicked region button picks which regionLabels entry is highlighted,
        /// and the same index is sent to ChangeServerCloud, so the list order must match the
        /// lobby's server cloud order.
        /// </summary>
        [Header("Channel / region")]
        public List<Button> regionButtons = new List<Button>();
        public List<TextMeshProUGUI> regionLabels = new List<TextMeshProUGUI>();

        [Header("Actions")]
        public Button playButton;
        public Button optionsButton;
        public Button quitButton;

        /// <summary>
        /// SelectTab sets this before it checks the range, so an out-of-range value draws every tab
        /// as unselected. The starting value 0 highlights the first tab when Wire runs, without
        /// opening its window.
        /// </summary>
        [Header("Runtime")]
        public int currentTab = 0;

        [Header("Arctic Combat palette")]
        public Color accent = new Color(1f, 0.3922f, 0f, 1f);
        public Color accentDim = new Color(0.75f, 0.2900f, 0f, 1f);
        public Color textHi = new Color(1f, 1f, 1f, 1f);
        public Color textLo = new Color(0.8897f, 0.8897f, 0.8897f, 1f);

        /// <summary>
        /// ZENDAVO window opened by the play button.
        /// </summary>
        public string playWindow = "room list";

        /// <summary>
        /// This field is static, so one cached lobby is shared by every instance. It is kept until
        /// Unity's == reports the object destroyed, and then the getter searches again.
        /// </summary>
        private static bl_LobbyUI CachedUI;
        public static bl_LobbyUI Lobby
        {
            get
            {
                // The singleton is tried first, then a scene search. The result can still be null
                // when no bl_LobbyUI exists, and every caller checks for that.
                if (CachedUI == null) { CachedUI = bl_LobbyUI.Instance; }
                if (CachedUI == null) { CachedUI = FindObjectOfType<bl_LobbyUI>(); }
                return CachedUI;
            }
        }

        void Start()
        {
            Wire();
        }

        public void Wire()
        {
            for (int i = 0; i < tabButtons.Count; i++)
            {
                if (tabButtons[i] == null) { continue; }
                // i is copied into a local so that each lambda keeps its own index. The for loop's
                // i is a single shared variable, so capturing it directly would give every
                // listener the value left after the loop.
                int index = i;
                tabButtons[i].onClick.AddListener(() => { SelectTab(index); });
            }

            for (int i = 0; i < regionButtons.Count; i++)
            {
                if (regionButtons[i] == null) { continue; }
                int index = i;
                regionButtons[i].onClick.AddListener(() => { SelectRegion(index); });
            }

            if (playButton != null) { playButton.onClick.AddListener(OnPlay); }
            if (optionsButton != null) { optionsButton.onClick.AddListener(OnOptions); }
            if (quitButton != null) { quitButton.onClick.AddListener(OnQuit); }

            // Draws the highlight for currentTab at startup without opening its window.
            RefreshTabVisuals();
        }

        /// <summary>
        /// Open ZENDAVO window for this tab.
        /// </summary>
        public void SelectTab(int index)
        {
            // The visuals update before the range check, so a tab with no matching window name
            // still shows as selected.
            currentTab = index;
            RefreshTabVisuals();

            if (index < 0 || index >= tabWindows.Count)
            {
                return;
            }

            bl_LobbyUI lobby = Lobby;
            if (lobby == null)
            {
                Debug.LogWarning("[bl_ACLobbyUI] bl_LobbyUI não encontrado na cena.");
                return;
            }

            lobby.ChangeWindow(tabWindows[index]);
        }

        /// <summary>
        /// Highlights the selected channel and changes the server cloud to that index.
        /// </summary>
        public void SelectRegion(int index)
        {
            // Only the labels are recolored, because regions have no underline. An index that
            // matches no label leaves every label dim.
            for (int i = 0; i < regionLabels.Count; i++)
            {
                if (regionLabels[i] == null) { continue; }
                bool on = (i == index);
                regionLabels[i].color = on ? accent : textLo;
                regionLabels[i].fontStyle = on ? FontStyles.Bold : FontStyles.Normal;
            }

            // The highlight has already been applied even if no lobby is found, so the strip can
            // show a region that the server cloud never switched to.
            bl_LobbyUI lobby = Lobby;
            if (lobby != null)
            {
                lobby.ChangeServerCloud(index);
            }
        }

        private void OnPlay()
        {
            bl_LobbyUI lobby = Lobby;
            if (lobby != null)
            {
                // playWindow defaults to "room list" and can be changed per instance in the
                // inspector.
                lobby.ChangeWindow(playWindow);
            }
        }

        private void OnOptions()
        {
            bl_LobbyUI lobby = Lobby;
            if (lobby != null)
            {
                lobby.ChangeWindow("options");
            }
        }

        private void OnQuit()
        {
            bl_LobbyUI lobby = Lobby;
            if (lobby != null)
            {
                lobby.Quit();
            }
        }

        /// <summary>
        /// For example, with three tabs and currentTab 1, tab 1's label becomes accent and bold and
        /// its underline is enabled, while tabs 0 and 2 get textLo, normal weight and a disabled
        /// underline.
        /// </summary>
        private void RefreshTabVisuals()
        {
            for (int i = 0; i < tabButtons.Count; i++)
            {
                bool on = (i == currentTab);

                if (i < tabLabels.Count && tabLabels[i] != null)
                {
                    tabLabels[i].color = on ? accent : textLo;
                    tabLabels[i].fontStyle = on ? FontStyles.Bold : FontStyles.Normal;
                }
                if (i < tabUnderlines.Count && tabUnderlines[i] != null)
                {
                    tabUnderlines[i].enabled = on;
                    // Every underline is colored accent, so only its enabled state shows which tab
                    // is selected.
                    tabUnderlines[i].color = accent;
                }
            }
        }
    }
}
