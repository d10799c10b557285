using System;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ZENDAVO.Addons.Competitive;

namespace Game.Tests.Competitive
{
    /// <summary>The competitive jobs, each through the bootstrapper's scene hooks, the Photon stand-in and the backend.</summary>
    public class CompetitiveTests : EngineTest
    {
        /// <summary>
        /// Every ranked room in these tests lives in this SQL lobby, the one matchmaking searches.
        /// </summary>
        static readonly TypedLobby RankedLobby = new TypedLobby("RankedLobby", LobbyType.SqlLobby);

        internal static TextMeshProUGUI Text(string name, Transform parent = null)
        {
            // Builds a bare text object, parented without keeping world position so it takes the
            // parent's layout.
            var t = new GameObject(name).AddComponent<TextMeshProUGUI>();
            if (parent != null) t.transform.SetParent(parent, false);
            return t;
        }

        /// <summary>A scene with a canvas, as the host starts it, connected to Photon.</summary>
        internal static void Scene(string name)
        {
            // The extra frame lets the scene hooks run and the Photon connection come up before a
            // test acts.
            Boot(name, typeof(Canvas));
            Frames(1);
        }

        /// <summary>The local player in a new ranked room (mode MF, as matchmaking makes them) on team 1, with these room scores.</summary>
        internal static void RankedMatch(int t1, int t2, int kills = 0, int deaths = 0, int score = 0)
        {
            // The room carries the same properties matchmaking sets: isComp 1 for ranked and the
            // MF game mode.
            PhotonNetwork.CreateRoom("RANKED_T", new RoomOptions { MaxPlayers = 10, CustomRoomProperties = new Hashtable { { "isComp", 1 }, { "rGm", (int)GameMode.MF } } }, RankedLobby);
            Frames(1);
            // The local player is put on team 1, so a higher Team1Score counts as the local
            // player's win.
            PhotonNetwork.LocalPlayer.SetCustomProperties(new Hashtable { { "Team", (int)Team.Team1 }, { "Kills", kills }, { "Deaths", deaths }, { "Score", score } });
            Scores(t1, t2);
        }

        /// <summary>A new ranked room (as matchmaking makes them) whose match the map's StandIn.Match plays; the match of an
        /// earlier room is gone with its map.</summary>
        static void RankedMap()
        {
            // Any Match left from an earlier room is destroyed at once, so only the new room's
            // match reacts to its events.
            foreach (var old in UnityEngine.Object.FindObjectsOfType<Match>()) UnityEngine.Object.DestroyImmediate(old.gameObject);
            PhotonNetwork.CreateRoom("RANKED_T", new RoomOptions { MaxPlayers = 10, CustomRoomProperties = new Hashtable { { "isComp", 1 }, { "rGm", (int)GameMode.MF } } }, RankedLobby);
            Frames(1);
            // The Match is added only after the room exists, and the two frames let it start.
            new GameObject("Match").AddComponent<Match>();
            Frames(2);
        }

        internal static void Scores(int t1, int t2)
        {
            // Both team scores are written in one call, and the frame after it lets listeners see
            // them before the round-end event fires.
            PhotonNetwork.CurrentRoom.SetCustomProperties(new Hashtable { { "Team1Score", t1 }, { "Team2Score", t2 } });
            Frames(1);
        }

        /// <summary>Puts the competitive panels (the prefab Lobby/Competitive) in the scene, the leaderboard's URL pointed at the test's backend.</summary>
        Transform Panels()
        {
            // The leaderboard needs a running backend, so one is started if the test has none yet.
            if (Backend == null) StartBackend();
            var asset = Resources.Load<GameObject>("Lobby/Competitive");
            // The URL is set on the loaded asset, not on the copy, so the instantiated panels
            // already carry it when they wake.
            asset.GetComponentInChildren<bl_CompetitiveLeaderboard>(true).apiURL = BackendUrl + "bl_CompRanking.php";
            var panels = UnityEngine.Object.Instantiate(asset).transform;
            // Renamed so the panels' paths can be found by name and do not carry the "(Clone)"
            // suffix.
            panels.name = "Competitive";
            return panels;
        }

        static string Status(Transform panels) { return panels.Find("Matchmaking/Status").GetComponent<TextMeshProUGUI>().text; }

        /// <summary>
        /// Fails the test when the click does not land on the object found at that path.
        /// </summary>
        static void Click(Transform panels, string path) { Assert.True(UiInput.Click(panels.Find(path).gameObject)); }


        /// <summary>
        /// Signs an account in with a fixed password, starting the backend first if needed.
        /// </summary>
        void SignIn(string name) { if (Backend == null) StartBackend(); Assert.True(HostSignIn.SignIn(name, "pw")); }

