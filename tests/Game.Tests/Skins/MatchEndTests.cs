using System.Linq;
using System.Reflection;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using ZENDAVO.Addon.GameResumePro;
using ZENDAVO.Addon.LevelManager;
using ZENDAVO.Internal;

namespace Game.Tests.Skins
{
    /// <summary>The end-of-match widgets, the level lists and the scene loader asset.</summary>
    public class MatchEndTests : EngineTest
    {
        public MatchEndTests() { Boot("Game"); }
        public override void Dispose() { var thrown = EngineLoop.Exceptions.ToArray(); base.Dispose(); Assert.Empty(thrown); }

        static bl_LevelManager Levels { get { return bl_LevelManager.Instance; } }

        static string[] Rows(Component table)
        {
            return table.transform.Cast<Transform>().Where(t => t.gameObject.activeSelf && t.name != "Header").Select(t => t.name).ToArray();
        }

        /// <summary>A match (StandIn.Match) of the signed-in ana (all-time score 1500: level 3) with Carla on her team and Bob
        /// on the other, in the mode given, played to its end with two kills: the match HUD's end-of-match screen.</summary>
        Transform EndScreen(GameMode mode)
        {
            if (Backend == null) StartBackend();
            Restart();
            Assert.True(HostSignIn.SignIn("ana", "segredo1"));
            Boot("Map", typeof(Match), "Match/MatchHUD");
            Frames(2);
            bl_DataBase.GetLocalUserMetaData().rawData.Score = 1500;
            var room = PhotonNetwork.CurrentRoom;
            room.SetCustomProperties(new Hashtable { { "rGm", (int)mode } });
            PhotonServer.AddPlayer(room, "Carla").SetCustomProperties(new Hashtable { { "Team", 1 }, { "Score", 300 } });
            PhotonServer.AddPlayer(room, "Bob").SetCustomProperties(new Hashtable { { "Team", 2 } });
            Frames(1);
            var screen = GameObject.Find("MatchHUD/GameFinish").transform.Find("Resume");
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
            Assert.Equal(new[] { "Carla", "ana" }, Rows(teamA));
            Assert.Equal(new[] { "Bob" }, Rows(teamB));
            var texts = teamA.transform.Find("ana").GetComponentsInChildren<TextMeshProUGUI>();
            Assert.Equal(("ana", "100"), (texts[0].text, texts[1].text));

            var box = screen.GetComponentInChildren<bl_GRLevelBox>();
            Assert.Equal(("Cabo", "3", true), (box.levelNameText.text, box.levelNumberText.text, box.effectUI.activeSelf));
            var cards = screen.GetComponentsInChildren<bl_GMUnlockItem>().Select(c => c.unlockLevelText.text + (c.blockUI.activeSelf ? " locked" : ""));
            Assert.Equal(new[] { "LEVEL 3", "LEVEL 5 locked", "LEVEL 8 locked", "LEVEL 10 locked" }, cards);

            // Shown again it keeps its tables.
            screen.gameObject.SetActive(false);
            screen.gameObject.SetActive(true);
            Assert.Equal(2, teamA.transform.parent.childCount);

            // Deathmatch: one table of every player, for all teams.
            board = EndScreen(GameMode.DM).GetComponentInChildren<bl_PlayerScoreboard>();
            Assert.Equal(Team.All, board.OneTeamScoreboard.GetComponentInChildren<bl_GraphicTeamColor>().team);
            Assert.Equal(new[] { "Carla", "ana", "Bob" }, Rows(board.OneTeamScoreboard));
        }

