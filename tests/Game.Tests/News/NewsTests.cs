/*
 * Exercises the news add-on end to end against the backend started by the constructor. Posts are
 * created by sending the admin creator's form to the news endpoint. The lobby banner and admin
 * panel prefabs are then loaded and driven by clicks and typing. NewsStore is read directly from
 * the backend's services to check what edits and deletes stored. Banner and Admin collect the
 * prefab children the tests inspect, found by hierarchy path. Most steps wait with Until for
 * downloads, reloads and rotations instead of a fixed frame count.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Xunit;
using ZENDAVO.Addon.News;
using ZENDAVO.ULogin;

namespace Game.Tests.News
{
    public class NewsTests : EngineTest
    {
        public NewsTests() { StartBackend(); Boot("MainMenu"); }

        NewsStore Store => Backend.Services.GetRequiredService<NewsStore>();

        /// <summary>
        /// Stored end dates are compared as UTC yyyy-MM-dd strings. For example, Day(3) is the UTC
        /// date three days from now.
        /// </summary>
        static string Day(int days) { return DateTime.UtcNow.AddDays(days).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture); }

        /// <summary>The header of a PNG of that size (all the texture stand-in reads).</summary>
        static byte[] Png(int w, int h)
        {
            // Only the first 24 bytes carry data. The width goes into byte 19 and the height into
            // byte 23, each cast to a single byte, so sizes above 255 would wrap.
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
                // The result is built from the request inside the using block, before the request
                // is disposed.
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
        static ULoginResult Create(string title, int days = 0, int action = 0, string data = "", string image = "", byte[] upload = null)
        {
            var form = new WWWForm();
            form.AddField("type", 1);
            form.AddField("hash", bl_LoginProDataBase.GetAPIToken());
            // end_date is sent as a day count in text. A count such as 3 is stored as the date
            // three days on, while 0 stays 0, as the admin tests show.
            new NewCreateRequest { title = title, short_body = title + " body", end_date = days.ToString(), action_id = action, action_data = data, image_url = image }.AddFields(ref form);
            // The upload goes under the image's file name. A later post naming the same file
            // without an upload reuses it, as the shared-image test shows.
            if (upload != null) form.AddBinaryData("newImg", upload, image, "image/png");
            return Send(form);
        }

        static Transform Load(string prefab) { return UnityEngine.Object.Instantiate(Resources.Load<GameObject>(prefab)).transform; }

        // ---- the lobby banner (Resources/News/NewsBanner, in the lobby's room list) ----

        class Banner
        {
            public GameObject Canvas, Root, Content, Pages;
            public TextMeshProUGUI Title, Body;
            public RawImage Image;
            public Image Progress;
            /// <summary>
            /// Only active dots count, so Dots.Length equals the number of posts in the rotation.
            /// </summary>
            public GameObject[] Dots => Pages.transform.Cast<Transform>().Select(t => t.gameObject).Where(g => g.activeSelf).ToArray();
            /// <summary>
            /// A dot counts as selected when its Selected child is active.
            /// </summary>
            public bool Selected(int i) => Dots[i].transform.Find("Selected").gameObject.activeSelf;
        }

        static Banner ShowBanner()
        {
            var lobby = Load("Lobby/Lobby");
            var r = lobby.Find("Windows/Room List/NewsBanner");
            T C<T>(string path) => r.Find(path).GetComponent<T>();
            // Canvas is the instantiated lobby root; the message viewer is later checked to be
            // moved directly under it.
            return new Banner
            {
                Canvas = lobby.gameObject, Root = r.gameObject, Content = r.Find("News/Content").gameObject, Pages = r.Find("News/Pages").gameObject,
                Title = C<TextMeshProUGUI>("News/Content/Title"), Body = C<TextMeshProUGUI>("News/Content/Body"),
                Image = C<RawImage>("News/Content/Image"), Progress = C<Image>("News/Content/Progress"),
            };
        }

        [Fact]
        public void BannerShowsEachPostInTurnWithItsImageProgressAndDot()
        {
            string img = "first_" + Guid.NewGuid().ToString("N") + ".png";
            Create("First", 0, image: img, upload: Png(4, 3));
            Create("Second", 2);
            var b = ShowBanner();
            // The wait covers both title and image, because the image loads after the text is
            // shown.
            Until(() => b.Title.text == "First" && b.Image.texture != null);
            Assert.Equal("First body", b.Body.text);
            Assert.Equal(4, b.Image.texture.width);
            // A loaded image is shown with a white tint, so it is not dimmed.
            Assert.Equal(Color.white, b.Image.color);
            Assert.Equal(2, b.Dots.Length);
            Assert.True(b.Selected(0) && !b.Selected(1));
            // After 150 frames the first post's progress bar is partway, between 0.3 and 0.7. It
            // restarts near zero when the next post shows, and the rotation wraps back to the
            // first post.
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
            var b = ShowBanner();
            Until(() => b.Title.text == "One" && b.Dots.Length == 3);
            Frames(100);
            // Clicking the third dot jumps there well before the first post's time is up and
            // restarts the progress bar.
            Assert.True(UiInput.Click(b.Dots[2]));
            Until(() => b.Title.text == "Three", 60);
            Assert.True(b.Selected(2) && !b.Selected(0));
            Assert.True(b.Progress.fillAmount < 0.1f);
        }

        [Fact]
        public void ClickingTheBannerOpensTheLinkRaisesTheEventOrShowsTheMessage()
        {
            // The action ids at work here are: 1 opens the data as a URL, 2 raises onNewsEvent
            // with the data, and 3 shows the title and data in the viewer.
            Create("Link", action: 1, data: "https://example.com/season");
            Create("Event", action: 2, data: "giveaway");
            Create("Message", action: 3, data: "Double XP all weekend.");
            var b = ShowBanner();
            var viewerContent = b.Root.transform.Find("Viewer/Content").gameObject;
            var viewerTitle = viewerContent.transform.Find("Title").GetComponent<TextMeshProUGUI>();
            var viewerBody = viewerContent.transform.Find("Body").GetComponent<TextMeshProUGUI>();
            string raised = null;
            Action<string> listener = e => raised = e;
            bl_GameNews.onNewsEvent += listener;
            try
            {
                var click = b.Content.transform.Find("Click").gameObject;
                // The same Click object serves every post; what it does follows the post currently
                // shown.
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
                // The viewer is moved under the lobby root as its second-to-last child, so exactly
                // one sibling is drawn above it.
                var viewerT = viewerContent.transform.parent;
                Assert.Same(b.Canvas.transform, viewerT.parent);
                Assert.Equal(b.Canvas.transform.childCount - 2, viewerT.GetSiblingIndex());
            }
            finally { bl_GameNews.onNewsEvent -= listener; }
        }

        [Fact]
        public void OpenHostEventOpensTheLobbyHostWindow()
        {
            // The openhost event is handled by the lobby itself, which opens the host window and
            // closes the room list.
            Create("Host a match", action: 2, data: "openhost");
            var b = ShowBanner();
            Until(() => b.Title.text == "Host a match");
            UiInput.Click(b.Content.transform.Find("Click").gameObject);
            Assert.True(b.Canvas.transform.Find("Windows/Host").gameObject.activeSelf);
            Assert.False(b.Canvas.transform.Find("Windows/Room List").gameObject.activeSelf);
        }

        // ---- the admin panel (Resources/News/NewsAdmin) ----

        class Admin
        {
            public GameObject Home, News, List, Creator, Rows, Confirm, Loading;
            public Button OpenNews, CreatorTab, Create, Yes, No;
            public TMP_InputField Title, Body, Days, Link;
            public TextMeshProUGUI LocalUrl, Preview, ConfirmText;
            public TMP_Dropdown Action;
            /// <summary>
            /// Rows are read afresh on each access, so they reflect the list after every reload.
            /// Row throws if no row has that title.
            /// </summary>
            public bl_AdminNewListBinding[] RowsShown => Rows.GetComponentsInChildren<bl_AdminNewListBinding>().ToArray();
            public string[] Titles => RowsShown.Select(r => r.transform.Find("Title").GetComponent<TextMeshProUGUI>().text).ToArray();
            public bl_AdminNewListBinding Row(string title) => RowsShown.First(r => r.transform.Find("Title").GetComponent<TextMeshProUGUI>().text == title);
            public void Click(bl_AdminNewListBinding row, string button) => Assert.True(UiInput.Click(row.transform.Find(button).gameObject));
        }

        static Admin ShowAdmin()
        {
            var r = Load("News/NewsAdmin");
            T C<T>(string path) => r.Find(path).GetComponent<T>();
            GameObject G(string path) => r.Find(path).gameObject;
            return new Admin
            {
                Home = G("Home"), News = G("News"), List = G("News/List"), Creator = G("News/Creator"), Rows = G("News/List/Rows"), Confirm = G("Confirm"), Loading = G("Loading"),
                OpenNews = C<Button>("Home/OpenNews"), CreatorTab = C<Button>("News/CreatorTab"), Create = C<Button>("News/Creator/Create"), Yes = C<Button>("Confirm/Yes"), No = C<Button>("Confirm/No"),
                Title = C<TMP_InputField>("News/Creator/Title"), Body = C<TMP_InputField>("News/Creator/Body"), Days = C<TMP_InputField>("News/Creator/Date/Days"),
                Link = C<TMP_InputField>("News/Creator/Action/Link"), LocalUrl = C<TextMeshProUGUI>("News/Creator/Image/Local"),
                Preview = C<TextMeshProUGUI>("News/Creator/Date/Preview"), ConfirmText = C<TextMeshProUGUI>("Confirm/Text"), Action = C<TMP_Dropdown>("News/Creator/Action/Dropdown"),
            };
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
            var a = ShowAdmin();
            OpenNewsList(a);
            Assert.Empty(a.RowsShown);
            Assert.True(UiInput.Click(a.CreatorTab.gameObject));
            // While the creator is open, its own tab button is not interactable.
            Assert.True(a.Creator.activeSelf && !a.List.activeSelf && !a.CreatorTab.interactable);
            Frames(2);
            UiInput.Type(a.Title.gameObject, "Season 2");
            UiInput.Type(a.Body.gameObject, "New maps");
            UiInput.Type(a.Days.gameObject, "3");
            // Typing a day count updates the preview with the UTC date that many days on, in
            // MM/dd/yyyy form.
            Assert.Equal("EXPIRATION DATE: <b>" + DateTime.UtcNow.AddDays(3).ToString("MM/dd/yyyy", CultureInfo.InvariantCulture) + "</b>", a.Preview.text);
            UiInput.Click(a.Action.gameObject);
            // The second dropdown entry is action 1, which reveals the Link field; the stored
            // ActionID confirms this.
            UiInput.Click(a.Action.transform.Find("Dropdown List").GetChild(1).gameObject);
            Assert.True(a.Link.gameObject.activeSelf);
            UiInput.Type(a.Link.gameObject, "https://example.com/s2");
            string file = Path.Combine(DataDir, "season.png");
            File.WriteAllBytes(file, Png(8, 5));
            a.LocalUrl.text = file; // what the editor's file picker leaves there
            Assert.True(UiInput.Click(a.Create.gameObject));
            // The Create button stays disabled while the request is in flight.
            Assert.False(a.Create.interactable);
            Until(() => a.List.activeSelf && a.RowsShown.Length == 1);
            Assert.Contains("New post created.", EngineLoop.Log);

            var post = Store.Current(DateTime.UtcNow.Date, 10).Single();
            Assert.Equal(("Season 2", "New maps", 1, "https://example.com/s2", Day(3)), (post.Title, post.ShortBody, post.ActionID, post.ActionData, post.EndDate));
            // The stored image name is the uploaded file's name with an underscore and seven
            // letters or digits added before .png.
            Assert.Matches(@"^season_[A-Za-z0-9]{7}\.png$", post.ImgUrl);
            var row = a.RowsShown[0];
            Until(() => !row.transform.Find("Loading").gameObject.activeSelf);
            Assert.Equal(8, row.transform.Find("Banner").GetComponent<RawImage>().texture.width);
            Assert.Equal(Day(3), row.transform.Find("End").GetComponent<TextMeshProUGUI>().text);

            var b = ShowBanner();
            Until(() => b.Title.text == "Season 2" && b.Image.texture != null);
            Assert.Equal(8, b.Image.texture.width);
        }

        [Fact]
        public void AdminListShowsTenPostsEditsOneAndDeletesAfterConfirmation()
        {
            // Eleven posts are created, each lasting five days. The list shows ten of them, P2 to
            // P11 in order, so the first one created is left out until a delete makes room.
            for (int i = 1; i <= 11; i++) Create("P" + i, 5, action: 3, data: "text " + i);
            var a = ShowAdmin();
            OpenNewsList(a);
            Until(() => a.RowsShown.Length == 10);
            Assert.Equal(Enumerable.Range(2, 10).Select(i => "P" + i), a.Titles);

            a.Click(a.Row("P7"), "Edit");
            Assert.True(a.Creator.activeSelf);
            // Edit fills the creator from the row and relabels its button SAVE EDIT. After saving,
            // the button reads CREATE NEW again.
            Assert.Equal(("P7", "P7 body", 3, "SAVE EDIT"), (a.Title.text, a.Body.text, a.Action.value, a.Create.GetComponentInChildren<TextMeshProUGUI>().text));
            UiInput.Type(a.Title.gameObject, "P7 edited");
            UiInput.Click(a.Create.gameObject);
            Until(() => a.List.activeSelf && a.Titles.Contains("P7 edited"));
            Assert.Contains("Post edited.", EngineLoop.Log);
            // The store ids follow creation order from 1, so P7 is id 7. Only the title changed,
            // and the action data is kept.
            Assert.Equal(("P7 edited", "text 7"), (Store.Find(7).Title, Store.Find(7).ActionData));
            Assert.Equal("CREATE NEW", a.Create.GetComponentInChildren<TextMeshProUGUI>(true).text);

            a.Click(a.Row("P3"), "Delete");
            Assert.True(a.Confirm.activeSelf);
            Assert.Equal("Are you sure to delete this post?", a.ConfirmText.text);
            // No closes the prompt and keeps the post. Yes deletes it, and the list refills to
            // ten, now including P1.
            UiInput.Click(a.No.gameObject);
            Assert.False(a.Confirm.activeSelf);
            Assert.NotNull(Store.Find(3));
            a.Click(a.Row("P3"), "Delete");
            UiInput.Click(a.Yes.gameObject);
            Until(() => a.Titles.Contains("P1"));
            Assert.Null(Store.Find(3));
            Assert.DoesNotContain("P3", a.Titles);
            Assert.Equal(10, a.RowsShown.Length);
        }

        // ---- rules ----

        [Fact]
        public void NoPostsHidesTheBannerAndDeletingTheLastPostEmptiesTheAdminList()
        {
            var b = ShowBanner();
            // With no posts the banner hides its content and logs a message.
            Until(() => !b.Content.activeSelf);
            Assert.Contains("No game news available.", EngineLoop.Log);

            Create("Only");
            var a = ShowAdmin();
            OpenNewsList(a);
            Until(() => a.RowsShown.Length == 1);
            a.Click(a.RowsShown[0], "Delete");
            UiInput.Click(a.Yes.gameObject);
            // Deleting the only post must leave an empty list, the loading overlay hidden, and no
            // exceptions.
            Until(() => a.RowsShown.Length == 0 && !a.Loading.activeSelf);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void AdminRowsSharingOneImageBothLoadIt()
        {
            string img = "shared_" + Guid.NewGuid().ToString("N") + ".png";
            Create("A", image: img, upload: Png(6, 2));
            // B names A's image without uploading it, so both rows load the same file.
            Create("B", image: img);
            var a = ShowAdmin();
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
            var a = ShowAdmin();
            OpenNewsList(a);
            Until(() => a.RowsShown.Length == 2);
            // A post created with 0 days shows Never as its end.
            Assert.Equal("Never", a.Row("Forever").transform.Find("End").GetComponent<TextMeshProUGUI>().text);

            a.Click(a.Row("Twelve"), "Edit"); // the first edit of the session: the creator window has never been open
            // The creator shows the day count, 12, even though the store holds a date; saving
            // without changes keeps the same end date.
            Assert.Equal("12", a.Days.text);
            UiInput.Click(a.Create.gameObject);
            BackOnList(a);
            Assert.Equal(Day(12), Store.Find(1).EndDate);

            a.Click(a.Row("Forever"), "Edit");
            // Zero days previews as unlimited and is stored as 0 again, not turned into a date.
            Assert.Equal(("0", "EXPIRATION DATE: <b>unlimited</b>"), (a.Days.text, a.Preview.text));
            UiInput.Click(a.Create.gameObject);
            BackOnList(a);
            Assert.Equal("0", Store.Find(2).EndDate);
        }
    }
}