        /// <summary>
        /// Polls the backend until the account's stored metadata contains this JSON fragment, so
        /// saves that arrive later still count.
        /// </summary>
        bool ServerHas(string name, string json) { return EngineLoop.RunUntil(() => Stored(name).MetaData.Contains(json), 1000, 5); }

        [Fact]
        public void J1_LobbyGetsTheButtonAndMapsGetTheHudAndAHiddenResultPanel()
        {
            Scene("MainMenu");
            // The bootstrapper adds the matchmaking button to the lobby's canvas under this name.
            var button = GameObject.Find("Canvas/Auto_Matchmaking_Btn");
            Assert.NotNull(button.GetComponent<bl_CompetitiveMatchmaking>());
            Assert.Equal("JOGAR COMPETITIVO", button.transform.Find("Text").GetComponent<TextMeshProUGUI>().text);
            var manager = bl_CompetitiveManager.Instance;
            // The manager always gets ViewID 999, so every client addresses its RPCs to the same
            // view.
            Assert.Equal(999, manager.photonView.ViewID);
            // The match HUD belongs only to map scenes, never to the lobby.
            Assert.Null(GameObject.Find("Canvas/Auto_CompetitiveHUD"));

            Restart();
            Scene("de_favela");
            Assert.NotNull(GameObject.Find("Canvas/Auto_CompetitiveHUD").GetComponent<bl_CompetitiveHUD>());
            var ui = UnityEngine.Object.FindObjectOfType<bl_CompetitiveEndGameUI>();
            // The result panel is injected hidden and shows only once a match ends.
            Assert.False(ui.contentPanel.activeSelf);
            Assert.Equal("Auto_CompetitiveEndGameUI", ui.contentPanel.name);
            // The manager outlives scene loads, and a login scene gets nothing else.
            UnityEngine.SceneManagement.SceneManager.LoadScene("Login");
            Frames(2);
            // After loading the login scene exactly one manager exists, and it is the one from
            // before, so the manager survives scene loads without being duplicated.
            Assert.Same(bl_CompetitiveManager.Instance, UnityEngine.Object.FindObjectsOfType<bl_CompetitiveManager>().Single());
            Assert.Null(UnityEngine.Object.FindObjectOfType<bl_CompetitiveHUD>());
        }

        [Fact]
        public void J2_SearchWidensTheRangeUntilItJoinsARankedRoom()
        {
            Scene("MainMenu");
            // Three rooms: a ranked one far from the player's rating, a near one that is not
            // ranked, and a ranked one at 250.
            PhotonServer.AddRoom("RANKED_FAR", Ranked(700), RankedLobby, "far");
            PhotonServer.AddRoom("CASUAL", new RoomOptions { MaxPlayers = 10, CustomRoomProperties = new Hashtable { { "isComp", 0 }, { "roomMMR", 250 }, { "C0", 0 }, { "C1", 250 } }, CustomRoomPropertiesForLobby = new[] { "isComp", "roomMMR", "C0", "C1" } }, RankedLobby, "casual");
            PhotonServer.AddRoom("RANKED_NEAR", Ranked(250), RankedLobby, "near");
            float start = Time.time;
            UiInput.Click(GameObject.Find("Canvas/Auto_Matchmaking_Btn"));
            Assert.True(EngineLoop.RunUntil(() => PhotonNetwork.InRoom, 3000));
            // The casual room at 250 is skipped because its isComp is 0, and the far room is never
            // reached.
            Assert.Equal("RANKED_NEAR", PhotonNetwork.CurrentRoom.Name);
            // Ranges 100 and 175 miss 250; the second widening, after 24 s, reaches it.
            Assert.InRange(Time.time - start, 24f, 27f);
        }

        static RoomOptions Ranked(int mmr)
        {
            // The lobby listing includes isComp, roomMMR, C0 and C1, so the search can filter and
            // match on them without joining.
            return new RoomOptions { MaxPlayers = 10, CustomRoomProperties = new Hashtable { { "isComp", 1 }, { "roomMMR", mmr }, { "C0", 1 }, { "C1", mmr } }, CustomRoomPropertiesForLobby = new[] { "isComp", "roomMMR", "rGm", "C0", "C1" } };
        }

