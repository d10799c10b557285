using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using StandIn;
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Xunit;
using ZENDAVO.Addon.News;
using ZENDAVO.Internal;
using ZENDAVO.ULogin;

namespace Game.Tests.News
{
    public class NewsTests : EngineTest
    {
        public NewsTests() { StartBackend(); Boot("MainMenu"); }

        NewsStore Store => Backend.Services.GetRequiredService<NewsStore>();

        static string Day(int days) { return DateTime.UtcNow.AddDays(days).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture); }

        /// <summary>The header of a PNG of that size (all the texture stand-in reads).</summary>
        static byte[] Png(int w, int h)
        {
            var b = new byte[33];
            new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 13, 0x49, 0x48, 0x44, 0x52 }.CopyTo(b, 0);
            b[19] = (byte)w; b[23] = (byte)h;
            return b;
        }

        static ULoginResult Send(WWWForm form)
        {
            ULoginResult result = null;
            IEnumerator Run()
            {
                using (var www = UnityWebRequest.Post(bl_LoginProDataBase.GetAPIEndpoint("bl_News.php"), form))
                {
                    yield return www.SendWebRequest();
                    result = new ULoginResult(www);
                }
            }
            RunCoroutine(Run());
            return result;
        }

        /// <summary>Creates a post on the backend with the fields the admin creator sends.</summary>
        static ULoginResult Create(string title, int days = 0, int action = 0, string data = "", string image = "", byte[] upload = null, string token = null)
        {
            var form = new WWWForm();
            form.AddField("type", 1);
            form.AddField("hash", token ?? bl_LoginProDataBase.GetAPIToken());
            new NewCreateRequest { title = title, short_body = title + " body", end_date = days.ToString(), action_id = action, action_data = data, image_url = image }.AddFields(ref form);
            if (upload != null) form.AddBinaryData("newImg", upload, image, "image/png");
            return Send(form);
        }

        static GameObject Node(string name, Transform parent, bool active = true)
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent, false);
            go.SetActive(active);
            return go;
        }

        static T Add<T>(string name, Transform parent) where T : Component { return Node(name, parent).AddComponent<T>(); }

        static TMP_InputField Input(string name, Transform parent, UnityEngine.Events.UnityAction<string> onChange = null)
        {
            var field = Add<TMP_InputField>(name, parent);
            if (onChange != null) UnityEventTools.AddPersistentListener(field.onValueChanged, onChange);
            return field;
        }

        static Button Btn(string name, Transform parent, UnityEngine.Events.UnityAction onClick)
        {
            var button = Add<Button>(name, parent);
            UnityEventTools.AddPersistentListener(button.onClick, onClick);
            return button;
        }

        static void Until(Func<bool> done, int frames = 4000) { Assert.True(EngineLoop.RunUntil(done, frames, 2)); }

        // ---- the lobby banner, as the lobby canvas holds it ----

        class Banner
        {
            public GameObject Canvas, Content, Pages;
            public bl_NewsDisplayer Displayer;
            public TextMeshProUGUI Title, Body;
            public RawImage Image;
            public Image Progress;
            public GameObject[] Dots => Pages.transform.Cast<Transform>().Select(t => t.gameObject).Where(g => g.activeSelf).ToArray();
            public bool Selected(int i) => Dots[i].transform.Find("Selected").gameObject.activeSelf;
        }

        static Banner BuildBanner(Action<Transform> more = null)
        {
            var b = new Banner { Canvas = Node("Canvas", null, false) };
            b.Canvas.AddComponent<Canvas>();
            var news = Node("News", b.Canvas.transform);
            var fade = news.AddComponent<bl_NewsFadeTransition>();
            Set(fade, "canvasGroup", news.AddComponent<CanvasGroup>());
            var render = news.AddComponent<bl_NewsRender>();
            b.Content = Node("Content", news.transform);
            Btn("Click", b.Content.transform, render.OnClick);
            b.Title = Add<TextMeshProUGUI>("Title", b.Content.transform);
            b.Body = Add<TextMeshProUGUI>("Body", b.Content.transform);
            b.Image = Add<RawImage>("Image", b.Content.transform);
            b.Progress = Add<Image>("Progress", b.Content.transform);
            Set(render, "content", b.Content); Set(render, "titleText", b.Title); Set(render, "shortText", b.Body);
            Set(render, "image", b.Image); Set(render, "progressImg", b.Progress);
            b.Pages = Node("Pages", news.transform);
            var pagination = b.Pages.AddComponent<bl_NewsPagination>();
            var dot = Add<bl_PageBinding>("Dot", b.Pages.transform);
            Set(dot, "selectedMark", Node("Selected", dot.transform));
            pagination.listHandler = new UIListHandler { Prefab = dot.gameObject, Panel = b.Pages.transform };
            b.Displayer = news.AddComponent<bl_NewsDisplayer>();
            Set(b.Displayer, "newsRender", render); Set(b.Displayer, "transition", fade); Set(b.Displayer, "pagination", pagination);
            more?.Invoke(b.Canvas.transform);
            b.Canvas.SetActive(true);
            return b;
        }

        [Fact]
        public void BannerShowsEachPostInTurnWithItsImageProgressAndDot()
        {
            string img = "first_" + Guid.NewGuid().ToString("N") + ".png";
            Create("First", 0, image: img, upload: Png(4, 3));
            Create("Second", 2);
            var b = BuildBanner();
            Until(() => b.Title.text == "First" && b.Image.texture != null);
            Assert.Equal("First body", b.Body.text);
            Assert.Equal(4, b.Image.texture.width);
            Assert.Equal(Color.white, b.Image.color);
            Assert.Equal(2, b.Dots.Length);
            Assert.True(b.Selected(0) && !b.Selected(1));
            Frames(150);
            Assert.InRange(b.Progress.fillAmount, 0.3f, 0.7f);
            Until(() => b.Title.text == "Second", 400);
            Assert.True(b.Progress.fillAmount < 0.1f);
            Assert.True(b.Selected(1) && !b.Selected(0));
            Until(() => b.Title.text == "First", 400);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void ClickingAPageDotShowsThatPost()
        {
            Create("One"); Create("Two"); Create("Three");
            var b = BuildBanner();
            Until(() => b.Title.text == "One" && b.Dots.Length == 3);
            Frames(100);
            Assert.True(UiInput.Click(b.Dots[2]));
            Until(() => b.Title.text == "Three", 60);
            Assert.True(b.Selected(2) && !b.Selected(0));
            Assert.True(b.Progress.fillAmount < 0.1f);
        }

        [Fact]
        public void ClickingTheBannerOpensTheLinkRaisesTheEventOrShowsTheMessage()
        {
            Create("Link", action: 1, data: "https://example.com/season");
            Create("Event", action: 2, data: "giveaway");
            Create("Message", action: 3, data: "Double XP all weekend.");
            GameObject viewerContent = null;
            TextMeshProUGUI viewerTitle = null, viewerBody = null;
            var b = BuildBanner(canvas =>
            {
                var panel = Node("Panel", canvas);
                var viewer = Add<bl_NewsMessageViewer>("Viewer", panel.transform);
                viewerContent = Node("Content", viewer.transform, false);
                viewerTitle = Add<TextMeshProUGUI>("Title", viewerContent.transform);
                viewerBody = Add<TextMeshProUGUI>("Body", viewerContent.transform);
                Set(viewer, "content", viewerContent); Set(viewer, "titleText", viewerTitle); Set(viewer, "bodyText", viewerBody);
                Node("Loading", canvas);
            });
            string raised = null;
            Action<string> listener = e => raised = e;
            bl_GameNews.onNewsEvent += listener;
            try
            {
                var click = b.Content.transform.Find("Click").gameObject;
                Until(() => b.Title.text == "Link");
                UiInput.Click(click);
                Assert.Contains("https://example.com/season", EngineLoop.OpenedUrls);
                UiInput.Click(b.Dots[1]);
                Until(() => b.Title.text == "Event", 60);
                UiInput.Click(click);
                Assert.Equal("giveaway", raised);
                UiInput.Click(b.Dots[2]);
                Until(() => b.Title.text == "Message", 60);
                UiInput.Click(click);
                Assert.True(viewerContent.activeInHierarchy);
                Assert.Equal(("Message", "Double XP all weekend."), (viewerTitle.text, viewerBody.text));
                var viewerT = viewerContent.transform.parent;
                Assert.Same(b.Canvas.transform, viewerT.parent);
                Assert.Equal(b.Canvas.transform.childCount - 2, viewerT.GetSiblingIndex());
            }
            finally { bl_GameNews.onNewsEvent -= listener; }
        }

        [Fact]
        public void OpenHostEventOpensTheLobbyHostWindow()
        {
            Create("Host a match", action: 2, data: "openhost");
            var lobby = Add<bl_LobbyUI>("Lobby", null);
            var home = Node("Home", lobby.transform);
            var host = Node("Host", lobby.transform, false);
            lobby.windows.Add(new bl_LobbyUI.WindowUI { Name = "home", UIRoot = home });
            lobby.windows.Add(new bl_LobbyUI.WindowUI { Name = "host", UIRoot = host });
            var b = BuildBanner();
            Until(() => b.Title.text == "Host a match");
            UiInput.Click(b.Content.transform.Find("Click").gameObject);
            Assert.True(host.activeSelf);
            Assert.False(home.activeSelf);
        }

        // ---- the admin panel ----

        class Admin
        {
            public GameObject Home, News, List, Creator, Rows, Confirm, Loading;
            public Button OpenNews, CreatorTab, Create, Yes, No;
            public TMP_InputField Title, Body, Url, Days, Link;
            public TextMeshProUGUI LocalUrl, Preview, ConfirmText;
            public TMP_Dropdown Action;
            public bl_AdminNewListBinding[] RowsShown => Rows.GetComponentsInChildren<bl_AdminNewListBinding>().ToArray();
            public string[] Titles => RowsShown.Select(r => r.transform.Find("Title").GetComponent<TextMeshProUGUI>().text).ToArray();
            public bl_AdminNewListBinding Row(string title) => RowsShown.First(r => r.transform.Find("Title").GetComponent<TextMeshProUGUI>().text == title);
        }

        static Admin BuildAdmin()
        {
            var a = new Admin();
            var root = Node("Admin", null, false);
            root.AddComponent<Canvas>();
            var manager = root.AddComponent<bl_AdminWindowManager>();
            a.Home = Node("Home", root.transform);
            a.News = Node("News", root.transform, false);
            manager.windows.Add(new bl_AdminWindowManager.AdminWindow { Name = "home", Window = a.Home });
            manager.windows.Add(new bl_AdminWindowManager.AdminWindow { Name = "news", Window = a.News });
            a.OpenNews = Btn("OpenNews", a.Home.transform, Add<bl_AdminNewsOpenButton>("OpenNewsHandler", a.Home.transform).AdminPanelClick);

            var news = a.News.AddComponent<bl_AdminNewsManager>();
            a.List = Node("List", a.News.transform, false);
            a.Creator = Node("Creator", a.News.transform, false);
            var listTab = Btn("ListTab", a.News.transform, () => news.OpenWindow("list"));
            a.CreatorTab = Btn("CreatorTab", a.News.transform, () => news.OpenWindow("creator"));
            news.windows = new System.Collections.Generic.List<bl_AdminNewsManager.MenuWindow>
            {
                new bl_AdminNewsManager.MenuWindow { Name = "list", Window = a.List, OpenButton = listTab },
                new bl_AdminNewsManager.MenuWindow { Name = "creator", Window = a.Creator, OpenButton = a.CreatorTab },
            };

            var list = a.List.AddComponent<bl_AdminNewsList>();
            a.Rows = Node("Rows", a.List.transform);
            var row = Add<bl_AdminNewListBinding>("Row", a.Rows.transform);
            Set(row, "bannerImg", Add<RawImage>("Banner", row.transform));
            foreach (var (field, name) in new[] { ("titleText", "Title"), ("shortBodyText", "Body"), ("endDateText", "End") })
                Set(row, field, Add<TextMeshProUGUI>(name, row.transform));
            Set(row, "imgLoading", Node("Loading", row.transform));
            Set(list, "listHandler", new UIListHandler { Prefab = row.gameObject, Panel = a.Rows.transform });

            var c = a.Creator.transform;
            var creator = a.Creator.AddComponent<bl_AdminNewsCreator>();
            a.Title = Input("Title", c);
            a.Body = Input("Body", c);
            var image = Add<bl_NewsImageCreator>("Image", c);
            a.Url = Input("Url", image.transform, image.ValidateUrlInput);
            a.LocalUrl = Add<TextMeshProUGUI>("Local", image.transform);
            Set(image, "urlInput", a.Url); Set(image, "localUrlText", a.LocalUrl); Set(image, "selectButton", Btn("Select", image.transform, image.SelectLocalImage));
            var date = Add<bl_AdminNewDatePick>("Date", c);
            a.Days = date.daysInput = Input("Days", date.transform, date.OnPickChange);
            a.Preview = date.datePreviewText = Add<TextMeshProUGUI>("Preview", date.transform);
            var action = Add<bl_AdminNewsActionCreator>("Action", c);
            a.Action = Add<TMP_Dropdown>("Dropdown", action.transform);
            foreach (var o in new[] { "None", "Link", "Event", "Message" }) a.Action.options.Add(new TMP_Dropdown.OptionData(o));
            UnityEventTools.AddPersistentListener(a.Action.onValueChanged, action.OnActionChange);
            a.Link = Input("Link", action.transform);
            Set(action, "actionDropdown", a.Action);
            Set(action, "optionsObjects", new[] { null, a.Link, Input("Event", action.transform), Input("Message", action.transform) });
            a.Create = Btn("Create", c, creator.CreateNew);
            Add<TextMeshProUGUI>("Label", a.Create.transform).text = "CREATE NEW";
            var creating = Node("Creating", c, false);
            Set(creator, "titleInput", a.Title); Set(creator, "bodyInput", a.Body); Set(creator, "imageSelector", image);
            Set(creator, "dateSelector", date); Set(creator, "actionSelector", action); Set(creator, "createButton", a.Create); Set(creator, "loadingUI", creating);

            a.Loading = Node("Loading", root.transform, false);
            a.Confirm = Node("Confirm", root.transform, false);
            a.ConfirmText = Add<TextMeshProUGUI>("Text", a.Confirm.transform);
            a.Yes = Add<Button>("Yes", a.Confirm.transform);
            a.No = Add<Button>("No", a.Confirm.transform);
            Set(manager, "loadingUI", a.Loading); Set(manager, "confirmationWindow", a.Confirm); Set(manager, "confirmationText", a.ConfirmText);
            Set(manager, "confirmButton", a.Yes); Set(manager, "cancelButton", a.No);
            root.SetActive(true);
            return a;
        }

        static void BackOnList(Admin a) { Until(() => a.List.activeSelf && !a.Loading.activeSelf); }

        static void OpenNewsList(Admin a)
        {
            Assert.True(UiInput.Click(a.OpenNews.gameObject));
            Assert.True(a.News.activeSelf && !a.Home.activeSelf && a.List.activeSelf && !a.Creator.activeSelf);
            Until(() => !a.Loading.activeSelf);
        }

        [Fact]
        public void AdminCreatesAPostWithAnUploadedImageAndTheBannerThenShowsIt()
        {
            var a = BuildAdmin();
            OpenNewsList(a);
            Assert.Empty(a.RowsShown);
            Assert.True(UiInput.Click(a.CreatorTab.gameObject));
            Assert.True(a.Creator.activeSelf && !a.List.activeSelf && !a.CreatorTab.interactable);
            Frames(2);
            UiInput.Type(a.Title.gameObject, "Season 2");
            UiInput.Type(a.Body.gameObject, "New maps");
            UiInput.Type(a.Days.gameObject, "3");
            Assert.Equal("EXPIRATION DATE: <b>" + DateTime.UtcNow.AddDays(3).ToString("MM/dd/yyyy", CultureInfo.InvariantCulture) + "</b>", a.Preview.text);
            a.Action.value = 1;
            Assert.True(a.Link.gameObject.activeSelf);
            UiInput.Type(a.Link.gameObject, "https://example.com/s2");
            string file = Path.Combine(DataDir, "season.png");
            File.WriteAllBytes(file, Png(8, 5));
            a.LocalUrl.text = file; // what the editor's file picker leaves there
            Assert.True(UiInput.Click(a.Create.gameObject));
            Assert.False(a.Create.interactable);
            Until(() => a.List.activeSelf && a.RowsShown.Length == 1);
            Assert.Contains("New post created.", EngineLoop.Log);

            var post = Store.Current(DateTime.UtcNow.Date, 10).Single();
            Assert.Equal(("Season 2", "New maps", 1, "https://example.com/s2", Day(3)), (post.Title, post.ShortBody, post.ActionID, post.ActionData, post.EndDate));
            Assert.Matches(@"^season_[A-Za-z0-9]{7}\.png$", post.ImgUrl);
            var row = a.RowsShown[0];
            Until(() => !row.transform.Find("Loading").gameObject.activeSelf);
            Assert.Equal(8, row.transform.Find("Banner").GetComponent<RawImage>().texture.width);
            Assert.Equal(Day(3), row.transform.Find("End").GetComponent<TextMeshProUGUI>().text);

            var b = BuildBanner();
            Until(() => b.Title.text == "Season 2" && b.Image.texture != null);
            Assert.Equal(8, b.Image.texture.width);
        }

        [Fact]
        public void AdminListShowsTenPostsEditsOneAndDeletesAfterConfirmation()
        {
            for (int i = 1; i <= 11; i++) Create("P" + i, 5, action: 3, data: "text " + i);
            var a = BuildAdmin();
            OpenNewsList(a);
            Until(() => a.RowsShown.Length == 10);
            Assert.Equal(Enumerable.Range(2, 10).Select(i => "P" + i), a.Titles);

            a.Row("P7").Edit();
            Assert.True(a.Creator.activeSelf);
            Assert.Equal(("P7", "P7 body", 3, "SAVE EDIT"), (a.Title.text, a.Body.text, a.Action.value, a.Create.GetComponentInChildren<TextMeshProUGUI>().text));
            UiInput.Type(a.Title.gameObject, "P7 edited");
            UiInput.Click(a.Create.gameObject);
            Until(() => a.List.activeSelf && a.Titles.Contains("P7 edited"));
            Assert.Contains("Post edited.", EngineLoop.Log);
            Assert.Equal(("P7 edited", "text 7"), (Store.Find(7).Title, Store.Find(7).ActionData));
            Assert.Equal("CREATE NEW", a.Create.GetComponentInChildren<TextMeshProUGUI>(true).text);

            a.Row("P3").Delete();
            Assert.True(a.Confirm.activeSelf);
            Assert.Equal("Are you sure to delete this post?", a.ConfirmText.text);
            UiInput.Click(a.No.gameObject);
            Assert.False(a.Confirm.activeSelf);
            Assert.NotNull(Store.Find(3));
            a.Row("P3").Delete();
            UiInput.Click(a.Yes.gameObject);
            Until(() => a.Titles.Contains("P1"));
            Assert.Null(Store.Find(3));
            Assert.DoesNotContain("P3", a.Titles);
            Assert.Equal(10, a.RowsShown.Length);
        }

        // ---- rules ----

        class Runner : MonoBehaviour { }

        static ULoginResult Fetch(int max)
        {
            ULoginResult result = null;
            var runner = new GameObject("Fetch").AddComponent<Runner>();
            bl_GameNews.FetchNews(runner, max, r => result = r);
            Until(() => result != null);
            return result;
        }

        [Fact]
        public void ListLeavesOutExpiredPostsKeepsNeverAndNeedsTheToken()
        {
            Create("Old", 1);
            Create("Never", 0);
            Create("Soon", 1);
            Assert.Equal(401, Create("Intruder", 1, token: "wrong").HTTPCode);
            Store.Find(1).EndDate = Day(-1);
            var list = Fetch(5).FromJson<NewsListModel>(ULoginResult.JsonConversion.AddRoot, "list");
            Assert.Equal(new[] { "Never", "Soon" }, list.list.Select(n => n.title));
            Assert.Equal(new[] { "0", Day(1) }, list.list.Select(n => n.end_date));
            Assert.Equal("Soon", Fetch(1).FromJson<NewsListModel>(ULoginResult.JsonConversion.AddRoot, "list").list.Single().title);
            Store.Remove(2); Store.Remove(3);
            var none = Fetch(5);
            Assert.Equal(204, none.HTTPCode);
            Assert.False(none.isError);
        }

        [Fact]
        public void NoPostsHidesTheBannerAndDeletingTheLastPostEmptiesTheAdminList()
        {
            var b = BuildBanner();
            Until(() => !b.Content.activeSelf);
            Assert.Contains("No game news available.", EngineLoop.Log);

            Create("Only");
            var a = BuildAdmin();
            OpenNewsList(a);
            Until(() => a.RowsShown.Length == 1);
            a.RowsShown[0].Delete();
            UiInput.Click(a.Yes.gameObject);
            Until(() => a.RowsShown.Length == 0 && !a.Loading.activeSelf);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void AdminRowsSharingOneImageBothLoadIt()
        {
            string img = "shared_" + Guid.NewGuid().ToString("N") + ".png";
            Create("A", image: img, upload: Png(6, 2));
            Create("B", image: img);
            var a = BuildAdmin();
            OpenNewsList(a);
            Until(() => a.RowsShown.Length == 2 && a.RowsShown.All(r => !r.transform.Find("Loading").gameObject.activeSelf));
            Assert.All(a.RowsShown, r => Assert.Equal(6, r.transform.Find("Banner").GetComponent<RawImage>().texture.width));
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void EditingKeepsTheDayCountAndNeverStaysNever()
        {
            Create("Twelve", 12);
            Create("Forever", 0);
            var a = BuildAdmin();
            OpenNewsList(a);
            Until(() => a.RowsShown.Length == 2);
            Assert.Equal("Never", a.Row("Forever").transform.Find("End").GetComponent<TextMeshProUGUI>().text);

            a.Row("Twelve").Edit(); // the first edit of the session: the creator window has never been open
            Assert.Equal("12", a.Days.text);
            UiInput.Click(a.Create.gameObject);
            BackOnList(a);
            Assert.Equal(Day(12), Store.Find(1).EndDate);

            a.Row("Forever").Edit();
            Assert.Equal(("0", "EXPIRATION DATE: <b>unlimited</b>"), (a.Days.text, a.Preview.text));
            UiInput.Click(a.Create.gameObject);
            BackOnList(a);
            Assert.Equal("0", Store.Find(2).EndDate);
        }
    }
}
