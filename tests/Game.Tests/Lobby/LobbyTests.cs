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
        public LobbyTests() { Boot("MainMenu"); Frames(2); }

        static GameObject Ui(string name, Transform parent = null)
        {
            var go = new GameObject(name, typeof(RectTransform));
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        static Button Btn(string name, Transform parent, string label = null)
        {
            var go = Ui(name, parent);
            go.AddComponent<Image>();
            if (label != null) Ui("Text", go.transform).AddComponent<TextMeshProUGUI>().text = label;
            return go.AddComponent<Button>();
        }

        static TextMeshProUGUI Label(Button b) { return b.GetComponentInChildren<TextMeshProUGUI>(true); }
        static void Click(Component c) { Assert.True(UiInput.Click(c.gameObject)); Frames(1); }

        /// <summary>The lobby as its scene holds it: bl_LobbyUI and its windows, each a top-stretched rect.</summary>
        static bl_LobbyUI Lobby(params string[] names)
        {
            var root = Ui("Lobby");
            var lobby = root.AddComponent<bl_LobbyUI>();
            foreach (var n in names)
            {
                var w = Ui(n, root.transform);
                var rt = (RectTransform)w.transform;
                rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;
                lobby.windows.Add(new bl_LobbyUI.WindowUI { Name = n, UIRoot = w });
            }
            return lobby;
        }

        static bool Open(bl_LobbyUI lobby, string name) { return lobby.windows.Find(w => w.Name == name).UIRoot.activeSelf; }

        [Fact]
        public void HeaderTabsOpenTheirWindowsRegionsMoveTheConnectionAndActionsAct()
        {
            var lobby = Lobby("room list", "barracks", "options");
            var go = Ui("Header");
            go.SetActive(false);
            var h = go.AddComponent<bl_ACLobbyUI>();
            for (int i = 0; i < 2; i++)
            {
                h.tabButtons.Add(Btn("Tab" + i, go.transform, "TAB" + i));
                h.tabLabels.Add(Label(h.tabButtons[i]));
                h.tabUnderlines.Add(Ui("Line" + i, go.transform).AddComponent<Image>());
                h.regionButtons.Add(Btn("Region" + i, go.transform, lobby.serverRegions[i]));
                h.regionLabels.Add(Label(h.regionButtons[i]));
            }
            h.tabWindows = new List<string> { "room list", "barracks" };
            h.playButton = Btn("Play", go.transform);
            h.optionsButton = Btn("Options", go.transform);
            h.quitButton = Btn("Quit", go.transform);
            go.SetActive(true);
            Frames(1);

            Click(h.tabButtons[1]);
            Assert.True(Open(lobby, "barracks"));
            Assert.False(Open(lobby, "room list"));
            Assert.Equal(h.accent, h.tabLabels[1].color);
            Assert.Equal(FontStyles.Bold, h.tabLabels[1].fontStyle);
            Assert.Equal(h.textLo, h.tabLabels[0].color);
            Assert.True(h.tabUnderlines[1].enabled);
            Assert.False(h.tabUnderlines[0].enabled);

            Assert.Equal("eu", PhotonNetwork.CloudRegion);
            Click(h.regionButtons[1]);
            Frames(3);
            Assert.True(PhotonNetwork.IsConnectedAndReady);
            Assert.Equal(lobby.serverRegions[1], PhotonNetwork.CloudRegion);
            Assert.Equal(h.accent, h.regionLabels[1].color);
            Assert.Equal(h.textLo, h.regionLabels[0].color);

            Click(h.optionsButton);
            Assert.True(Open(lobby, "options"));
            Click(h.playButton);
            Assert.True(Open(lobby, "room list"));
            Assert.False(EngineLoop.QuitRequested);
            Click(h.quitButton);
            Assert.True(EngineLoop.QuitRequested);
        }

        [Fact]
        public void ServerCloudChangeSkipsTheCurrentRegionAndUnknownIndices()
        {
            var lobby = Lobby("room list");
            int connects = 0;
            var cb = new ConnectCounter(() => connects++);
            PhotonNetwork.AddCallbackTarget(cb);
            lobby.ChangeServerCloud(0);
            lobby.ChangeServerCloud(-1);
            lobby.ChangeServerCloud(lobby.serverRegions.Count);
            Frames(4);
            Assert.Equal(0, connects);
            lobby.ChangeServerCloud(2);
            lobby.ChangeServerCloud(3);
            Frames(4);
            Assert.Equal(1, connects);
            Assert.Equal(lobby.serverRegions[3], PhotonNetwork.CloudRegion);
        }

        class ConnectCounter : Photon.Realtime.IConnectionCallbacks
        {
            readonly System.Action onMaster;
            public ConnectCounter(System.Action a) { onMaster = a; }
            public void OnConnectedToMaster() { onMaster(); }
            public void OnConnected() { }
            public void OnDisconnected(Photon.Realtime.DisconnectCause cause) { }
        }

        [Fact]
        public void TabBarOpensWindowsAndLoadoutLoadsTheCustomizer()
        {
            var lobby = Lobby("room list", "barracks", "shop");
            var go = Ui("Tabs");
            go.SetActive(false);
            var bar = go.AddComponent<bl_LobbyTabController>();
            bar.windowNames = new List<string> { "room list", "barracks", "loadout" };
            foreach (var n in bar.windowNames) bar.tabButtons.Add(Btn(n, go.transform, n));
            go.SetActive(true);
            Frames(1);

            Assert.True(Open(lobby, "room list"));
            Assert.Equal(bar.activeTabColor, bar.tabButtons[0].GetComponent<Image>().color);
            Click(bar.tabButtons[1]);
            Assert.True(Open(lobby, "barracks"));
            Assert.False(Open(lobby, "room list"));
            Assert.Equal(bar.activeTextColor, Label(bar.tabButtons[1]).color);
            Assert.Equal(bar.inactiveTabColor, bar.tabButtons[0].GetComponent<Image>().color);

            Click(bar.tabButtons[2]);
            Assert.Equal("Customizer", SceneManager.GetActiveScene().name);
        }

        static bl_LansaFenTopBarController TopBar(bl_LobbyUI lobby, out Button[] tabs)
        {
            var go = Ui("TopBar", lobby.transform);
            go.SetActive(false);
            var buttons = Ui("Buttons", go.transform).transform;
            tabs = new[] { Btn("Play", buttons, "PLAY"), Btn("BattlePass", buttons, "PASS") };
            foreach (var t in tabs) Ui("ActiveIndicator", t.transform).SetActive(false);
            var profile = Ui("Profile", go.transform).transform;
            Ui("PlayerName", profile).AddComponent<TextMeshProUGUI>();
            Ui("amount", Ui("Gold Coin", profile).transform).AddComponent<TextMeshProUGUI>();
            Ui("amount", Ui("XP Coin", profile).transform).AddComponent<TextMeshProUGUI>();
            var bar = go.AddComponent<bl_LansaFenTopBarController>();
            go.SetActive(true);
            return bar;
        }

        [Fact]
        public void TopBarMarksTheOpenTabTagsAdminsFormatsCoinsAndPushesWindowsBelow()
        {
            var lobby = Lobby("room list", "shop");
            var bar = TopBar(lobby, out var tabs);
            bar.playerNameText.text = "Bob <color=#00FF00>(Admin)</color>";
            bar.creditsText.text = "1234567";
            bar.coinsText.text = "12 COINS";
            tabs[1].interactable = false;
            Frames(2);

            Assert.True(tabs[1].transform.Find("ActiveIndicator").gameObject.activeSelf);
            Assert.False(tabs[0].transform.Find("ActiveIndicator").gameObject.activeSelf);
            Assert.Equal(bar.bpActiveTextColor, Label(tabs[1]).color);
            Assert.Equal(bar.normalTextColor, Label(tabs[0]).color);
            Assert.Equal("Bob <color=#FF3344><b>[ADMIN]</b></color>", bar.playerNameText.text);
            Assert.Equal(1234567L.ToString("N0"), bar.creditsText.text);
            Assert.Equal("12 COINS", bar.coinsText.text);
            foreach (var w in lobby.windows)
                Assert.Equal(-bar.topBarHeight, ((RectTransform)w.UIRoot.transform).offsetMax.y);

            tabs[1].interactable = true;
            tabs[0].interactable = false;
            Frames(1);
            Assert.True(tabs[0].transform.Find("ActiveIndicator").gameObject.activeSelf);
            Assert.False(tabs[1].transform.Find("ActiveIndicator").gameObject.activeSelf);
            Assert.Equal(bar.activeTextColor, Label(tabs[0]).color);
        }

        [Theory]
        [InlineData("Ana <color=#abc123>Admin</color>", "Ana <color=#FF3344><b>[ADMIN]</b></color>")]
        [InlineData("Ana (Admin)", "Ana <color=#FF3344><b>[ADMIN]</b></color>")]
        [InlineData("Admin", "Admin")]
        [InlineData("Administrador", "Administrador")]
        public void AdminTagOnlyReplacesTheColouredOrBracketedTag(string name, string shown)
        {
            var bar = TopBar(Lobby("room list"), out _);
            bar.playerNameText.text = name;
            Frames(3);
            Assert.Equal(shown, bar.playerNameText.text);
        }

        [Fact]
        public void CreateRoomButtonOpensTheHostWindow()
        {
            var lobby = Lobby("room list", "host");
            var button = Btn("Create", lobby.transform, "CREATE");
            button.gameObject.AddComponent<bl_ACCreateRoomButton>();
            Frames(1);
            Click(button);
            Assert.True(Open(lobby, "host"));
            Assert.False(Open(lobby, "room list"));
        }

        static (TMP_Dropdown, bl_LoadoutDropdown) Dropdown()
        {
            var go = Ui("Class Dropdown");
            go.SetActive(false);
            var d = go.AddComponent<TMP_Dropdown>();
            foreach (var n in System.Enum.GetNames(typeof(PlayerClass))) d.options.Add(new TMP_Dropdown.OptionData(n));
            var ld = go.AddComponent<bl_LoadoutDropdown>();
            d.onValueChanged.AddListener(ld.OnChanged);
            go.SetActive(true);
            return (d, ld);
        }

        [Fact]
        public void LoadoutDropdownShowsTheSavedClassAndAChangeSavesAndAnnouncesIt()
        {
            var events = new List<PlayerClass>();
            System.Action<PlayerClass> onChange = c => events.Add(c);
            bl_EventHandler.onPlayerClassChange += onChange;
            try
            {
                var (d, _) = Dropdown();
                Assert.Equal(0, d.value);
                d.value = (int)PlayerClass.Support;
                Assert.Equal((int)PlayerClass.Support, PlayerPrefs.GetInt(bl_Extensions.PlayerClassKey));
                Assert.Equal(PlayerClass.Support, bl_ClassManager.Instance.CurrentPlayerClass);
                Assert.Equal(new[] { PlayerClass.Support }, events);

                // A new start restores the class: the manager and the dropdown show it.
                Restart();
                Boot("MainMenu");
                Assert.Equal(PlayerClass.Support, bl_ClassManager.Instance.CurrentPlayerClass);
                (d, _) = Dropdown();
                Assert.Equal((int)PlayerClass.Support, d.value);
                Assert.Equal(PlayerClass.Support, bl_Extensions.GetSavePlayerClass());
            }
            finally { bl_EventHandler.onPlayerClassChange -= onChange; }
        }

        [Fact]
        public void LeftNotifierShowsATextAndHidesItAfterItsOwnTime()
        {
            var go = Ui("Notifier");
            var text = Ui("Text", go.transform).AddComponent<TextMeshProUGUI>();
            go.SetActive(false);
            var n = go.AddComponent<bl_UILeftNotifier>();
            typeof(bl_UILeftNotifier).GetField("m_Text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(n, text);
            go.SetActive(true);

            n.SetInfo("Ana saiu da partida", 1f);
            Assert.Equal("Ana saiu da partida", text.text);
            Frames(30);
            n.SetInfo("Bia saiu da partida", 1f);
            Frames(40);
            // The first notice's timer has run out; the second notice stays for its full second.
            Assert.True(go.activeSelf);
            Assert.Equal("Bia saiu da partida", text.text);
            Frames(25);
            Assert.False(go.activeSelf);
        }
    }
}
