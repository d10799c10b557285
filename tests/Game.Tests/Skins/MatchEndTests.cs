/*
 * Checks the end-of-match screen and the lobby level screens for a signed-in account whose score
 * is set by hand. EndScreen restarts the engine, signs in, boots a map with the match HUD, puts a
 * teammate and an opponent in the room, plays a match to its end and returns the Resume screen it
 * shows. Each test then reads tables, the level box, unlock cards and list rows, and switches the
 * UI off and on again to prove nothing is built twice. Dispose fails a test if the engine logged
 * exceptions.
 */
using System.Linq;
using System.Reflection;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ZENDAVO.Addon.GameResumePro;
using ZENDAVO.Addon.LevelManager;
using ZENDAVO.Internal;

namespace Game.Tests.Skins
{
    /// <summary>The end-of-match widgets and the level lists.</summary>
    public class MatchEndTests : EngineTest
    {
        public MatchEndTests() { Boot("Game"); }
        /// <summary>
        /// Exceptions are copied before base.Dispose and asserted only after it, so teardown always
        /// runs even when the test fails.
        /// </summary>
        public override void Dispose() { var thrown = EngineLoop.Exceptions.ToArray(); base.Dispose(); Assert.Empty(thrown); }

        static bl_LevelManager Levels { get { return bl_LevelManager.Instance; } }

        static string[] Rows(Component table)
        {
            // Active rows in sibling order without the header, so the asserts see the order on
            // screen.
            return table.transform.Cast<Transform>().Where(t => t.gameObject.activeSelf && t.name != "Header").Select(t => t.name).ToArray();
        }

        /// <summary>A match (StandIn.Match) of the signed-in ana (all-time score 1500: level 3) with Carla on her team and Bob
        /// on the other, in the mode given, played to its end with two kills: the match HUD's end-of-match screen.</summary>
        Transform EndScreen(GameMode mode)
        {
            // The backend starts once; a second EndScreen call in the same test reuses it.
            if (Backend == null) StartBackend();
            Restart();
            Assert.True(HostSignIn.SignIn("ana", "segredo1"));
            Boot("Map", typeof(Match), "Match/MatchHUD");
            Frames(2);
            // The all-time score is set by hand after sign-in; 1500 gives level 3.
            bl_DataBase.GetLocalUserMetaData().rawData.Score = 1500;
            var room = PhotonNetwork.CurrentRoom;
            // rGm picks the game mode, which decides between a table per team and one table for
            // all.
            room.SetCustomProperties(new Hashtable { { "rGm", (int)mode } });
            // The teammate's 300 is above the 100 this match gives the local player, so the
            // teammate sorts first.
            PhotonServer.AddPlayer(room, "Carla").SetCustomProperties(new Hashtable { { "Team", 1 }, { "Score", 300 } });
            PhotonServer.AddPlayer(room, "Bob").SetCustomProperties(new Hashtable { { "Team", 2 } });
            Frames(1);
            var screen = GameObject.Find("MatchHUD/GameFinish").transform.Find("Resume");
            // Hidden until the match ends.
            Assert.False(screen.gameObject.activeSelf);
            PlayMatch(2);
            return screen;
        }

        [Fact]
        public void EndScreenShowsATablePerTeamOrOneForAllTheLevelReachedAndTheUnlocks()
        {
            var screen = EndScreen(GameMode.TDM);
            Assert.Equal(100, bl_DataBase.GetLocalUserMetaData().rawData.SeasonData.PassXP); // the round rules rule ranked rooms only
            var board = screen.GetComponentInChildren<bl_PlayerScoreboard>();
            Assert.False(board.playerscoreboardUIBinding.activeSelf);
            var (teamA, teamB) = (board.TwoTeamScoreboards[0], board.TwoTeamScoreboards[1]);
            Assert.Same(teamA.transform.parent, teamB.transform.parent);
            Assert.Equal(Team.TeamA, teamA.GetComponentInChildren<bl_GraphicTeamColor>().team);
            Assert.Equal(Team.TeamB, teamB.GetComponentInChildren<bl_GraphicTeamColor>().team);
            // Rows sort by score: 300 before the local 100.
            Assert.Equal(new[] { "Carla", "ana" }, Rows(teamA));
            Assert.Equal(new[] { "Bob" }, Rows(teamB));
            var texts = teamA.transform.Find("ana").GetComponentsInChildren<TextMeshProUGUI>();
            Assert.Equal(("ana", "100"), (texts[0].text, texts[1].text));

            var box = screen.GetComponentInChildren<bl_GRLevelBox>();
            // Level 3 is named Cabo, and the reached-level effect shows.
            Assert.Equal(("Cabo", "3", true), (box.levelNameText.text, box.levelNumberText.text, box.effectUI.activeSelf));
            var cards = screen.GetComponentsInChildren<bl_GMUnlockItem>().Select(c => c.unlockLevelText.text + (c.blockUI.activeSelf ? " locked" : ""));
            // Cards at or below level 3 are open, the higher ones locked.
            Assert.Equal(new[] { "LEVEL 3", "LEVEL 5 locked", "LEVEL 8 locked", "LEVEL 10 locked" }, cards);

            // Shown again it keeps its tables.
            screen.gameObject.SetActive(false);
            screen.gameObject.SetActive(true);
            // Still two tables under the shared parent: showing the screen again builds no new
            // ones.
            Assert.Equal(2, teamA.transform.parent.childCount);

            // Deathmatch: one table of every player, for all teams.
            board = EndScreen(GameMode.DM).GetComponentInChildren<bl_PlayerScoreboard>();
            Assert.Equal(Team.All, board.OneTeamScoreboard.GetComponentInChildren<bl_GraphicTeamColor>().team);
            // In deathmatch all three sort by score: 300, 100, then the opponent with none set.
            Assert.Equal(new[] { "Carla", "ana", "Bob" }, Rows(board.OneTeamScoreboard));
        }

