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

        [Fact]
        public void ScoreboardMakesATablePerTeamOrOneForAll()
        {
            Frames(1);
            PhotonServer.AddRoom("Match", new RoomOptions(), null, "Bob", "Ana");
            PhotonNetwork.JoinRoom("Match");
            Frames(1);
            var room = PhotonNetwork.CurrentRoom;
            var bob = room.Players.Values.First(p => p.NickName == "Bob");
            var ana = room.Players.Values.First(p => p.NickName == "Ana");
            bob.CustomProperties["Team"] = 2;
            ana.CustomProperties["Team"] = 1;
            ana.CustomProperties["Score"] = 300;
            PhotonNetwork.NickName = "Eu";
            PhotonNetwork.LocalPlayer.SetCustomProperties(new Hashtable { { "Team", 1 }, { "Score", 100 } });
            Frames(1);

            var tables = new GameObject("Tables").transform;
            var template = Ui<bl_PlayerScoreboardTableBase>("Table", tables);
            var header = Ui<bl_GraphicTeamColor>("Header", template.transform);
            var row = new GameObject("Row");
            Ui<TextMeshProUGUI>("Name", row.transform);
            Ui<TextMeshProUGUI>("Score", row.transform);
            var manager = new GameObject("Scoreboard").AddComponent<bl_PlayerScoreboard>();
            manager.playerscoreboardUIBinding = row;
            var resume = new GameObject("Resume");
            resume.SetActive(false);
            var board = resume.AddComponent<bl_GMScoreboard>();
            board.scoreboardManager = manager;
            board.scoreboardTemplate = template;
            resume.SetActive(true);

            Assert.False(row.activeSelf);
            Assert.Equal(2, manager.TwoTeamScoreboards.Length);
            var clone = manager.TwoTeamScoreboards[1];
            Assert.Same(template, manager.TwoTeamScoreboards[0]);
            Assert.Same(tables, clone.transform.parent);
            Assert.Equal(Team.TeamA, header.team);
            Assert.Equal(Team.TeamB, clone.GetComponentInChildren<bl_GraphicTeamColor>().team);
            Assert.Equal(new[] { "Ana", "Eu" }, Rows(template));
            Assert.Equal(new[] { "Bob" }, Rows(clone));
            var texts = template.transform.Find("Ana").GetComponentsInChildren<TextMeshProUGUI>();
            Assert.Equal(("Ana", "300"), (texts[0].text, texts[1].text));

            // Enabled again it keeps its tables.
            resume.SetActive(false);
            resume.SetActive(true);
            Assert.Equal(2, tables.childCount);

            // Deathmatch: one table of every player, for all teams.
            room.SetCustomProperties(new Hashtable { { "rGm", (int)GameMode.DM } });
            Frames(1);
            var dmTemplate = Ui<bl_PlayerScoreboardTableBase>("DM Table");
            var dmHeader = Ui<bl_GraphicTeamColor>("Header", dmTemplate.transform);
            resume = new GameObject("DM Resume");
            resume.SetActive(false);
            board = resume.AddComponent<bl_GMScoreboard>();
            board.scoreboardManager = manager;
            board.scoreboardTemplate = dmTemplate;
            resume.SetActive(true);
            Assert.Same(dmTemplate, manager.OneTeamScoreboard);
            Assert.Equal(Team.All, dmHeader.team);
            Assert.Equal(new[] { "Ana", "Eu", "Bob" }, Rows(dmTemplate));
        }

        [Fact]
        public void UnlockCardAndLevelBoxShowTheirItem()
        {
            var card = new GameObject("Card").AddComponent<bl_GMUnlockItem>();
            card.iconImg = Ui<Image>("Icon", card.transform);
            card.unlockLevelText = Ui<TextMeshProUGUI>("Level", card.transform);
            card.blockUI = new GameObject("Lock");
            card.blockUI.transform.SetParent(card.transform);
            var preview = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);
            card.Set(new bl_GameResumeProUnlocks.UnlockItemInfo { Preview = preview, Level = 8, Unlocked = false });
            Assert.Same(preview, card.iconImg.sprite);
            Assert.Equal("LEVEL 8", card.unlockLevelText.text);
            Assert.True(card.blockUI.activeSelf);
            card.Set(new bl_GameResumeProUnlocks.UnlockItemInfo { Level = 3, Unlocked = true });
            Assert.False(card.blockUI.activeSelf);

            var box = new GameObject("Level Box").AddComponent<bl_GRLevelBox>();
            box.levelNameText = Ui<TextMeshProUGUI>("Name", box.transform);
            box.levelNumberText = Ui<TextMeshProUGUI>("Number", box.transform);
            box.effectUI = new GameObject("Effect");
            var effect = box.effectUI.AddComponent<EnableCounter>();
            box.Set(Levels.Levels[2]);
            Assert.Equal(("Cabo", "3"), (box.levelNameText.text, box.levelNumberText.text));
            box.Set(Levels.Levels[3]);
            Assert.Equal(3, effect.Enabled); // replayed on every Set
        }

        class EnableCounter : MonoBehaviour { public int Enabled; void OnEnable() { Enabled++; } }

        [Fact]
        public void LevelListMarksTheCurrentLevelAndUnlockListShowsLocks()
        {
            // A player with 1500 XP: level 3, Cabo.
            StartBackend();
            RunCoroutine(bl_DataBase.SignIn("ana", "segredo1", null));
            bl_DataBase.GetLocalUserMetaData().rawData.Score = 1500;
            var screen = Object.Instantiate(Resources.Load<GameObject>("Lobby/Levels")).transform;
            var list = screen.Find("Level List").GetComponent<bl_LevelList>();
            bl_LevelListRender[] Rows() { return list.scrollRect.content.GetComponentsInChildren<bl_LevelListRender>(); }
            string Text(Component r, string child) { return r.transform.Find(child).GetComponent<TextMeshProUGUI>().text; }

            var rows = Rows();
            Assert.Equal(Levels.Levels.Select(l => l.Name), rows.Select(r => r.name));
            var cabo = rows[2];
            Assert.Equal(("CABO", "1200XP"), (Text(cabo, "Name"), Text(cabo, "Xp")));
            Assert.Equal(new[] { 1f, 1f, 1f, 0.3f }, rows.Take(4).Select(r => r.GetComponent<CanvasGroup>().alpha));
            Assert.Equal(new[] { cabo }, rows.Where(r => r.CurrentMarkUI.activeSelf));
            Assert.Equal(new Color(1, 1, 1, 0), cabo.transform.Find("Icon").GetComponent<Image>().color);

            // The current row is scrolled to the top of the view.
            ((RectTransform)cabo.transform).anchoredPosition = new Vector2(0, -300);
            list.SnapTo((RectTransform)cabo.transform);
            Assert.Equal(new Vector2(0, 300), list.scrollRect.content.anchoredPosition);
            Assert.Equal(Vector2.zero, (Vector2)list.scrollRect.transform.InverseTransformPoint(cabo.transform.position));

            // Opened again after a match, the rows are made anew with the level reached since.
            bl_DataBase.GetLocalUserMetaData().rawData.Score = 2600;
            list.gameObject.SetActive(false);
            list.gameObject.SetActive(true);
            Frames(1);
            Assert.Equal("Sargento", Rows().Single(r => r.CurrentMarkUI.activeSelf).name);
            Assert.Equal(Levels.Levels.Count, Rows().Length);

            // The unlocks, as the screen opened at level 3: those of levels 3 and below are open, the others locked.
            var unlocks = screen.Find("Unlocks");
            string[] Shown() { return unlocks.GetComponentsInChildren<bl_LevelUnlockRender>().Select(u => u.NameText.text + (u.LockedUI.activeSelf ? " locked" : "") + " " + u.LevelText.text).ToArray(); }
            var expected = new[] { "M4A1 LEVEL 3", "AK47 locked LEVEL 5", "AK47 Alien locked LEVEL 8", "M4A1 Digital locked LEVEL 10" };
            Assert.Equal(expected, Shown());

            // Opened again it shows the same rows, once.
            unlocks.gameObject.SetActive(false);
            unlocks.gameObject.SetActive(true);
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
