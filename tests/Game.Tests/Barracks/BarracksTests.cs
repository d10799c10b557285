/*
 * Builds the lobby's Barracks screen from its prefab and checks the sidebar and window restyling,
 * then how it reads data from the backend. The constructor boots MainMenu, and each test
 * instantiates the Barracks prefab itself. Tabs are lit by polling which window is open, so most
 * steps wait a few frames before asserting. Several tests sign in as the host does, post ranked
 * matches or score through Api, then fetch through bl_LansaFenRankedManager and check the dossier,
 * history rows, summary, top bar and level list. Texts are compared with the exact rich-text
 * markup the screen writes, so any change to that formatting fails them.
 */
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Photon.Pun;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ZENDAVO.LobbyRedesign;
using ZENDAVO.Runtime.Ranked;
using ZENDAVO.Runtime.UI;

namespace Game.Tests.Barracks
{
    public class BarracksTests : EngineTest
    {
        /// <summary>
        /// Two frames let the lobby's singletons start before any Barracks instance is made.
        /// </summary>
        public BarracksTests() { Boot("MainMenu"); Frames(2); }

        /// <summary>The shipped Barracks screen (the lobby's "barracks" window).</summary>
        static bl_LansaFenBarracksUIController Barracks()
        {
            // The controller sits on the prefab root; its restyling runs on start, which is why
            // two frames pass before the instance is returned.
            var c = Object.Instantiate(Resources.Load<GameObject>("Lobby/Barracks")).GetComponent<bl_LansaFenBarracksUIController>();
            Frames(2);
            return c;
        }

        /// <summary>
        /// The title text is read from the sidebar's title block, which changes with the open
        /// window.
        /// </summary>
        static string Title(bl_LansaFenBarracksUIController c) { return c.transform.Find("Buttons/Title/Title Text").GetComponent<TextMeshProUGUI>().text; }
        /// <summary>
        /// A sidebar button counts as lit when its ActiveIndicator child is active.
        /// </summary>
        static bool Lit(bl_LansaFenBarracksUIController c, string button) { return c.transform.Find("Buttons/" + button + "/ActiveIndicator").gameObject.activeSelf; }
        /// <summary>
        /// Two frames after each click give the window switch and the tab poll time to land.
        /// </summary>
        static void Click(bl_LansaFenBarracksUIController c, string path) { Assert.True(UiInput.Click(c.transform.Find(path).gameObject)); Frames(2); }
        /// <summary>
        /// Counts a transform and all its descendants; n starts at 1 for the node itself. For
        /// example, a root with two leaf children gives 1 + 1 + 1 = 3.
        /// </summary>
        static int Count(Transform t) { int n = 1; for (int i = 0; i < t.childCount; i++) n += Count(t.GetChild(i)); return n; }

