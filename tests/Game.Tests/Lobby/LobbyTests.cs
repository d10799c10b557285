/*
 * Drives the lobby prefab through simulated UI clicks and checks three things: which lobby windows
 * open, how the header, tab-bar and top-bar controls restyle themselves, and what actions they
 * take. Every test starts from the MainMenu scene booted by the constructor and instantiates the
 * prefab through Lobby(). After each click the test waits frames so the components' update code
 * has run before any assertion. Window state is read from the lobby's windows list by name, so the
 * names used here must match that list exactly. The class-selection test also restarts the engine
 * to check that a saved choice survives.
 */
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using ZENDAVO.Internal.Structures;
using ZENDAVO.LobbyRedesign;
using ZENDAVO.Runtime.UI;
using ZENDAVO.Runtime.UI.Bindings;

namespace Game.Tests.Lobby
{
    public class LobbyTests : EngineTest
    {
        /// <summary>
        /// The two frames let the scene's start-up code run before a test touches anything.
        /// </summary>
        public LobbyTests() { Boot("MainMenu"); Frames(2); }

        /// <summary>The shipped lobby, as the host starts it (MainMenu Lobby/Lobby).</summary>
        static bl_LobbyUI Lobby()
        {
            var lobby = Object.Instantiate(Resources.Load<GameObject>("Lobby/Lobby")).GetComponent<bl_LobbyUI>();
            // Two frames let the new lobby finish its own start-up before the caller checks which
            // windows are open.
            Frames(2);
            return lobby;
        }

        /// <summary>
        /// Transform.Find returns null for a path that does not exist, so a renamed child makes
        /// this throw at the lookup instead of returning a usable null.
        /// </summary>
        static T Find<T>(Component root, string path) { return root.transform.Find(path).GetComponent<T>(); }
        /// <summary>
        /// Inactive children are included, so the label is found even while its text object is
        /// hidden.
        /// </summary>
        static TextMeshProUGUI Label(Button b) { return b.GetComponentInChildren<TextMeshProUGUI>(true); }
        /// <summary>
        /// The test fails if the click did not reach the object; one frame then passes so the click
        /// handlers and any restyling have run.
        /// </summary>
        static void Click(Component c) { Assert.True(UiInput.Click(c.gameObject)); Frames(1); }
        /// <summary>
        /// Reports whether the window's root is active itself, not whether it is visible in the
        /// hierarchy. A name missing from the list makes Find return null, and the test throws.
        /// </summary>
        static bool Open(bl_LobbyUI lobby, string name) { return lobby.windows.Find(w => w.Name == name).UIRoot.activeSelf; }

        [Fact]
        public void HeaderTabsOpenTheirWindowsRegionsMoveTheConnectionAndActionsAct()
        {
            var lobby = Lobby();
            // Loadout is left out of the list because that tab switches scene instead of opening a
            // window.
            var h = lobby.GetComponentInChildren<bl_ACLobbyUI>();
            // Every window the lobby's code opens is in the shipped list.
            foreach (var name in h.tabWindows.Concat(lobby.GetComponentInChildren<bl_LobbyTabController>().windowNames.Where(n => n != "loadout"))
                .Concat(new[] { h.playWindow, "options", "host" }))
                Assert.Contains(lobby.windows, w => w.Name == name && w.UIRoot != null);
            // The room list is the window already open when the lobby starts.
            Assert.True(Open(lobby, "room list"));

            // Choosing a header tab swaps the open window and restyles both tabs. The chosen label
            // gets the accent colour, bold text and its underline. The other label drops to the
            // low text colour and loses its underline.
            Click(h.tabButtons[1]);
            Assert.True(Open(lobby, "barracks"));
            Assert.False(Open(lobby, "room list"));
            Assert.Equal(h.accent, h.tabLabels[1].color);
            Assert.Equal(FontStyles.Bold, h.tabLabels[1].fontStyle);
            Assert.Equal(h.textLo, h.tabLabels[0].color);
            Assert.True(h.tabUnderlines[1].enabled);
            Assert.False(h.tabUnderlines[0].enabled);

            // The client starts in the eu region. A region button reconnects to the region at the
            // same index in the lobby's serverRegions, and the three extra frames give that
            // reconnection time before readiness is checked.
            Assert.Equal("eu", PhotonNetwork.CloudRegion);
            Click(h.regionButtons[1]);
            Frames(3);
            Assert.True(PhotonNetwork.IsConnectedAndReady);
            Assert.Equal(lobby.serverRegions[1], PhotonNetwork.CloudRegion);
            Assert.Equal(h.accent, h.regionLabels[1].color);
            Assert.Equal(h.textLo, h.regionLabels[0].color);

            // Options opens its own window, and play goes back to the room list. The quit flag is
            // checked both before and after the click, so the request is shown to come from this
            // button.
            Click(h.optionsButton);
            Assert.True(Open(lobby, "options"));
            Click(h.playButton);
            Assert.True(Open(lobby, "room list"));
            Assert.False(EngineLoop.QuitRequested);
            Click(h.quitButton);
            Assert.True(EngineLoop.QuitRequested);
        }