        [Fact]
        public void J2_SearchCreatesARankedRoomWhenNoneIsInRange()
        {
            Scene("MainMenu");
            // The player's 400 points become the rating of the room the search creates.
            PlayerPrefs.SetInt("Comp_Points", 400);
            // A ranked room at 1100 stays out of range through every widening, so the search ends
            // up making its own room.
            PhotonServer.AddRoom("RANKED_FAR", Ranked(1100), RankedLobby, "far");
            UiInput.Click(GameObject.Find("Canvas/Auto_Matchmaking_Btn"));
            Assert.True(EngineLoop.RunUntil(() => PhotonNetwork.InRoom, 6000));
            var room = PhotonNetwork.CurrentRoom;
            // A created room is named RANKED_ followed by six uppercase hex digits.
            Assert.Matches("^RANKED_[0-9A-F]{6}$", room.Name);
            // The room is created only after the whole widening schedule has run out, at 96 to 98
            // seconds of game time.
            Assert.InRange(Time.time, 96f, 98f);
            Assert.Equal(1, room.CustomProperties["isComp"]);
            Assert.Equal(400, room.CustomProperties["roomMMR"]);
            Assert.Equal((int)GameMode.MF, room.CustomProperties["rGm"]);
            Assert.Equal((1, 400), (room.CustomProperties["C0"], room.CustomProperties["C1"]));
            // The created room lists rGm in the lobby too, alongside the search keys.
            Assert.Equal(new[] { "isComp", "roomMMR", "rGm", "C0", "C1" }, room.PropertiesListedInLobby);
        }

        [Fact]
        public void J2_ASecondSearchJoinsTheRankedRoomTheFirstMade()
        {
            Scene("MainMenu");
            UiInput.Click(GameObject.Find("Canvas/Auto_Matchmaking_Btn"));
            Assert.True(EngineLoop.RunUntil(() => PhotonNetwork.InRoom, 6000));
            string made = PhotonNetwork.CurrentRoom.Name;
            // A second player keeps the room alive after the local player leaves, so the next
            // search can find it.
            PhotonServer.AddPlayer(PhotonNetwork.CurrentRoom, "bia");
            PhotonNetwork.LeaveRoom();
            // The player must be back on the master server before searching again.
            Assert.True(EngineLoop.RunUntil(() => PhotonNetwork.IsConnectedAndReady, 10));
            float start = Time.time;
            UiInput.Click(GameObject.Find("Canvas/Auto_Matchmaking_Btn"));
            Assert.True(EngineLoop.RunUntil(() => PhotonNetwork.InRoom, 6000));
            Assert.Equal(made, PhotonNetwork.CurrentRoom.Name);
            // A ranked room already within range is joined on the first pass, in under a second.
            Assert.True(Time.time - start < 1f);
        }

        [Fact]
        public void J2_SearchIsRefusedWhileNotConnectedInARoomOrWithHighPing()
        {
            // Booted without the extra frame, so Photon is not connected yet when the button is
            // clicked.
            Boot("MainMenu");
            var panels = Panels();
            Click(panels, "Matchmaking/Search Button");
            Assert.Equal("<color=yellow>Aguardando conexão...</color>", Status(panels));
            Frames(1);
            // A ping of 150 is over the 120 ms limit, so the search is refused with both values
            // shown.
            PhotonServer.Ping = 150;
            Click(panels, "Matchmaking/Search Button");
            Assert.Equal("<color=red>Ping muito alto: 150 ms</color>\n(Limite: 120 ms)", Status(panels));
            // A ping of exactly 120 passes the ping check, so the next refusal comes from already
            // being in a room.
            PhotonServer.Ping = 120;
            PhotonNetwork.CreateRoom("Casual");
            Frames(1);
            Click(panels, "Matchmaking/Search Button");
            Assert.Equal("<color=red>Já está em uma sala!</color>", Status(panels));
            // A refused search never opens the search panel.
            Assert.False(panels.Find("Matchmaking/Search Panel").gameObject.activeSelf);
        }