        [Fact]
        public void BarracksRestylesItsSidebarAndTabsFollowTheOpenWindow()
        {
            var c = Barracks();
            var bw = c.GetComponent<bl_BarracksWindow>();
            // Generated objects are inserted as first children, so child 0 names the backdrop and
            // the sidebar plate.
            Assert.Equal("LansaFen_Barracks_Backdrop", c.transform.GetChild(0).name);
            Assert.Equal("Sidebar_Plate", c.transform.Find("Buttons").GetChild(0).name);
            Assert.Equal("HISTÓRICO", c.transform.Find("Buttons/History Button/Text").GetComponent<TextMeshProUGUI>().text);
            Assert.Equal("CLASSIFICAÇÃO", c.transform.Find("Buttons/Ranking Button/Text").GetComponent<TextMeshProUGUI>().text);
            Assert.NotNull(c.transform.Find("Buttons/---------------/DividerLabel"));
            // The history window is added to bl_BarracksWindow's list under the name "history" and
            // wired to the MatchHistory object, which starts closed.
            var history = bw.windows.Single(w => w.Name == "history");
            Assert.Same(c.transform.Find("Windows/MatchHistory").gameObject, history.Window);
            Assert.False(history.Window.activeSelf);

            // Identity is the window open by default, with its title and lit button.
            Assert.True(c.transform.Find("Windows/Identity").gameObject.activeSelf);
            Assert.Contains("PERFIL DO OPERADOR", Title(c));
            Assert.True(Lit(c, "Identity Button"));
            Assert.NotNull(c.transform.Find("Windows/Identity/Profile Template/Ranked_Dossier_Box/Btn_ViewMatchHistory"));
            Assert.Equal("// PATENTE DE CARREIRA", c.transform.Find("Windows/Identity/Profile Template/Level Box/Text (1)").GetComponent<TextMeshProUGUI>().text);

            Click(c, "Buttons/Level Button");
            Assert.True(c.transform.Find("Windows/Progress").gameObject.activeSelf);
            Assert.False(c.transform.Find("Windows/Identity").gameObject.activeSelf);
            Assert.Contains("PROGRESSÃO DE PATENTES", Title(c));
            Assert.True(Lit(c, "Level Button"));
            Assert.False(Lit(c, "Identity Button"));
            Frames(10);
            // A fresh profile's progression text is 0 of 500 XP at 0%, written with these exact
            // colour tags and number formats.
            Assert.Equal($"<color=#FFFFFF><b>{0:N0}</b></color> / <color=#8899AA>{500:N0} XP</color>  <color=#FFB800>({0:F0}%)</color>",
                c.transform.Find("Windows/Progress/LevelProgress/Level Progression/Progress/Text").GetComponent<TextMeshProUGUI>().text);

            // A window opened from code is picked up by the poll.
            bw.OpenWindow("ranking");
            // Ten frames give the poll time to notice a window opened from code and update the
            // title and lit tab.
            Frames(10);
            Assert.Contains("TABELA DE CLASSIFICAÇÃO", Title(c));
            Assert.True(Lit(c, "Ranking Button"));
            Assert.False(Lit(c, "Level Button"));
            Assert.Contains("TOP OPERADORES", c.transform.Find("Windows/Ranking/Content/Ranking/Panel/TopBanner/Text").GetComponent<TextMeshProUGUI>().text);
            // EngineLoop.Exceptions gathers errors thrown during frames; it must stay empty across
            // all these switches.
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void BarracksOpenedAgainKeepsOneOfEachGeneratedObject()
        {
            var c = Barracks();
            var go = c.gameObject;
            int objects = Count(go.transform);
            // Hiding and showing the screen twice reruns its enable code; the checks below require
            // that to add no duplicates.
            for (int i = 0; i < 2; i++) { go.SetActive(false); Frames(1); go.SetActive(true); Frames(2); }

            var headers = c.transform.Find("Windows/MatchHistory/Table_Header_Strip");
            // The match history header strip has exactly six columns, each under its own name.
            Assert.Equal(6, headers.childCount);
            Assert.Equal(6, Enumerable.Range(0, 6).Select(i => headers.GetChild(i).name).Distinct().Count());
            Assert.Single(c.GetComponent<bl_BarracksWindow>().windows, w => w.Name == "history");
            // The total object count after re-enabling must equal the count taken before, so
            // nothing was generated twice.
            Assert.Equal(objects, Count(go.transform));
        }

        [Fact]
        public void HistoryTabAndDossierShowTheBackendsRankedRecord()
        {
            StartBackend();
            // HostSignIn signs in the way the host game does, so bl_DataBase.Instance.LocalUser
            // holds the backend account.
            Assert.True(HostSignIn.SignIn("ana", "segredo"));
            int id = bl_DataBase.Instance.LocalUser.ID;
            // Two ranked matches are submitted in order, a win on Favela and then a loss on Docas;
            // the history lists the newest first.
            foreach (var (result, kills, map) in new[] { ("win", "12", "Favela"), ("loss", "3", "Docas") })
                Api("action", "submit_ranked_match", "user_id", id.ToString(), "result", result, "kills", kills, "deaths", "5", "headshots", "2", "mode", "TDM", "map", map);
            var c = Barracks();
            bl_LansaFenRankedManager.Instance.FetchPlayerRanked(id, "ana");
            // CurrentRanked stays null until the fetch answers, so it works as the completion
            // signal.
            Assert.True(EngineLoop.RunUntil(() => bl_LansaFenRankedManager.Instance.CurrentRanked != null, 1000, 5));
            Frames(1);
            var data = bl_LansaFenRankedManager.Instance.CurrentRanked;

            var box = c.transform.Find("Windows/Identity/Profile Template/Ranked_Dossier_Box");
            // Two matches played gives the calibration label "CALIBRANDO (2/5)".
            Assert.Equal("CALIBRANDO (2/5)", box.Find("RankNameText").GetComponent<TextMeshProUGUI>().text);
            // Score and history values are taken from the fetched data, so the test checks how
            // they are shown and does not fix the backend's numbers.
            Assert.Contains($"<b>{data.rank_score:N0}</b>", box.Find("RankScoreText").GetComponent<TextMeshProUGUI>().text);
            Assert.Contains("<b>1</b>V", box.Find("WinLossText").GetComponent<TextMeshProUGUI>().text);

            // The dossier's history button opens the MatchHistory window and lights the History
            // tab, in the same way the sidebar button does.
            Click(c, "Windows/Identity/Profile Template/Ranked_Dossier_Box/Btn_ViewMatchHistory");
            var history = c.transform.Find("Windows/MatchHistory");
            Assert.True(history.gameObject.activeSelf);
            Assert.False(c.transform.Find("Windows/Identity").gameObject.activeSelf);
            Assert.Contains("HISTÓRICO DE PARTIDAS", Title(c));
            Assert.True(Lit(c, "History Button"));
            var rows = history.Find("Matches_Scroll_View/Viewport/Content");
            Assert.Equal(2, rows.childCount);
            string Cell(int row, string cell) { return rows.GetChild(row).Find(cell).GetComponent<TextMeshProUGUI>().text; }
            // Row 0 is the later loss and row 1 the earlier win, which confirms newest-first
            // order; the map is shown upper-case after the mode.
            Assert.Equal("DERROTA", Cell(0, "ResultText"));
            Assert.Equal("TDM • DOCAS", Cell(0, "MapText"));
            Assert.Equal("VITÓRIA", Cell(1, "ResultText"));
            // A gain is written with a plus sign and the RP suffix.
            Assert.Equal($"+{data.history[1].score_change} RP", Cell(1, "RPChangeText"));
            Assert.StartsWith("12K / 5D", Cell(1, "KDText"));
            Assert.Equal(data.history[1].date, Cell(1, "DateText"));
            Assert.Contains("PARTIDAS:</color> <b><color=#FFFFFF>2</color>", history.Find("History_Summary_Bar/SummaryText").GetComponent<TextMeshProUGUI>().text);

            // Leaving and returning by the sidebar must open the same history window again.
            Click(c, "Buttons/Identity Button");
            Click(c, "Buttons/History Button");
            Assert.True(history.gameObject.activeSelf);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void APlayerWithNoRankedMatchesGetsAnEmptyHistoryAndTheirOwnProgressBar()
        {
            StartBackend();
            Assert.True(HostSignIn.SignIn("duda", "segredo"));
            var c = Barracks();
            bl_LansaFenRankedManager.Instance.FetchPlayerRanked(bl_DataBase.Instance.LocalUser.ID, "duda");
            Until(() => bl_LansaFenRankedManager.Instance.CurrentRanked != null, 1000);
            Frames(1);
            var data = bl_LansaFenRankedManager.Instance.CurrentRanked;
            // A player with no ranked matches gets zero matches and zero progress.
            Assert.Equal((0, 0), (data.matches_count, data.progress_percent));

            var fill = (RectTransform)c.transform.Find("Windows/Identity/Profile Template/Ranked_Dossier_Box/MiniProgressBar/Fill");
            // The mini progress bar shows progress through its fill's right anchor, so zero
            // progress gives anchorMax.x of 0.
            Assert.Equal(0f, fill.anchorMax.x);
            Click(c, "Buttons/History Button");
            // An empty history leaves the row container with no children, and nothing throws.
            Assert.Equal(0, c.transform.Find("Windows/MatchHistory/Matches_Scroll_View/Viewport/Content").childCount);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void LobbyTopBarShowsTheSignedInPlayerAndTheirRankAndTogglesTheRankedHistory()
        {
            StartBackend();
            Assert.True(HostSignIn.SignIn("bia", "segredo"));
            string id = bl_DataBase.Instance.LocalUser.ID.ToString();
            // Two backend changes before the restart: 1200 points of all-time score and one ranked
            // win on Favela.
            Api("action", "sync_score", "add_score", "1200", "user_id", id);
            Api("action", "submit_ranked_match", "result", "win", "kills", "9", "deaths", "3", "map", "Favela", "user_id", id);
            // A new start as the host makes it: sign-in, then the lobby scene.
            Restart();
            Assert.True(HostSignIn.SignIn("bia", "segredo"));
            Boot("MainMenu");
            var lobby = Object.Instantiate(Resources.Load<GameObject>("Lobby/Lobby")).transform;
            var bar = lobby.GetComponentInChildren<bl_LobbyTopBar>();
            // The rank text fills only after the top bar's data arrives, so it is used as the
            // readiness signal.
            Assert.True(EngineLoop.RunUntil(() => bar.rankNameText.text != "", 1000, 5));

            // The top bar shows the player name upper-case, and the credits, level and rank that
            // follow from the backend state set above.
            Assert.Equal("BIA", bar.playerNameText.text);
            Assert.Equal($"{600:N0} CREDITS", bar.creditsText.text);
            Assert.Equal("LEVEL 3", bar.playerLevelText.text);
            Assert.Equal("CABO", bar.rankNameText.text);
            var window = lobby.Find("Ranked History/Window").gameObject;
            // Clicking the player name opens the ranked history window and loads its one match.
            Assert.True(UiInput.Click(bar.playerNameText.gameObject));
            Assert.True(EngineLoop.RunUntil(() => window.transform.Find("History").childCount == 1, 1000, 5));
            Assert.Equal("Favela", window.transform.Find("History").GetChild(0).Find("MapText").GetComponent<TextMeshProUGUI>().text);
            // Clicking the rank icon closes that window.
            Assert.True(UiInput.Click(bar.rankIcon.gameObject));
            Assert.False(window.activeSelf);
        }

        [Fact]
        public void AMatchsScoreNamesTheSameRankInTheTopBarAndTheLevelList()
        {
            // A new account's 20-kill match: 1000 points.
            StartBackend();
            Assert.True(HostSignIn.SignIn("caio", "segredo"));
            // The match scene boots with StandIn.Match and the MatchHUD prefab; PlayMatch(20)
            // plays a twenty-kill match.
            Boot("Map", typeof(StandIn.Match), "Match/MatchHUD");
            Frames(2);
            PlayMatch(20);
            var caio = Stored("caio");
            // The match score is saved in two places, the account metadata and the LansaFenStore
            // score; the test waits for both before restarting.
            Until(() => caio.MetaData.Contains("\"Score\":1000") && Backend.Services.GetRequiredService<LansaFenStore>().Of(caio).Score > 0, 1000);
            Restart();
            Assert.True(HostSignIn.SignIn("caio", "segredo"));
            Boot("MainMenu", "Lobby/Lobby");
            var lobby = GameObject.Find("Lobby").transform;
            var bar = lobby.GetComponentInChildren<bl_LobbyTopBar>();
            Until(() => bar.rankNameText.text != "", 1000);
            // The Quartel tab opens the Barracks window inside the lobby.
            Assert.True(UiInput.Click(lobby.Find("Header/Tabs/Quartel").gameObject));
            Frames(2);
            Assert.True(UiInput.Click(lobby.Find("Windows/Barracks/Buttons/Level Button").gameObject));
            Frames(2);
            // Exactly one level list row shows its current mark, and its name must agree with the
            // top bar's rank.
            var current = lobby.GetComponentsInChildren<ZENDAVO.Addon.LevelManager.bl_LevelListRender>().Single(r => r.CurrentMarkUI.activeSelf);
            // A 1000-point score gives level 2, and both the top bar and the level list name the
            // rank SOLDADO.
            Assert.Equal(("LEVEL 2", "SOLDADO", "SOLDADO"), (bar.playerLevelText.text, bar.rankNameText.text, current.name.ToUpper()));
        }
    }
}
