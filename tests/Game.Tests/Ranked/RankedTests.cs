/*
 * Drives the ranked flow against the test backend: results posted through Api feed the lobby card
 * and its history modal, and matches played in a competitive room update RP, calibration and
 * promotion on the HUD badge and the end panel. Other tests cover the state left after a restart
 * without sign-in, the room reports the master sends, how the profile row reads result strings and
 * how scripts choose the API address. Backend state is read under Gate, the lock the tests share
 * with the backend.
 */
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ZENDAVO.Runtime.Network;
using ZENDAVO.Runtime.Rank;
using ZENDAVO.Runtime.Ranked;

namespace Game.Tests.Ranked
{
    public class RankedTests : LansaFenTest
    {
        /// <summary>
        /// Throws if the object is missing, which is why the waits below check GameObject.Find
        /// first.
        /// </summary>
        static string Text(string path) { return Find<TextMeshProUGUI>(path).text; }

        [Fact]
        public void LobbyGetsTheRankCardPatenteAndHistoryModalFromTheBackend()
        {
            Assert.True(HostSignIn.SignIn("alice", "secret"));
            string id = Stored("alice").ID.ToString();
            // Sign-in leaves the account id in PlayerPrefs; the restart test below expects it
            // gone.
            Assert.Equal(id, PlayerPrefs.GetInt("lansafen_user_id").ToString());
            // Three placement results, win, loss and draw, oldest first. The score sync after them
            // feeds the level rank checked below, not RP.
            Api("action", "submit_ranked_match", "user_id", id, "result", "win", "kills", "8", "deaths", "3", "mode", "TDM", "map", "Favela");
            Api("action", "submit_ranked_match", "user_id", id, "result", "loss", "kills", "1", "deaths", "6", "mode", "DM", "map", "Porto");
            Api("action", "submit_ranked_match", "user_id", id, "result", "draw", "kills", "4", "deaths", "4");
            Api("action", "sync_score", "user_id", id, "add_score", "3400", "add_kills", "30", "add_deaths", "12");

            Boot("MainMenu", typeof(Canvas));
            const string card = "Canvas/LansaFen_Ranked_Lobby_Widget/";
            // Three of five placement matches played, so the card still shows calibration.
            Until(() => GameObject.Find(card + "RankName") != null && Text(card + "RankName") == "CALIBRANDO (3/5)");
            // N0 formats with the current culture's group separator, so the expected text follows
            // the same culture as the widget.
            Assert.Equal($"<b>{1212:N0}</b> <size=10><color=#AAAAAA>RP</color></size>", Text(card + "RankScore"));
            Assert.Contains("<b>1</b>V", Text(card + "WinLoss"));
            // One win in three matches: 1/3 shows as 33%.
            Assert.Contains("(33% WR)", Text(card + "WinLoss"));
            var rank = bl_LansaFenRankManager.Instance.CurrentRankData;
            Assert.Equal(("Sargento", 4, 3400), (rank.rank_name, rank.level, rank.score));

            // Clicking the card opens the details modal by the next frame.
            StandIn.UiInput.Click(GameObject.Find(card.TrimEnd('/')));
            Frames(1);
            var rows = GameObject.Find("Canvas/LansaFen_Ranked_Details_Modal/HistoryScrollView/Content").transform;
            // History lists newest first, the reverse of the order submitted.
            Assert.Equal(new[] { "EMPATE", "DERROTA", "VITÓRIA" }, Enumerable.Range(0, 3).Select(i => rows.GetChild(i).Find("ResultText").GetComponent<TextMeshProUGUI>().text));
            Assert.Equal("-18 RP", rows.GetChild(1).Find("RPText").GetComponent<TextMeshProUGUI>().text);
            // The win row was sent with mode and map, and shows them joined by a bullet.
            Assert.Equal("TDM • Favela", rows.GetChild(2).Find("MapText").GetComponent<TextMeshProUGUI>().text);
        }

        [Fact]
        public void AStartWithoutSignInShowsNoEarlierAccountsRank()
        {
            Assert.True(HostSignIn.SignIn("alice", "secret"));
            // A ranked result exists for this account, so a rank would load if it were still taken
            // as signed in.
            Api("action", "submit_ranked_match", "user_id", Stored("alice").ID.ToString(), "result", "win");
            Restart();
            Boot("MainMenu", typeof(Canvas));
            // RunUntil returns false when the condition never held in its frames, so no ranked
            // data was loaded.
            Assert.False(StandIn.EngineLoop.RunUntil(() => bl_LansaFenRankedManager.Instance.CurrentRanked != null, 200, 5));
            Assert.False(PlayerPrefs.HasKey("lansafen_user_id"));
        }