        [Fact]
        public void J3_MasterScoresTheMatchAndSavesPointsCoinsAndHistoryToTheAccount()
        {
            SignIn("alice");
            Scene("de_favela");
            // The rival makes a second player in the room, and the local player, as master, scores
            // the match for both.
            RankedMap();
            PhotonServer.AddPlayer(PhotonNetwork.CurrentRoom, "rival");
            PlayMatch(10, 2);
            // Win 20 + bonus (10 kills: 2, K/D 5: 4, MVP: 5) and 50 + 2 x 11 coins; the rival's result goes by RPC.
            var raw = bl_DataBase.Instance.LocalUser.metaData.rawData;
            // 20 for the win plus the 11 of bonus gives 31 points.
            Assert.Equal(31, raw.CompPoints);
            Assert.Equal(1, raw.CompWins);
            // 50 coins plus 2 for each of the 11 bonus points gives 72, which also reaches the
            // backend's first coin entry.
            Assert.Equal(72, bl_CompetitiveManager.Instance.lastCoinsEarned);
            Assert.True(EngineLoop.RunUntil(() => Stored("alice").Coins[0] == 72, 1000, 5));
            Assert.True(ServerHas("alice", "\"CompWins\":1,\"CompLosses\":0,\"CompPoints\":31"));
            // A history entry is the outcome letter, the signed change, the date and time, and the
            // game mode, separated by bars.
            Assert.Matches(@"^W\|\+31\|\d\d/\d\d/\d\d \d\d:\d\d\|MF$", raw.CompHistory.Single());
            Assert.True(ServerHas("alice", "\"CompHistory\":[\"W|"));
            // Scoring and saving must finish without throwing anywhere in the engine loop.
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void J4_LeavingARunningRankedMatchCostsPointsAndBansFromTheQueue()
        {
            SignIn("alice");
            Boot("MainMenu");
            var panels = Panels();
            Frames(1);
            // The account starts with 40 points so the abandonment cost can be read off.
            bl_DataBase.Instance.LocalUser.metaData.rawData.CompPoints = 40;
            RankedMap();
            // Escape leaves the ranked match while it is still running, which counts as
            // abandonment.
            InputFeed.Tap(KeyCode.Escape);
            Frames(3);
            var meta = bl_DataBase.Instance.LocalUser.metaData;
            // Abandonment costs 30 points, taking 40 down to 10.
            Assert.Equal(10, meta.rawData.CompPoints);
            Assert.True(meta.TryGetDateEntry("CompBan", out var ban));
            // The ban ends 30 minutes after leaving and is saved to the account as a date entry.
            Assert.InRange((ban.GetDate() - DateTime.UtcNow).TotalMinutes, 29.9, 30);
            Assert.True(ServerHas("alice", "\"Key\":\"CompBan\""));

            Click(panels, "Matchmaking/Search Button");
            // While banned, the search is refused with the time left, here just under 30 minutes.
            Assert.StartsWith("<color=red>❌ SUSPENSO POR ABANDONO!\n(Aguarde 29:", Status(panels));
            Frames(60);
            // Sixty frames later the refused search still has joined nothing.
            Assert.False(PhotonNetwork.InRoom);

            // A ban that has run out lets the search start, which cancel stops; leaving a finished match costs nothing.
            meta.AddDateEntry("CompBan", DateTime.UtcNow.AddSeconds(-1).Ticks);
            Click(panels, "Matchmaking/Search Button");
            Assert.Equal("INICIANDO PROTOCOLO DE BUSCA...", Status(panels));
            Assert.True(panels.Find("Matchmaking/Search Panel").gameObject.activeSelf);
            Click(panels, "Matchmaking/Cancel Button");
            Assert.Equal("Busca Cancelada.", Status(panels));
            Assert.False(panels.Find("Matchmaking/Search Panel").gameObject.activeSelf);
            Assert.True(panels.Find("Matchmaking/Search Button").gameObject.activeSelf);
            RankedMap();
            // The finished, won match raises the points from 10 to 35 before the player leaves.
            PlayMatch(1);
            InputFeed.Tap(KeyCode.Escape);
            Frames(3);
            // Leaving after the match has ended keeps the 35 points, so no abandonment cost is
            // taken.
            Assert.Equal(35, meta.rawData.CompPoints);
        }

        [Fact]
        public void J6_ResultPanelShowsTheOutcomeAfterTheMatchThenHides()
        {
            Scene("de_favela");
            RankedMap();
            var ui = UnityEngine.Object.FindObjectOfType<bl_CompetitiveEndGameUI>();
            PlayMatch(1);
            // After 110 frames the result panel is still hidden, so it waits after the match ends
            // before showing.
            Frames(110);
            Assert.False(ui.contentPanel.activeSelf);
            Frames(20);
            Assert.True(ui.contentPanel.activeInHierarchy);
            Assert.Equal("VITÓRIA COMPETITIVA", ui.resultTitleText.text);
            // The points change is shown only some frames after the title.
            Frames(120);
            Assert.Equal("+25 PONTOS", ui.pointsChangeText.text);
            // The panel stays up through these 300 frames and is hidden within the next 120.
            Frames(300);
            Assert.True(ui.contentPanel.activeSelf);
            Frames(120);
            Assert.False(ui.contentPanel.activeSelf);
        }

        /// <summary>A ranked match in a map scene holding the match HUD prefab (the round controller with its PhotonView, the
        /// HUD and the result panel).</summary>
        internal static (bl_RankedGamemodeController controller, bl_CompetitiveHUD hud) RoundScene()
        {
            // The map is booted with the match HUD prefab, which brings the round controller with
            // its PhotonView, the HUD and the result panel.
            Boot("de_favela", "Match/MatchHUD");
            Frames(1);
            // A 0 to 0 ranked room starts the match with no round decided yet.
            RankedMatch(0, 0);
            Frames(2);
            return (bl_RankedGamemodeController.Instance, UnityEngine.Object.FindObjectOfType<bl_CompetitiveHUD>());
        }

        /// <summary>
        /// Plays one round: sets the team scores, ends the round and waits 32 frames for the
        /// controller to settle it.
        /// </summary>
        internal static void Round(int t1, int t2)
        {
            Scores(t1, t2);
            bl_EventHandler.DispatchRoundEndEvent();
            Frames(32);
        }

        [Fact]
        public void J7_HudShowsTheRoundsTheControllerKeepsAndTheRoundTimer()
        {
            var (_, hud) = RoundScene();
            bl_EventHandler.DispatchMatchStartEvent();
            Frames(30);
            // Thirty frames into the round the two-minute timer shows 01:59.
            Assert.Equal("01:59", hud.roundTimerText.text);
            Round(3, 1);
            bl_EventHandler.DispatchMatchStartEvent();
            // The HUD shows rounds won, not the room's score, so a 3 to 1 round reads 1 to 0.
            Assert.Equal("1", hud.team1ScoreText.text);
            Assert.Equal("0", hud.team2ScoreText.text);
            Assert.Equal("ROUND 2", hud.roundLabelText.text);
        }

        [Fact]
        public void J8_FirstTeamToNineRoundsWinsAndTheMatchIsScoredOnce()
        {
            var (controller, _) = RoundScene();
            var panel = UnityEngine.Object.FindObjectOfType<bl_CompetitiveEndGameUI>().contentPanel;
            // The team with the higher score wins the round, here team 2.
            Round(2, 5);
            Assert.Equal("EQUIPE 2 GANHOU O ROUND", controller.roundResultText.text);
            Frames(100);
            // A single round won does not end the match, so the result panel stays hidden.
            Assert.False(panel.activeSelf);
            Assert.Equal("ROUND 2/16", controller.roundNumberText.text);
            Round(4, 4);
            // Equal scores make a drawn round that counts for neither team.
            Assert.Equal("ROUND EMPATADO", controller.roundResultText.text);
            // Nine rounds for team 1 on top of the earlier loss and draw end the match at 9 to 1.
            for (int i = 0; i < 9; i++) Round(5, 1);
            Assert.Equal(9, PhotonNetwork.CurrentRoom.CustomProperties["RndT1"]);
            Frames(120);
            Assert.Equal("🏆 VITÓRIA!", controller.roundResultText.text);
            // The match is scored once, as a single win for the local player's team.
            Assert.Equal(1, PlayerPrefs.GetInt("Comp_Wins"));
            Frames(130);
            Assert.True(panel.activeSelf);
            // The last round's banner has ended, and the match result stays.
            Assert.True(controller.roundResultText.gameObject.activeSelf);
            Assert.Equal("🏆 VITÓRIA!", controller.roundResultText.text);
            Assert.Equal(0, PlayerPrefs.GetInt("Comp_Losses"));
            // Leaving after the match is no abandonment.
            PhotonNetwork.LeaveRoom();
            Frames(3);
            // Only the win's 25 points remain after leaving, so no abandonment cost was taken.
            Assert.Equal(25, PlayerPrefs.GetInt("Comp_Points"));
        }

        [Fact]
        public void J8_APlayerJoiningARunningMatchGoesOnFromItsRounds()
        {
            Scene("de_favela");
            // Another player's ranked room, its match at 3-2 in round 6, as its round rules stored it.
            PhotonServer.AddRoom("RANKED_BIA", new RoomOptions { MaxPlayers = 10, CustomRoomProperties = new Hashtable { { "isComp", 1 }, { "rGm", (int)GameMode.MF }, { "RndT1", 3 }, { "RndT2", 2 }, { "RndCur", 6 }, { "RndOver", false } } }, RankedLobby, "bia");
            PhotonNetwork.JoinRoom("RANKED_BIA");
            Frames(1);
            PhotonNetwork.LocalPlayer.SetCustomProperties(new Hashtable { { "Team", (int)Team.Team1 } });
            // The HUD prefab is instantiated only after joining, so the controller reads the
            // stored rounds when it starts.
            var controller = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Match/MatchHUD")).GetComponentInChildren<bl_RankedGamemodeController>();
            Frames(2);
            Assert.Equal(("3", "2", "ROUND 6/16"), (controller.team1RoundsText.text, controller.team2RoundsText.text, controller.roundNumberText.text));
            // This player is the master now and scores the next round on top of them.
            Round(1, 0);
            var room = PhotonNetwork.CurrentRoom.CustomProperties;
            // Team 1 goes from 3 to 4 rounds and the round counter from 6 to 7.
            Assert.Equal((4, 2, 7), (room["RndT1"], room["RndT2"], room["RndCur"]));
        }

        [Fact]
        public void J9_LeaderboardListsTheRankedAccountsFromTheBackend()
        {
            StartBackend();
            Scene("Ranking");
            var board = Board();
            Assert.True(EngineLoop.RunUntil(() => board.emptyLabel.text != "", 1000, 5));
            // With no accounts stored, the board shows its empty message.
            Assert.Equal("Nenhum jogador ranqueado ainda!", board.emptyLabel.text);

            // Three accounts each save their points to the backend in turn; carol's 0 points keep
            // her off the board.
            foreach (var (name, pts) in new[] { ("alice", 1200), ("carol", 0), ("bob", 700) })
            {
                Restart();
                SignIn(name);
                Boot("Ranking");
                bl_DataBase.Instance.LocalUser.metaData.rawData.CompPoints = pts;
                bl_DataBase.Instance.SaveUserMetaData(null);
                Assert.True(ServerHas(name, "\"CompPoints\":" + pts));
            }
            board = Board();
            // Only the two accounts with points get a row.
            Assert.True(EngineLoop.RunUntil(() => board.entryContainer.childCount == 2, 1000, 5));
            Frames(30);
            var rows = Enumerable.Range(0, 2).Select(i => board.entryContainer.GetChild(i).GetComponentsInChildren<TextMeshProUGUI>().Select(t => t.text).ToArray()).ToArray();
            // Rows are ordered by points, highest first, each with place, name, a dash, points and
            // rank name.
            Assert.Equal(new[] { "#1", "alice", "—", "1200 PTS", "Platina" }, rows[0]);
            Assert.Equal(new[] { "#2", "bob", "—", "700 PTS", "Ouro" }, rows[1]);
            Assert.Equal("alice", board.podiumNames[0].text);
            // The signed-in player's row is highlighted.
            Assert.Equal(Color.white, board.entryContainer.GetChild(0).GetComponent<Image>().color);
            Assert.Equal(board.localPlayerHighlightColor, board.entryContainer.GetChild(1).GetComponent<Image>().color);
        }

        bl_CompetitiveLeaderboard Board() { return Panels().Find("Ranking").GetComponent<bl_CompetitiveLeaderboard>(); }

        [Fact]
        public void J10_HistoryListShowsTheAccountsLastMatchesNewestFirst()
        {
            SignIn("alice");
            Boot("Profile");
            // Entries are appended oldest first; the second has no game mode.
            bl_DataBase.Instance.LocalUser.metaData.rawData.CompHistory.AddRange(new[] { "W|+25|01/02/25 10:00|MF", "L|-15|02/02/25 11:00" });
            var list = Panels().Find("History").GetComponent<bl_CompetitiveMatchHistoryUI>();
            var rows = Enumerable.Range(0, 2).Select(i => string.Join(" ", list.historyContainer.GetChild(i).GetComponentsInChildren<TextMeshProUGUI>().Select(t => t.text))).ToArray();
            // The list shows the newest entry first, and an entry with no mode shows SND.
            Assert.Equal(new[] { "DERROTA -15 02/02/25 11:00 SND", "VITÓRIA +25 01/02/25 10:00 MF" }, rows);
            // A lost match's row takes the defeat color.
            Assert.Equal(list.defeatColor, list.historyContainer.GetChild(0).GetComponent<Image>().color);
        }

        [Fact]
        public void J11_ProfilePanelShowsTheAccountsRankStatsClanAndHistory()
        {
            SignIn("alice");
            Scene("Profile");
            var user = bl_DataBase.Instance.LocalUser;
            var raw = user.metaData.rawData;
            raw.CompPoints = 650; raw.CompWins = 7; raw.CompLosses = 3; raw.CompPlaced = true;
            raw.CompHistory.AddRange(new[] { "W|+25|01/02/25 10:00|MF", "L|-15|02/02/25 11:00|SND" });
            // The clan's 16000 score sets the clan rank shown in the panel.
            user.Clan = new ZENDAVO.Addon.Clan.bl_ClanInfo { ID = 3, Tag = "BR", Score = 16000 };
            var p = Panels().Find("Profile").GetComponent<bl_CompetitiveProfilePanel>();
            // The text fields are read by their public field names through reflection, in the
            // order of the expected values.
            var texts = new[] { "usernameText", "clanTagText", "rankNameText", "mmrValueText", "rankProgressLabel", "winsText", "lossesText", "winRateText", "placementText", "clanRankNameText", "clanScoreText", "seasonText" }
                .Select(n => (TextMeshProUGUI)typeof(bl_CompetitiveProfilePanel).GetField(n).GetValue(p)).ToArray();
            Frames(20);
            // 7 wins out of 10 matches gives the 70.0% win rate, and 650 points show as progress
            // toward 1000.
            Assert.Equal(new[] { "ALICE", "[BR]", "OURO", "650 MMR", "650 / 1000 pts", "7 V", "3 D", "70.0% WR", "✅ CLASSIFICADO", "OURO", "16000 PTS", "TEMPORADA 1" }, texts.Select(t => t.text));
            var rows = Enumerable.Range(0, 2).Select(i => string.Join(" ", p.historyContainer.GetChild(i).GetComponentsInChildren<TextMeshProUGUI>().Select(t => t.text)));
            // Newest first again, with the game mode placed before the date in this panel.
            Assert.Equal(new[] { "DERROTA -15 SND 02/02/25 11:00", "VITÓRIA +25 MF 01/02/25 10:00" }, rows);
        }

        [Fact]
        public void J12_RankWidgetShowsRankPointsAndPlacement()
        {
            Scene("MainMenu");
            PlayerPrefs.SetInt("Comp_Wins", 2);
            var ui = Panels().Find("Rank").GetComponent<bl_CompetitiveUI>();
            // With 2 of the 5 placement wins, the widget shows no rank or stats and asks for 3
            // more wins.
            Assert.Equal(new[] { "NÃO CLASSIFICADO", "---", "ESTATÍSTICAS INDISPONÍVEIS (NÃO RANQUEADO)", "VITÓRIAS RESTANTES PARA RANQUEAR: 3" },
                new[] { ui.rankNameText.text, ui.pointsText.text, ui.winLossText.text, ui.placementText.text });
            // Comp_Placed set to 1 marks the player as placed.
            PlayerPrefs.SetInt("Comp_Wins", 6); PlayerPrefs.SetInt("Comp_Losses", 2); PlayerPrefs.SetInt("Comp_Points", 350); PlayerPrefs.SetInt("Comp_Placed", 1);
            ui.Refresh();
            Assert.Equal("PRATA", ui.rankNameText.text);
            Assert.Equal("350 PTS", ui.pointsText.text);
            // 6 wins out of 8 matches gives 75.0%.
            Assert.Equal("VITÓRIAS: 6  |  DERROTAS: 2  <size=70%>(VR: 75.0%)</size>", ui.winLossText.text);
            // Once placed, the placement line is hidden.
            Assert.False(ui.placementText.gameObject.activeSelf);
        }

        [Fact]
        public void J13_NewSeasonSoftResetsThePointsAndTheTopPlayerClaimsTheReward()
        {
            SignIn("bob");
            Boot("MainMenu");
            // Bob is saved with fewer points than Alice, so Alice is the season's top player.
            bl_DataBase.Instance.LocalUser.metaData.rawData.CompPoints = 300;
            bl_DataBase.Instance.SaveUserMetaData(null);
            Assert.True(ServerHas("bob", "\"CompPoints\":300"));
            Restart();
            SignIn("alice");
            Boot("MainMenu");
            var raw = bl_DataBase.Instance.LocalUser.metaData.rawData;
            raw.CompPoints = 1250; raw.CompWins = 9; raw.CompPlaced = true; raw.CompHistory.Add("W|+20|01/01/25 10:00|MF");
            bl_DataBase.Instance.SaveUserMetaData(null);
            Assert.True(ServerHas("alice", "\"CompPoints\":1250"));
            // The account's first start, in season 1, keeps the record; then the operator raises the season.
            var season = Season(1);
            Until(() => season.rewardStatusText.text != "", 1000);
            // A season panel for season 1 leaves the record unchanged.
            Assert.Equal((1250, 9), (raw.CompPoints, raw.CompWins));
            UnityEngine.Object.Destroy(season.gameObject);
            Frames(1);
            season = Season(2);
            Assert.True(EngineLoop.RunUntil(() => season.rewardStatusText.text != "", 1000, 5));
            // In season 2 the soft reset takes 1250 points to 750, and the wins, placement and
            // history are cleared.
            Assert.Equal(750, raw.CompPoints);
            Assert.Equal(0, raw.CompWins);
            Assert.False(raw.CompPlaced);
            Assert.Empty(raw.CompHistory);
            Assert.Equal("TEMPORADA 2", season.seasonLabel.text);
            // The account's season moves to 2, which keeps the same season from resetting it
            // again.
            Assert.Equal(2, raw.CompSeason);
            Assert.Equal("🏆 VOCÊ TEM UMA RECOMPENSA SAZONAL!", season.rewardStatusText.text);
            Assert.True(season.collectRewardButton.gameObject.activeSelf);
            Assert.True(ServerHas("alice", "\"CompPoints\":750"));
            Assert.True(ServerHas("alice", "\"CompSeason\":2"));

            Assert.True(UiInput.Click(season.collectRewardButton.gameObject));
            Assert.True(EngineLoop.RunUntil(() => !season.collectRewardButton.gameObject.activeSelf, 1000, 5));
            Assert.Equal("✅ Recompensa Coletada! Verifique seu inventário.", season.rewardStatusText.text);
            // Collecting the reward puts 5000 coins into the account on the backend.
            Assert.Equal(5000, Stored("alice").Coins[0]);

            // The same season again: no second reset, and the reward is collected.
            Restart();
            SignIn("alice");
            Boot("MainMenu");
            season = Season(2);
            Assert.True(EngineLoop.RunUntil(() => season.rewardStatusText.text != "", 1000, 5));
            // Starting again in season 2 neither resets the points nor pays the reward a second
            // time.
            Assert.Equal("✅ Recompensa da temporada coletada.", season.rewardStatusText.text);
            Assert.Equal(750, bl_DataBase.Instance.LocalUser.metaData.rawData.CompPoints);
        }

        [Fact]
        public void J13_EveryAccountOnADeviceIsSoftResetOnceInTheNewSeason()
        {
            // Two accounts play season 1 on this device, then each starts once in season 2, and alice again.
            foreach (var (name, season, points) in new[] { ("alice", 1, 1000), ("bob", 1, 500), ("alice", 2, 600), ("bob", 2, 300), ("alice", 2, 600) })
            {
                Restart();
                SignIn(name);
                Boot("MainMenu");
                var raw = bl_DataBase.Instance.LocalUser.metaData.rawData;
                // Only season-1 starts set points; in season 2 the reset alone decides them.
                if (season == 1)
                {
                    raw.CompPoints = points;
                    bl_DataBase.Instance.SaveUserMetaData(null);
                }
                var panel = Season(season);
                Until(() => panel.rewardStatusText.text != "", 1000);
                Assert.Equal(points, raw.CompPoints);
                Assert.True(ServerHas(name, "\"CompPoints\":" + points));
            }
        }

        /// <summary>The season's reward panel (the prefab Lobby/CompetitiveSeason) of a release for that season, pointed at the test's backend.</summary>
        bl_CompetitiveSeason Season(int current)
        {
            var asset = Resources.Load<bl_CompetitiveSeason>("Lobby/CompetitiveSeason");
            // Changing the loaded asset before instantiating gives the copy this season and the
            // test backend URL.
            asset.currentSeason = current;
            asset.seasonApiUrl = BackendUrl + "bl_CompSeason.php";
            return UnityEngine.Object.Instantiate(asset);
        }

        [Fact]
        public void J14_RankedToggleMarksHandMadeRooms()
        {
            Scene("MainMenu");
            var toggle = Panels().Find("Room Filter/Ranked").gameObject;
            UiInput.Click(toggle);
            // The options already list isComp, so applying the ranked toggle must not add it a
            // second time.
            var options = new RoomOptions { CustomRoomPropertiesForLobby = new[] { "rLn", "isComp" } };
            bl_CompetitiveRoomFilter.ApplyToRoomOptions(options);
            Assert.Equal(new[] { "rLn", "isComp" }, options.CustomRoomPropertiesForLobby);
            // The match makes its room as the game's create-room does.
            new GameObject("Match").AddComponent<Match>();
            Frames(1);
            Assert.True(bl_CompetitiveManager.Instance.IsCurrentRoomRanked());
            UiInput.Click(toggle);
            // Clicking the toggle a second time unchecks it.
            Assert.False(bl_CompetitiveRoomFilter.IsRankedChecked);
        }

        [Fact]
        public void J15_SettingsAssetTurnsTheInjectionsOff()
        {
            var settings = bl_CompetitiveSettings.Instance;
            // All three settings start on; the test changes the shared asset, so the finally block
            // turns them back on for the tests that follow.
            Assert.True(settings.enableAutoBootstrapper && settings.injectLobbyMatchmakingButton && settings.injectEndGameUI);
            try
            {
                settings.injectLobbyMatchmakingButton = false;
                Scene("MainMenu");
                // With the button injection off the lobby has no matchmaking button, yet the
                // manager is still created.
                Assert.Null(GameObject.Find("Canvas/Auto_Matchmaking_Btn"));
                Assert.NotNull(bl_CompetitiveManager.Instance);
                Restart();
                settings.enableAutoBootstrapper = false;
                Scene("de_favela");
                // With the bootstrapper off, a map scene gets neither the manager nor the HUD.
                Assert.Null(bl_CompetitiveManager.Instance);
                Assert.Null(UnityEngine.Object.FindObjectOfType<bl_CompetitiveHUD>());
            }
            finally { settings.injectLobbyMatchmakingButton = settings.enableAutoBootstrapper = true; }
        }
    }
}
