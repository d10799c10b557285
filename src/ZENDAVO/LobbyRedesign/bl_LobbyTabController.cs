/*
 * Drives a row of lobby tabs. Selecting a tab recolors every tab's image and text, then opens the
 * window named at the same index in windowNames on the scene's bl_LobbyUI. Awake caches each
 * button's Image and text into tabImages and tabTexts, which SelectTab reads by index, so Awake
 * must run before the first SelectTab. Start wires the buttons and selects tab 0. Loadout-style
 * names load the Customizer scene instead of changing the window.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

namespace ZENDAVO.LobbyRedesign
{
    public class bl_LobbyTabController : MonoBehaviour
    {
        [Header("Tab Buttons")]
        public List<Button> tabButtons = new List<Button>();

        [Header("Tab Panels")]
        [Header("ZENDAVO Window Names")]
        [Tooltip("The name of the window in bl_LobbyUI to open for each tab.")]
        public List<string> windowNames = new List<string> { "room list", "barracks", "loadout", "battlepass", "shop", "profile" };

        [Header("Tab Colors")]
        public Color activeTabColor = new Color(0.961f, 0.82f, 0f);
        public Color inactiveTabColor = new Color(1f, 1f, 1f, 0.25f);
        public Color activeTextColor = Color.black;
        public Color inactiveTextColor = new Color(1f, 1f, 1f, 0.7f);

        private int currentTabIndex = 0;
        private List<Image> tabImages = new List<Image>();
        private List<TextMeshProUGUI> tabTexts = new List<TextMeshProUGUI>();
        public Button playButton;

        void Awake()
        {
            // Cache tab images and text
            foreach (var btn in tabButtons)
            {
                tabImages.Add(btn.GetComponent<Image>());
                tabTexts.Add(btn.GetComponentInChildren<TextMeshProUGUI>());
            }
        }

        void Start()
        {
            for (int i = 0; i < tabButtons.Count; i++)
            {
                // The index is copied so each listener keeps its own tab number rather than the
                // loop's final value.
                int index = i;
                tabButtons[i].onClick.AddListener(() => SelectTab(index));
            }

            // Default to the first tab
            SelectTab(0);

            // Wire Play Button
            if (playButton != null)
            {
                // The lobby is looked up on every click, and Play always opens "room list"
                // whatever tab is selected.
                playButton.onClick.AddListener(() => 
                {
                    bl_LobbyUI lobby = FindObjectOfType<bl_LobbyUI>();
                    if (lobby != null) lobby.ChangeWindow("room list");
                });
            }
        }

        public void SelectTab(int index)
        {
            // Stored here, but the visuals below use the index argument directly.
            currentTabIndex = index;

            // Update Tabs Visuals
            for (int i = 0; i < tabButtons.Count; i++)
            {
                bool isActive = (i == index);

                if (tabImages.Count > i && tabImages[i] != null)
                {
                    tabImages[i].color = isActive ? activeTabColor : inactiveTabColor;
                }

                if (tabTexts.Count > i && tabTexts[i] != null)
                {
                    tabTexts[i].color = isActive ? activeTextColor : inactiveTextColor;
                }
            }

            // An index past the end of windowNames recolors the tabs without opening anything.
            if (windowNames.Count > index)
            {
                string winName = windowNames[index];

                // Names are compared in lowercase, so "Loadout" or "ARSENAL" also load the
                // Customizer scene. With the default list, tab 2 ("loadout") takes this branch.
                if (winName.ToLower() == "loadout" || winName.ToLower() == "arsenal" || winName.ToLower() == "customizer")
                {
                    bl_UtilityHelper.LoadLevel("Customizer");
                }
                else
                {
                    // The lobby is searched for on each selection instead of being cached.
                    bl_LobbyUI lobby = FindObjectOfType<bl_LobbyUI>();
                    if (lobby != null)
                    {
                        lobby.ChangeWindow(winName);
                    }
                }
            }
        }
    }
}