        [Fact]
        public void LevelListMarksTheCurrentLevelAndUnlockListShowsLocks()
        {
            // A player with 1500 XP: level 3, Cabo.
            StartBackend();
            // Signs in through the database coroutine directly, without a match.
            RunCoroutine(bl_DataBase.SignIn("ana", "segredo1", null));
            bl_DataBase.GetLocalUserMetaData().rawData.Score = 1500;
            // The screen is built after the score is set, so its lists start at level 3.
            var screen = Object.Instantiate(Resources.Load<GameObject>("Lobby/Levels")).transform;
            var list = screen.Find("Level List").GetComponent<bl_LevelList>();
            bl_LevelListRender[] Rows() { return list.scrollRect.content.GetComponentsInChildren<bl_LevelListRender>(); }
            string Text(Component r, string child) { return r.transform.Find(child).GetComponent<TextMeshProUGUI>().text; }

            var rows = Rows();
            Assert.Equal(Levels.Levels.Select(l => l.Name), rows.Select(r => r.name));
            var cabo = rows[2];
            Assert.Equal(("CABO", "1200XP"), (Text(cabo, "Name"), Text(cabo, "Xp")));
            // The three reached levels are fully opaque; the next, not reached, is dimmed to 0.3.
            Assert.Equal(new[] { 1f, 1f, 1f, 0.3f }, rows.Take(4).Select(r => r.GetComponent<CanvasGroup>().alpha));
            Assert.Equal(new[] { cabo }, rows.Where(r => r.CurrentMarkUI.activeSelf));
            Assert.Equal(new Color(1, 1, 1, 0), cabo.transform.Find("Icon").GetComponent<Image>().color);
            var progress = screen.Find("Level Progression/Progress");
            // The bar fills score over the next threshold, 1500 / 2500 = 0.6, not the share of the
            // span above Cabo's 1200.
            Assert.Equal(("1500 / 2500 XP", 0.6f), (Text(progress, "Text"), progress.Find("Background/Fill").GetComponent<Image>().fillAmount));

            // The current row is scrolled to the top of the view.
            ((RectTransform)cabo.transform).anchoredPosition = new Vector2(0, -300);
            // A row 300 below the content origin pulls the content up by 300, so the row lands at
            // the view's origin.
            list.SnapTo((RectTransform)cabo.transform);
            Assert.Equal(new Vector2(0, 300), list.scrollRect.content.anchoredPosition);
            Assert.Equal(Vector2.zero, (Vector2)list.scrollRect.transform.InverseTransformPoint(cabo.transform.position));

            // Opened again after a match, the rows are made anew with the level reached since.
            bl_DataBase.GetLocalUserMetaData().rawData.Score = 2600;
            // Switching the list off and on makes it read the new score and rebuild its rows.
            list.gameObject.SetActive(false);
            list.gameObject.SetActive(true);
            Frames(1);
            Assert.Equal("Sargento", Rows().Single(r => r.CurrentMarkUI.activeSelf).name);
            Assert.Equal("2600 / 4500 XP", Text(progress, "Text"));
            // One row per level: the old rows were replaced, not added to.
            Assert.Equal(Levels.Levels.Count, Rows().Length);

            // The unlocks, as the screen opened at level 3: those of levels 3 and below are open, the others locked.
            var unlocks = screen.Find("Unlocks");
            // Each unlock as name, lock mark and level, compared as one array.
            string[] Shown() { return unlocks.GetComponentsInChildren<bl_LevelUnlockRender>().Select(u => u.NameText.text + (u.LockedUI.activeSelf ? " locked" : "") + " " + u.LevelText.text).ToArray(); }
            var expected = new[] { "M4A1 LEVEL 3", "AK47 locked LEVEL 5", "AK47 Alien locked LEVEL 8", "M4A1 Digital locked LEVEL 10" };
            Assert.Equal(expected, Shown());

            // Opened again it shows the same rows, once.
            unlocks.gameObject.SetActive(false);
            unlocks.gameObject.SetActive(true);
            Frames(1);
            Assert.Equal(expected, Shown());
        }
    }
}
