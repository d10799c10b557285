/*
 * Checks the competitive scoring and ranking rules through the manager's round-end handler, its
 * result RPC and its rank lookups, with results kept in PlayerPrefs as a guest's are. Each test
 * boots a scene with the shared helpers of CompetitiveTests, sets room and player properties,
 * fires the round-end event and reads back the stored points, wins and losses.
 */
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using StandIn;
using UnityEngine;
using Xunit;
using ZENDAVO.Addons.Competitive;
using static Game.Tests.Competitive.CompetitiveTests;

namespace Game.Tests.Competitive
{
    /// <summary>The rules the competitive jobs rest on (a guest's results, kept in PlayerPrefs).</summary>
    public class CompetitiveRulesTests : EngineTest
    {
        [Fact]
        public void WinGivesBasePlusClampedBonusAndLossTakesFifteenDownToZero()
        {
            Scene("de_favela");
            // Team 1 leads 3 to 1, so the local player on team 1 wins, and 50 kills, no deaths and
            // the top score earn every bonus before the clamp.
            RankedMatch(3, 1, kills: 50, deaths: 0, score: 10);
            bl_EventHandler.DispatchRoundEndEvent();
            Assert.Equal(35, PlayerPrefs.GetInt("Comp_Points")); // 10 + 4 + MVP 5, clamped to 15

            // A rival with a higher score takes the MVP bonus away from the local player.
            var rival = PhotonServer.AddPlayer(PhotonNetwork.CurrentRoom, "rival");
            rival.SetCustomProperties(new Hashtable { { "Score", 99 } });
            PhotonNetwork.LocalPlayer.SetCustomProperties(new Hashtable { { "Kills", 12 }, { "Deaths", 8 } });
            Frames(1);
            bl_EventHandler.DispatchRoundEndEvent();
            // The win adds 23 here, against 35 before, because the smaller bonus stays under the
            // clamp.
            Assert.Equal(58, PlayerPrefs.GetInt("Comp_Points")); // 2 + K/D 1.5: 1, not MVP

            var manager = bl_CompetitiveManager.Instance;
            // A win received by RPC is scored like a round-end win and adds 35 more.
            manager.photonView.RPC("RPC_ReceiveMatchResult", PhotonNetwork.LocalPlayer, true, 99);
            Assert.Equal(93, PlayerPrefs.GetInt("Comp_Points"));

            // With team 2 ahead the local player loses the round.
            Scores(0, 5);
            bl_EventHandler.DispatchRoundEndEvent();
            Assert.Equal(78, PlayerPrefs.GetInt("Comp_Points"));
            Assert.Equal(-15, manager.lastPointsChange);
            // Ten points minus the fifteen a loss costs stops at zero instead of going negative.
            PlayerPrefs.SetInt("Comp_Points", 10);
            bl_EventHandler.DispatchRoundEndEvent();
            Assert.Equal(0, PlayerPrefs.GetInt("Comp_Points"));
            // The two round-end wins and the RPC win make 3; the two round-end losses make 2.
            Assert.Equal(3, PlayerPrefs.GetInt("Comp_Wins"));
            Assert.Equal(2, PlayerPrefs.GetInt("Comp_Losses"));
        }

        [Fact]
        public void FifthWinPlacesThePlayerOnceWithItsBonusAndRanksFollowThePoints()
        {
            Scene("de_favela");
            // Four wins leave the player one short of placement, so no rank name or progress is
            // shown yet.
            PlayerPrefs.SetInt("Comp_Wins", 4); PlayerPrefs.SetInt("Comp_Losses", 1); PlayerPrefs.SetInt("Comp_Points", 80);
            var manager = bl_CompetitiveManager.Instance;
            Assert.Equal("Não Classificado", manager.GetCurrentRankName());
            Assert.Equal(0f, manager.GetRankProgress());
            RankedMatch(1, 0);
            bl_EventHandler.DispatchRoundEndEvent();
            Assert.Equal(150, PlayerPrefs.GetInt("Comp_Points")); // 80 + 25 + (5 x 10 - 1 x 5)
            Assert.True(manager.IsPlaced());
            Assert.True(manager.lastWasPromotion);
            Assert.Equal("Bronze", manager.GetCurrentRankName());
            // A second win adds only the plain 25, so the placement bonus is paid once.
            bl_EventHandler.DispatchRoundEndEvent();
            Assert.Equal(175, PlayerPrefs.GetInt("Comp_Points"));

            // The first rank step is at 100 points and the top index, 8, starts at 3600; any
            // higher total stays at index 8.
            Assert.Equal(new[] { 0, 1, 7, 8, 8 }, new[] { 99, 100, 3599, 3600, 99999 }.Select(manager.GetRankIndexFromPoints));
            PlayerPrefs.SetInt("Comp_Points", 4100);
            Assert.Equal("Predador", manager.GetCurrentRankName());
            Assert.Equal(0.5f, manager.GetRankProgress());
        }

        [Fact]
        public void RankedRoomsAreThoseWithIsCompTrueOrOne()
        {
            Scene("MainMenu");
            var lobby = new TypedLobby("RankedLobby", LobbyType.SqlLobby);
            // Only a bool true or an int 1 marks a room as ranked; the string "1", a long 1,
            // false, 0 and a missing key do not.
            object[] values = { true, 1, false, 0, "1", 1L, null };
            bool[] ranked = { true, true, false, false, false, false, false };
            for (int i = 0; i < values.Length; i++)
            {
                var props = new Hashtable();
                if (values[i] != null) props["isComp"] = values[i];
                var room = PhotonServer.AddRoom("R" + i, new RoomOptions { CustomRoomProperties = props }, lobby, "x");
                Assert.Equal(ranked[i], bl_CompetitiveRoomFilter.IsRoomRanked(room));
            }
            // Before joining, the current room is not ranked; joining R0, whose isComp is true,
            // makes it ranked.
            Assert.False(bl_CompetitiveManager.Instance.IsCurrentRoomRanked());
            PhotonNetwork.JoinRoom("R0");
            Frames(1);
            Assert.True(bl_CompetitiveManager.Instance.IsCurrentRoomRanked());
        }
    }
}