        [Fact]
        public void RankedMatchInRoundsIsCountedOnceAtItsEndShowsTheResultPanelAndTheHudBadgeComesBackAtEachSpawn()
        {
            // The ranked room is joined before the map, as matchmaking does; the match HUD holds the round rules.
            SignInAndBoot("alice", "Arena", "Match/MatchHUD");
            PhotonNetwork.CreateRoom("RANKED_T", new Photon.Realtime.RoomOptions { CustomRoomProperties = new Hashtable { { "isComp", 1 } } });
            new GameObject("Match").AddComponent<StandIn.Match>();
            const string hud = "MatchHUD/LansaFen_Ranked_HUD_Badge/";
            Until(() => GameObject.Find(hud + "Score") != null && Text(hud + "Title") == "CALIBRANDO (0/5)");
            Assert.Equal("1200 RP", Text(hud + "Score"));

            // A kill in every round (two in the first) but the second, which is won by neither team; the ninth won round
            // ends the match. L ends a round as R does.
            StandIn.InputFeed.Tap(KeyCode.K);
            // With the tap above, round 1 has two kills and round 2 none, for ten in all. Every
            // round but the second is won, so the ninth win comes at round 10 and ends the match.
            for (int round = 1; round <= 10; round++)
            {
                if (round != 2) StandIn.InputFeed.Tap(KeyCode.K);
                StandIn.InputFeed.Tap(round % 2 == 0 ? KeyCode.L : KeyCode.R);
                Frames(200);
                // RP stays at 1200 through every round: the ranked result is sent once, when the
                // match ends.
                if (round < 10) Assert.Equal("1200 RP", Text(hud + "Score"));
                // After two rounds team 1 holds one round win; the second, with no kill, added
                // none.
                if (round == 2) Assert.Equal(1, PhotonNetwork.CurrentRoom.CustomProperties["RndT1"]);
            }
            const string panel = "MatchHUD/RankedEndGamePanel/";
            // The end panel shows 1235 RP, 1200 plus the +35 of one win.
            Until(() => GameObject.Find(panel + "CurrentScore") != null && Text(panel + "CurrentScore") == "1235 RP");
            Frames(2);
            Assert.Equal("CALIBRANDO (1/5)", Text(panel + "RankTitle"));
            Assert.Equal("<color=#00FF66>+35 RP</color>", Text(panel + "ScoreDelta"));
            Assert.Equal("70% para próxima divisão", Text(panel + "ProgressText"));
            // The panel frees the cursor; the next match locks it again.
            Assert.True(Cursor.visible);
            // The HUD badge is removed while the end panel shows.
            Assert.Null(GameObject.Find(hud.TrimEnd('/')));
            // The pass XP and the match-end totals count the whole match once, none of its rounds.
            Assert.Equal(500, bl_DataBase.GetLocalUserMetaData().rawData.SeasonData.PassXP);
            Until(() => { lock (Gate) return LansaFen.Of(Stored("alice")).Kills == 10; });

            // A round-end event after the match has ended must send no second result and add no
            // kills.
            bl_EventHandler.DispatchRoundEndEvent();
            Frames(30);
            lock (Gate) Assert.Equal((10, 10), (LansaFen.Of(Stored("alice")).History.Single().Kills, LansaFen.Of(Stored("alice")).Kills));

            // A new match object brings the HUD badge back with the new RP and clears the panel.
            new GameObject("Next Match").AddComponent<StandIn.Match>();
            Frames(2);
            Assert.Equal("1235 RP", Text(hud + "Score"));
            Assert.Null(GameObject.Find(panel.TrimEnd('/')));
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        }