        [Fact]
        public void LevelRowsShowReachedAndCurrentLevelAndUnlockListShowsLocks()
        {
            var scroll = Ui<ScrollRect>("Levels");
            scroll.content = Ui<RectTransform>("Content", scroll.transform);
            var list = scroll.gameObject.AddComponent<bl_LevelList>();
            list.scrollRect = scroll;

            bl_LevelListRender Row(LevelInfo info, int score, float y)
            {
                var r = Ui<bl_LevelListRender>("Row", scroll.content);
                ((RectTransform)r.transform).anchoredPosition = new Vector2(0, y);
                Set(r, "Icon", Ui<Image>("Icon", r.transform));
                Set(r, "NameText", Ui<TextMeshProUGUI>("Name", r.transform));
                Set(r, "XpText", Ui<TextMeshProUGUI>("Xp", r.transform));
                Set(r, "canvasGroup", r.gameObject.AddComponent<CanvasGroup>());
                r.CurrentMarkUI = new GameObject("Mark");
                r.Set(info, score, list);
                return r;
            }
            string Text(Component r, string child) { return r.transform.Find(child).GetComponent<TextMeshProUGUI>().text; }

            var cabo = Row(Levels.Levels[2], 1500, -300);
            Assert.Equal(("Cabo", "CABO", "1200XP"), (cabo.name, Text(cabo, "Name"), Text(cabo, "Xp")));
            Assert.Equal(1f, cabo.GetComponent<CanvasGroup>().alpha);
            Assert.True(cabo.CurrentMarkUI.activeSelf);
            Assert.Equal(new Color(1, 1, 1, 0), cabo.transform.Find("Icon").GetComponent<Image>().color);
            Assert.Equal(Vector2.zero, (Vector2)scroll.transform.InverseTransformPoint(cabo.transform.position)); // snapped into view

            var soldado = Row(Levels.Levels[1], 1500, -200);
            var major = Row(Levels.Levels[7], 1500, -900);
            var empty = Row(null, 1500, -1000);
            Assert.Equal((1f, false), (soldado.GetComponent<CanvasGroup>().alpha, soldado.CurrentMarkUI.activeSelf));
            Assert.Equal((0.3f, false), (major.GetComponent<CanvasGroup>().alpha, major.CurrentMarkUI.activeSelf));
            Assert.Equal(("Level", "", "0XP", 0.3f), (empty.name, Text(empty, "Name"), Text(empty, "Xp"), empty.GetComponent<CanvasGroup>().alpha));
            Assert.Equal(new Vector2(0, 300), scroll.content.anchoredPosition);

            // The unlock list of a player with 1500 XP (level 3): the level 3 item is open, the others locked.
            StartBackend();
            RunCoroutine(bl_DataBase.SignIn("ana", "segredo1", null));
            bl_DataBase.GetLocalUserMetaData().rawData.Score = 1500;
            var panel = Ui<RectTransform>("Unlocks");
            var template = Ui<bl_LevelUnlockRender>("Unlock", panel);
            template.NameText = Ui<TextMeshProUGUI>("Name", template.transform);
            template.LevelText = Ui<TextMeshProUGUI>("Level", template.transform);
            template.LockedUI = new GameObject("Lock");
            template.LockedUI.transform.SetParent(template.transform);
            var window = new GameObject("Unlock Window");
            window.SetActive(false);
            window.AddComponent<bl_LevelUnlockList>().listHandler = new UIListHandler { Prefab = template.gameObject, Panel = panel };
            window.SetActive(true);
            string[] Shown() { return panel.GetComponentsInChildren<bl_LevelUnlockRender>().Select(u => u.NameText.text + (u.LockedUI.activeSelf ? " locked" : "") + " " + u.LevelText.text).ToArray(); }
            var expected = new[] { "M4A1 LEVEL 3", "AK47 locked LEVEL 5", "AK47 Alien locked LEVEL 8", "M4A1 Digital locked LEVEL 10" };
            Assert.Equal(expected, Shown());
            Assert.False(template.gameObject.activeSelf);

            // Opened again it shows the same rows, once.
            window.SetActive(false);
            window.SetActive(true);
            Frames(1);
            Assert.Equal(expected, Shown());
        }

        [Fact]
        public void LevelReachedAndCurrentLevel()
        {
            Assert.Equal(new[] { 0, 0, 1, 1, 2, 9, 9 }, new[] { -5, 499, 500, 1199, 1200, 25000, 999999 }.Select(Levels.GetLevelID));
            var soldado = Levels.Levels[1];
            Assert.Equal((2, 500), (soldado.LevelID, soldado.ScoreNeeded));
            Assert.False(soldado.IsReached(499));
            Assert.True(soldado.IsReached(500));
            foreach (int score in new[] { 0, 500, 1199, 13999, 30000 })
                Assert.Single(Levels.Levels, l => l.IsCurrentLevel(score));
            Assert.True(soldado.IsCurrentLevel(1199));
            Assert.False(soldado.IsCurrentLevel(1200));
            Assert.True(Levels.Levels[0].IsCurrentLevel(0));
            Assert.True(Levels.Levels.Last().IsCurrentLevel(30000));
            Assert.Equal(new[] { 3, 5, 8, 10 }, Levels.GetFullUnlockList(true).Select(u => u.UnlockLevel));
            Assert.Equal(0, bl_ZENDAVO.LocalPlayer.Stats.GetAllTimeScore()); // nobody signed in
        }

        [Fact]
        public void SceneLoaderLoadsByNameOrIndexSingleOrAdditive()
        {
            var loader = ScriptableObject.CreateInstance<bl_SimpleSceneLoader>();
            var old = new GameObject("Map Object");
            loader.LoadScene("Lobby");
            Frames(1);
            Assert.Equal("Lobby", SceneManager.GetActiveScene().name);
            Assert.True(old == null);

            var menu = new GameObject("Menu Object");
            loader.LoadScene(0, LoadSceneMode.Additive); // build index 0: the first scene, "Game"
            Frames(1);
            Assert.Equal(new[] { "Lobby", "Game" }, Enumerable.Range(0, SceneManager.sceneCount).Select(i => SceneManager.GetSceneAt(i).name));
            Assert.Equal("Lobby", SceneManager.GetActiveScene().name);
            Assert.False(menu == null);
        }
    }
}
