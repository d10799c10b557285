using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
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
        public BarracksTests() { Boot("MainMenu"); Frames(2); }

        static GameObject Ui(string path, Transform root)
        {
            Transform node = root;
            foreach (var part in path.Split('|'))
            {
                var child = node.Find(part);
                if (child == null) { child = new GameObject(part, typeof(RectTransform)).transform; child.SetParent(node, false); }
                node = child;
            }
            return node.gameObject;
        }

        static TextMeshProUGUI Tmp(Transform root, string path, string text = "")
        {
            var t = Ui(path, root).GetComponent<TextMeshProUGUI>() ?? Ui(path, root).AddComponent<TextMeshProUGUI>();
            t.text = text;
            return t;
        }

        static readonly (string button, string window, string name)[] Tabs =
        {
            ("Identity Button", "Identity", "identity"), ("Avatar Button", "Avatars", "avatars"), ("Calling Card Button", "Calling Cards", "badge"),
            ("Clan Button", "Clan", "clan"), ("Level Button", "Progress", "level"), ("Ranking Button", "Ranking", "ranking"),
        };

        /// <summary>The Barracks screen as its prefab holds it (the child names the controller looks up).</summary>
        static bl_LansaFenBarracksUIController Barracks()
        {
            var root = new GameObject("Barracks", typeof(RectTransform));
            root.SetActive(false);
            var t = root.transform;
            Tmp(t, "Buttons|Title|Title Text", "BARRACKS");
            var bw = root.AddComponent<bl_BarracksWindow>();
            foreach (var (button, window, name) in Tabs)
            {
                if (name == "clan") Ui("Buttons|---------------", t).AddComponent<Image>();
                var b = Ui("Buttons|" + button, t);
                b.AddComponent<Image>();
                Tmp(t, "Buttons|" + button + "|Text", name.ToUpper());
                bw.windows.Add(new bl_BarracksWindow.MenuWindow { Name = name, Window = Ui("Windows|" + window, t), OpenButton = b.AddComponent<Button>() });
            }
            foreach (var box in new[] { "Emblem Box", "Clan Tag Box", "Calling Card Box", "Level Box" })
                Ui("Windows|Identity|Profile Template|" + box + "|Text (1)|Image", t);
            Tmp(t, "Windows|Identity|Profile Template|Level Box|Text (1)", "Level");
            Tmp(t, "Windows|Progress|LevelProgress|Level Progression|Progress|Text", "1500 / 3000 XP");
            Tmp(t, "Windows|Ranking|Panel|TopBanner|Text", "Ranking");
            Ui("Windows|Clan|Clan UI|Top", t);
            var c = root.AddComponent<bl_LansaFenBarracksUIController>();
            root.SetActive(true);
            Frames(2);
            return c;
        }

        static string Title(bl_LansaFenBarracksUIController c) { return c.transform.Find("Buttons/Title/Title Text").GetComponent<TextMeshProUGUI>().text; }
        static bool Lit(bl_LansaFenBarracksUIController c, string button) { return c.transform.Find("Buttons/" + button + "/ActiveIndicator").gameObject.activeSelf; }
        static void Click(bl_LansaFenBarracksUIController c, string path) { Assert.True(UiInput.Click(c.transform.Find(path).gameObject)); Frames(2); }
        static int Count(Transform t) { int n = 1; for (int i = 0; i < t.childCount; i++) n += Count(t.GetChild(i)); return n; }

        [Fact]
        public void BarracksRestylesItsSidebarAndTabsFollowTheOpenWindow()
        {
            var c = Barracks();
            var bw = c.GetComponent<bl_BarracksWindow>();
            Assert.Equal("LansaFen_Barracks_Backdrop", c.transform.GetChild(0).name);
            Assert.Equal("Sidebar_Plate", c.transform.Find("Buttons").GetChild(0).name);
            Assert.Equal("HISTÓRICO", c.transform.Find("Buttons/History Button/Text").GetComponent<TextMeshProUGUI>().text);
            Assert.Equal("CLASSIFICAÇÃO", c.transform.Find("Buttons/Ranking Button/Text").GetComponent<TextMeshProUGUI>().text);
            Assert.NotNull(c.transform.Find("Buttons/---------------/DividerLabel"));
            var history = bw.windows.Single(w => w.Name == "history");
            Assert.Same(c.transform.Find("Windows/MatchHistory").gameObject, history.Window);
            Assert.False(history.Window.activeSelf);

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
            Assert.Equal($"<color=#FFFFFF><b>{1500:N0}</b></color> / <color=#8899AA>{3000:N0} XP</color>  <color=#FFB800>({50:F0}%)</color>",
                c.transform.Find("Windows/Progress/LevelProgress/Level Progression/Progress/Text").GetComponent<TextMeshProUGUI>().text);

            // A window opened from code is picked up by the poll.
            bw.OpenWindow("ranking");
            Frames(10);
            Assert.Contains("TABELA DE CLASSIFICAÇÃO", Title(c));
            Assert.True(Lit(c, "Ranking Button"));
            Assert.False(Lit(c, "Level Button"));
            Assert.Contains("TOP OPERADORES", c.transform.Find("Windows/Ranking/Panel/TopBanner/Text").GetComponent<TextMeshProUGUI>().text);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void BarracksOpenedAgainKeepsOneOfEachGeneratedObject()
        {
            var c = Barracks();
            var go = c.gameObject;
            int objects = Count(go.transform);
            for (int i = 0; i < 2; i++) { go.SetActive(false); Frames(1); go.SetActive(true); Frames(2); }

            var headers = c.transform.Find("Windows/MatchHistory/Table_Header_Strip");
            Assert.Equal(6, headers.childCount);
            Assert.Equal(6, Enumerable.Range(0, 6).Select(i => headers.GetChild(i).name).Distinct().Count());
            Assert.Single(c.GetComponent<bl_BarracksWindow>().windows, w => w.Name == "history");
            Assert.Equal(objects, Count(go.transform));
        }

        [Fact]
        public void HistoryTabAndDossierShowTheBackendsRankedRecord()
        {
            StartBackend();
            Assert.True(HostSignIn.SignIn("ana", "segredo"));
            int id = bl_DataBase.Instance.LocalUser.ID;
            using (var http = new HttpClient())
            {
                foreach (var (result, kills, map) in new[] { ("win", 12, "Favela"), ("loss", 3, "Docas") })
                {
                    var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["action"] = "submit_ranked_match", ["user_id"] = id.ToString(),
                        ["result"] = result, ["kills"] = kills.ToString(), ["deaths"] = "5", ["headshots"] = "2", ["mode"] = "TDM", ["map"] = map });
                    Assert.True(http.PostAsync(BackendUrl + "api_lansafen.php", form).Result.IsSuccessStatusCode);
                }
            }
            var c = Barracks();
            bl_LansaFenRankedManager.Instance.FetchPlayerRanked(id, "ana");
            Assert.True(EngineLoop.RunUntil(() => bl_LansaFenRankedManager.Instance.CurrentRanked != null, 1000, 5));
            Frames(1);
            var data = bl_LansaFenRankedManager.Instance.CurrentRanked;

            var box = c.transform.Find("Windows/Identity/Profile Template/Ranked_Dossier_Box");
            Assert.Equal("CALIBRANDO (2/5)", box.Find("RankNameText").GetComponent<TextMeshProUGUI>().text);
            Assert.Contains($"<b>{data.rank_score:N0}</b>", box.Find("RankScoreText").GetComponent<TextMeshProUGUI>().text);
            Assert.Contains("<b>1</b>V", box.Find("WinLossText").GetComponent<TextMeshProUGUI>().text);

            Click(c, "Windows/Identity/Profile Template/Ranked_Dossier_Box/Btn_ViewMatchHistory");
            var history = c.transform.Find("Windows/MatchHistory");
            Assert.True(history.gameObject.activeSelf);
            Assert.False(c.transform.Find("Windows/Identity").gameObject.activeSelf);
            Assert.Contains("HISTÓRICO DE PARTIDAS", Title(c));
            Assert.True(Lit(c, "History Button"));
            var rows = history.Find("Matches_Scroll_View/Viewport/Content");
            Assert.Equal(2, rows.childCount);
            string Cell(int row, string cell) { return rows.GetChild(row).Find(cell).GetComponent<TextMeshProUGUI>().text; }
            Assert.Equal("DERROTA", Cell(0, "ResultText"));
            Assert.Equal("TDM • DOCAS", Cell(0, "MapText"));
            Assert.Equal("VITÓRIA", Cell(1, "ResultText"));
            Assert.Equal($"+{data.history[1].score_change} RP", Cell(1, "RPChangeText"));
            Assert.StartsWith("12K / 5D", Cell(1, "KDText"));
            Assert.Equal(data.history[1].date, Cell(1, "DateText"));
            Assert.Contains("PARTIDAS:</color> <b><color=#FFFFFF>2</color>", history.Find("History_Summary_Bar/SummaryText").GetComponent<TextMeshProUGUI>().text);

            Click(c, "Buttons/Identity Button");
            Click(c, "Buttons/History Button");
            Assert.True(history.gameObject.activeSelf);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void LobbyTopBarShowsTheSignedInPlayerAndTogglesTheProfile()
        {
            StartBackend();
            Assert.True(HostSignIn.SignIn("bia", "segredo"));
            bool added = false;
            bl_DataBase.Instance.UpdateUserCoins(12500, 0, ULoginCoinsOp.Add, () => added = true);
            Assert.True(EngineLoop.RunUntil(() => added, 1000, 5));
            PhotonNetwork.NickName = "bia";
            var profile = new GameObject("Profile").AddComponent<bl_LansaFenProfileUI>();

            var go = new GameObject("TopBar", typeof(RectTransform));
            go.SetActive(false);
            var bar = go.AddComponent<bl_LobbyTopBar>();
            bar.playerNameText = Tmp(go.transform, "Name");
            bar.creditsText = Tmp(go.transform, "Credits");
            bar.lowCoinsText = Tmp(go.transform, "LowCoins");
            bar.rankIcon = Ui("RankIcon", go.transform).AddComponent<Image>();
            go.SetActive(true);
            Frames(1);

            Assert.Equal("BIA", bar.playerNameText.text);
            Assert.Equal($"{12500:N0} CREDITS", bar.creditsText.text);
            Assert.Equal($"{0:N0} LOW-COINS", bar.lowCoinsText.text);
            Assert.True(UiInput.Click(bar.playerNameText.gameObject));
            Assert.True(profile.Window.activeSelf);
            Assert.True(UiInput.Click(bar.rankIcon.gameObject));
            Assert.False(profile.Window.activeSelf);
        }
    }
}