        [Fact]
        public void LastPlacementReachingAHigherMedalIsAPromotionWithBannerAndCoins()
        {
            Assert.True(HostSignIn.SignIn("alice", "secret"));
            string id = Stored("alice").ID.ToString();
            // Four placements before this match; the fifth, played below, ends calibration.
            foreach (var result in new[] { "win", "win", "draw", "win" })
                Api("action", "submit_ranked_match", "user_id", id, "result", result, "kills", "20", "deaths", "1");
            Boot("Arena", typeof(StandIn.Match), typeof(Canvas));
            Frames(40);
            // The fifth placement lifts the account out of calibration into a higher medal, which
            // counts as a promotion.
            PlayMatch(16, 1);

            const string panel = "Canvas/RankedEndGamePanel/";
            Until(() => GameObject.Find(panel + "PromotionBanner") != null);
            Assert.Equal("PROMOÇÃO DE RANK!\n<color=#FFD700>GOLD 1</color>\n+500 Coins de Bônus!", Text(panel + "PromotionBanner/PromoText"));
            Assert.Equal("GOLD 1", Text(panel + "RankTitle"));
            // The coins match the banner's bonus of 500.
            Assert.Equal(500, Stored("alice").Coins[0]);
            var ranked = bl_LansaFenRankedManager.Instance.CurrentRanked;
            Assert.Equal((1360, 10, false, 0), (ranked.rank_score, ranked.medal_id, ranked.is_calibrating, ranked.placement_left));

            // Escape closes the end panel.
            StandIn.InputFeed.Tap(KeyCode.Escape);
            Frames(1);
            Assert.Null(GameObject.Find(panel.TrimEnd('/')));
        }

        [Theory]
        [InlineData("Vitoria", "✔ Vitória")]
        [InlineData("0.5", "= Empate")]
        [InlineData("lose", "✘ Derrota")]
        [InlineData(null, "✘ Derrota")]
        public void ProfileRowReadsTheResultSpellings(string result, string shown)
        {
            Boot("MainMenu");
            var row = Object.Instantiate(Resources.Load<GameObject>("Lobby/Lobby").transform.Find("Ranked History/Window/Row")).GetComponent<bl_LansaFenProfileHistoryRow>();
            // Only result is set. An unaccented win, "0.5" as a draw, and "lose" or null as a loss
            // are all read.
            row.Setup(new LansaFenRankedHistoryItem { result = result });
            Assert.Equal(shown, row.ResultText.text);
        }

        [Fact]
        public void MasterReportsTheRoomByModeNameUnderTheAccountsNameKeepsItAliveAndClosesItOnLeaving()
        {
            SignInAndBoot("host1", "Favela", typeof(StandIn.Match));
            string name = PhotonNetwork.CurrentRoom.Name;
            // Looks the room up in the backend's table by the Photon room name, under Gate; null
            // until the master reports it.
            LansaFenRoom Room() { lock (Gate) return LansaFen.Rooms.TryGetValue(name, out var r) ? r : null; }
            Until(() => Room() != null);
            var room = Room();
            // The entry holds the mode name, the map, the signed-in account as host, one player of
            // ten, and the in-match status.
            Assert.Equal(("TDM", "Favela", "host1", 1, 10, "Em Partida"), (room.Mode, room.Map, room.Host, room.Players, room.MaxPlayers, room.Status));

            StandIn.PhotonServer.AddPlayer(PhotonNetwork.CurrentRoom, "bob");
            Until(() => Room().Players == 2);

            // Emptying the table checks that the master keeps reporting on its own: within 1400
            // frames the room is back.
            lock (Gate) LansaFen.Rooms.Clear();
            Until(() => Room() != null, 1400);

            // Escape leaves the room, and the master removes its entry.
            StandIn.InputFeed.Tap(KeyCode.Escape);
            Until(() => Room() == null);
        }

        [Fact]
        public void ApiAddressComesFromTheSettingsElseEachScriptsFallback()
        {
            Boot("Arena");
            // GetApiUrl is private, so reflection calls it on each component.
            string Url(object component) { return (string)component.GetType().GetMethod("GetApiUrl", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(component, null); }
            var sync = bl_LansaFenRoomSync.Instance;
            var rank = bl_LansaFenRankManager.Instance;
            bl_LoginProDataBase.Instance.PhpHostPath = "http://127.0.0.1:1/php/";
            // A host path in the login settings serves both scripts, with the API file name
            // appended.
            Assert.Equal("http://127.0.0.1:1/php/api_lansafen.php", Url(sync));
            Assert.Equal("http://127.0.0.1:1/php/api_lansafen.php", Url(rank));
            bl_LoginProDataBase.Instance.PhpHostPath = "";
            // With an empty host path each script falls back to its own default, so the two
            // differ.
            Assert.Equal("https://fps.example/api/api_lansafen.php", Url(sync));
            Assert.Equal("http://localhost/api/api_lansafen.php", Url(rank));
            // A custom URL set on the room sync is returned as it stands.
            sync.customApiUrl = "http://127.0.0.1:2/custom.php";
            Assert.Equal("http://127.0.0.1:2/custom.php", Url(sync));
        }
    }
}