        [Fact]
        public void TabBarOpensWindowsAndLoadoutLoadsTheCustomizer()
        {
            var lobby = Lobby();
            var bar = lobby.GetComponentInChildren<bl_LobbyTabController>();
            // The final click in this test depends on loadout being the third tab.
            Assert.Equal("loadout", bar.windowNames[2]);

            Assert.True(Open(lobby, "room list"));
            // Tab state colours are set on each button's Image, while text colours are set on its
            // label.
            Assert.Equal(bar.activeTabColor, bar.tabButtons[0].GetComponent<Image>().color);
            Click(bar.tabButtons[1]);
            Assert.True(Open(lobby, "barracks"));
            Assert.False(Open(lobby, "room list"));
            Assert.Equal(bar.activeTextColor, Label(bar.tabButtons[1]).color);
            Assert.Equal(bar.inactiveTabColor, bar.tabButtons[0].GetComponent<Image>().color);

            // Loadout makes Customizer the active scene instead of opening a lobby window.
            Click(bar.tabButtons[2]);
            Assert.Equal("Customizer", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void TopBarMarksTheOpenTabTagsAdminsFormatsCoinsAndPushesWindowsBelow()
        {
            var lobby = Lobby();
            var bar = lobby.GetComponentInChildren<bl_LansaFenTopBarController>();
            // The tabs are the buttons under the bar's Buttons child, in hierarchy order.
            var tabs = bar.transform.Find("Buttons").GetComponentsInChildren<Button>();
            Click(tabs[1]);
            Assert.True(Open(lobby, "battlepass"));
            // The texts are written raw after the bar is up. Within two frames the bar reformats
            // them: a coloured or bracketed admin tag becomes a bold [ADMIN] tag in a fixed
            // colour, a bare number gets group separators, and text that already carries a unit is
            // left alone.
            bar.playerNameText.text = "Bob <color=#00FF00>(Admin)</color>";
            bar.creditsText.text = "1234567";
            bar.coinsText.text = "12 COINS";
            Frames(2);

            // Only the selected tab shows its ActiveIndicator child.
            Assert.True(tabs[1].transform.Find("ActiveIndicator").gameObject.activeSelf);
            Assert.False(tabs[0].transform.Find("ActiveIndicator").gameObject.activeSelf);
            Assert.Equal(bar.bpActiveTextColor, Label(tabs[1]).color);
            Assert.Equal(bar.normalTextColor, Label(tabs[0]).color);
            Assert.Equal("Bob <color=#FF3344><b>[ADMIN]</b></color>", bar.playerNameText.text);
            // N0 uses the current culture's group separator, so the expected text follows the
            // machine's culture and is not a fixed string.
            Assert.Equal(1234567L.ToString("N0"), bar.creditsText.text);
            Assert.Equal("12 COINS", bar.coinsText.text);
            // Every lobby window has its top edge pushed down by the bar's height, so no window
            // sits under the bar.
            foreach (var w in lobby.windows)
                Assert.Equal(-bar.topBarHeight, ((RectTransform)w.UIRoot.transform).offsetMax.y);

            // The battlepass tab uses its own active text colour, while the first tab uses the
            // general one.
            Click(tabs[0]);
            Assert.True(tabs[0].transform.Find("ActiveIndicator").gameObject.activeSelf);
            Assert.False(tabs[1].transform.Find("ActiveIndicator").gameObject.activeSelf);
            Assert.Equal(bar.activeTextColor, Label(tabs[0]).color);
        }

        [Theory]
        [InlineData("Ana <color=#abc123>Admin</color>", "Ana <color=#FF3344><b>[ADMIN]</b></color>")]
        [InlineData("Ana (Admin)", "Ana <color=#FF3344><b>[ADMIN]</b></color>")]
        [InlineData("Admin", "Admin")]
        public void AdminTagOnlyReplacesTheColouredOrBracketedTag(string name, string shown)
        {
            // The three cases are a colour-tagged admin word, a bracketed one, and a bare name
            // with no tag. Only the first two forms are rewritten.
            var bar = Lobby().GetComponentInChildren<bl_LansaFenTopBarController>();
            bar.playerNameText.text = name;
            Frames(3);
            Assert.Equal(shown, bar.playerNameText.text);
        }

        [Fact]
        public void CreateRoomButtonOpensTheHostWindow()
        {
            var lobby = Lobby();
            // The room list's Create button swaps the room list for the host window.
            Click(Find<Button>(lobby, "Windows/Room List/Create"));
            Assert.True(Open(lobby, "host"));
            Assert.False(Open(lobby, "room list"));
        }

        [Fact]
        public void LoadoutDropdownListsTheClassesAndAChosenOneIsSavedAndAnnounced()
        {
            // The handler collects every class-change announcement. It is removed in finally, so a
            // failing assertion does not leave it subscribed for later tests.
            var events = new List<PlayerClass>();
            System.Action<PlayerClass> onChange = c => events.Add(c);
            bl_EventHandler.onPlayerClassChange += onChange;
            try
            {
                var d = Find<TMP_Dropdown>(Lobby(), "Windows/Room List/Class Dropdown");
                // The options are the enum names in declaration order, so an option index equals
                // the enum value, and the first class is selected by default.
                Assert.Equal(System.Enum.GetNames(typeof(PlayerClass)), d.options.Select(o => o.text));
                Assert.Equal(0, d.value);
                Click(d);
                // Clicking the dropdown opens its list. Items are found by the dropdown's
                // generated name, "Item index: label".
                Click(d.transform.Find("Dropdown List/Item 2: Support"));
                Assert.Equal((int)PlayerClass.Support, d.value);
                // One choice writes the class to PlayerPrefs under the extension key, sets the
                // manager's current class, and raises the event exactly once.
                Assert.Equal((int)PlayerClass.Support, PlayerPrefs.GetInt(bl_Extensions.PlayerClassKey));
                Assert.Equal(PlayerClass.Support, bl_ClassManager.Instance.CurrentPlayerClass);
                Assert.Equal(new[] { PlayerClass.Support }, events);

                // A new start restores the class: the manager and the dropdown show it.
                Restart();
                // The lobby is instantiated again after the new boot, so the dropdown's value
                // comes from the class restored at start-up.
                Boot("MainMenu");
                Assert.Equal(PlayerClass.Support, bl_ClassManager.Instance.CurrentPlayerClass);
                Assert.Equal((int)PlayerClass.Support, Find<TMP_Dropdown>(Lobby(), "Windows/Room List/Class Dropdown").value);
                Assert.Equal(PlayerClass.Support, bl_Extensions.GetSavePlayerClass());
            }
            finally { bl_EventHandler.onPlayerClassChange -= onChange; }
        }

        [Fact]
        public void LeftNotifierShowsATextAndHidesItAfterItsOwnTime()
        {
            // The notifier lives in the kill-streak HUD on the Map scene and may be inactive,
            // which is why the search includes inactive objects.
            Boot("Map", "KillStreak/KillStreakHUD");
            var n = Object.FindObjectOfType<bl_UILeftNotifier>(true);
            var text = n.transform.Find("Text").GetComponent<TextMeshProUGUI>();

            // Constructing a notification shows its text at once.
            new ZENDAVOLocalNotification("Ana saiu da partida");
            Assert.Equal("Ana saiu da partida", text.text);
            Frames(120);
            // The second notice arrives 120 frames after the first, and the notifier is still
            // shown 130 frames later, 250 frames after the first notice. It is hidden 120 frames
            // after that, 250 frames after the second notice. So each notice keeps its own timer,
            // lasting more than 130 and at most 250 frames.
            new ZENDAVOLocalNotification("Bia saiu da partida");
            Frames(130);
            // The first notice's timer has run out; the second notice stays for its full time.
            Assert.True(n.gameObject.activeSelf);
            Assert.Equal("Bia saiu da partida", text.text);
            Frames(120);
            Assert.False(n.gameObject.activeSelf);
        }
    }
}
