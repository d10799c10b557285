/*
 * Tests clan emblems, clan purchase and clan tiers against the backend. bl_ClanMarkManager fetches
 * a clan's three mark layers, caches the answer, and applies sprites from Resources or from an
 * image host on the backend; bl_ClanMarkUI builds its own layer images and shows marks by clan ID,
 * clan info or raw values. Clan purchase runs through the lobby's clan screen form and price
 * window. bl_ClanRankManager maps a score to a tier name, icon and progress, and bl_ClanRankUI
 * shows that for the local or displayed clan. The manager's caches are static, so the constructor
 * empties them for every test.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ZENDAVO.Addon.Clan;
using ZENDAVO.Addons.ClanRanks;
using MarkData = ZENDAVO.Addon.Clan.bl_ClanMarkManager.ClanMarkData;

namespace Game.Tests.Clans
{
    public class ClanTests : EngineTest
    {
        public ClanTests()
        {
            // The backend starts before any sign-in or mark fetch in the tests below.
            StartBackend();
            // A new start of the game: the manager's static caches begin empty.
            foreach (var f in new[] { "_spriteCache", "_clanDataCache", "_fetchingClans" })
            {
                // The three static caches are private, so they are reached by reflection and
                // emptied with their own Clear method; a renamed field makes GetField return null
                // and the constructor fail.
                object cache = typeof(bl_ClanMarkManager).GetField(f, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                cache.GetType().GetMethod("Clear").Invoke(cache, null);
            }
        }

        Store Accounts => Backend.Services.GetRequiredService<Store>();
        ClanStore ClanData => Backend.Services.GetRequiredService<ClanStore>();

        /// <summary>Signs in (before the scene loads, as the host does), points the image host at the backend and boots the scene.</summary>
        void Start(string scene, string user = "alice", int credits = 0)
        {
            // Sign-in comes before the scene boots, and the credits are then set on both the
            // backend account and the local user, so both sides start equal.
            Assert.True(HostSignIn.SignIn(user, "secret"));
            Accounts.Find(user).Coins[0] = credits;
            bl_DataBase.Instance.LocalUser.Coins[0] = credits;
            // Mark images are fetched from the backend's image folder: the host path is the
            // backend URL with its /php/ part replaced.
            bl_LoginProDataBase.Instance.ClanMarksHostPath = BackendUrl.Replace("/php/", "/assets/images/clan");
            Boot(scene);
        }

        /// <summary>A clan on the backend, led by a new account.</summary>
        Clan NewClan(int m1, int m2, int m3, int score = 0)
        {
            // The leader's name uses the ID before the increment on the next line, so each new
            // clan gets its own leader account.
            var leader = Accounts.Create("leader" + ClanData.NextID, "pw");
            // Each clan takes the next ID, and its three marks are background, outline and symbol.
            var c = new Clan { ID = ClanData.NextID++, Name = "Lobos", Tag = "LOB", Score = score, Marks = new[] { m1, m2, m3 }, Leader = leader, Created = DateTime.UtcNow };
            c.Members.Add(leader);
            ClanData.ByID[c.ID] = c;
            return c;
        }

        static MarkData Fetch(int clanID)
        {
            MarkData? got = null;
            bl_ClanMarkManager.GetClanMarkData(clanID, d => got = d);
            // The callback may come at once or after a request, so the frame loop runs until it
            // has fired.
            Assert.True(EngineLoop.RunUntil(() => got.HasValue, 4000, 5));
            return got.Value;
        }

        static Image Layer(bl_ClanMarkUI ui, string name) { return ui.transform.Find(name).GetComponent<Image>(); }

        static T Child<T>(Transform parent, string name) where T : Component
        {
            // A bare object with one component, parented without changing its local values; a null
            // parent leaves it at scene root.
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            return go.AddComponent<T>();
        }

        [Fact]
        public void EmblemServiceFetchesMarksAndAppliesLayersFromResourcesOrTheImageHost()
        {
            Start("MainMenu");
            // Booting MainMenu creates the mark manager's object.
            Assert.NotNull(GameObject.Find("[ClanMark Manager]"));
            var c = NewClan(1, 1, 7);
            Assert.Equal(new MarkData(1, 1, 7), Fetch(c.ID));

            var bg = Child<Image>(null, "BG");
            var outline = Child<Image>(null, "Outline");
            var symbol = Child<Image>(null, "Symbol");
            bl_ClanMarkManager.ApplyClanMark(1, 1, 7, bg, outline, symbol);
            Assert.True(EngineLoop.RunUntil(() => bg.sprite != null && outline.sprite != null && symbol.gameObject.activeSelf, 4000, 5));
            // The background is loaded as a 64-pixel-wide texture.
            Assert.Equal(64, bg.sprite.texture.width);
            // Symbol 7 has no image in either source, so the layer is switched on but gets no
            // sprite.
            Assert.Null(symbol.sprite); // SYMBOL_7 is on neither Resources nor the image host

            // A background of 0 means no emblem: the background gets the placeholder sprite and
            // the other two layers are hidden.
            bl_ClanMarkManager.ApplyClanMark(0, 1, 1, bg, outline, symbol);
            Assert.Equal("NoClanEmblem", bg.sprite.name);
            Assert.False(outline.gameObject.activeSelf);
            Assert.False(symbol.gameObject.activeSelf);
        }

        [Fact]
        public void FetchRulesNoClanCachedUnknownAndRefused()
        {
            Start("MainMenu");
            var c = NewClan(1, 2, 3);
            MarkData? sync = null;
            // Clan 0 is answered at once with all-zero marks, with no request.
            bl_ClanMarkManager.GetClanMarkData(0, d => sync = d);
            Assert.Equal(new MarkData(0, 0, 0), sync);

            // Two callers at once share one answer; later ones are served from the cache without asking again.
            var got = new List<MarkData>();
            bl_ClanMarkManager.GetClanMarkData(c.ID, got.Add);
            bl_ClanMarkManager.GetClanMarkData(c.ID, got.Add);
            // Both callbacks receive the answer from one fetch.
            Assert.True(EngineLoop.RunUntil(() => got.Count == 2, 4000, 5));
            Assert.All(got, d => Assert.Equal(new MarkData(1, 2, 3), d));
            // Changing the backend's marks after the fetch does not reach clients, because the
            // cached answer is served at once.
            c.Marks = new[] { 4, 4, 4 };
            sync = null;
            bl_ClanMarkManager.GetClanMarkData(c.ID, d => sync = d);
            Assert.Equal(new MarkData(1, 2, 3), sync);

            // An unknown clan is answered as no mark.
            Assert.Equal(new MarkData(0, 0, 0), Fetch(999));
            // A session that is no longer valid is refused; the refusal is cached as no mark.
            var other = NewClan(5, 5, 5);
            // A new session makes the client's session invalid, so the backend refuses and the
            // refusal is cached as no mark.
            Accounts.NewSession(Accounts.Find("alice"));
            Assert.Equal(new MarkData(0, 0, 0), Fetch(other.ID));
        }

        [Fact]
        public void EmblemWidgetMakesItsLayersAndShowsAClanByIdInfoOrMarks()
        {
            Start("MainMenu");
            var c = NewClan(1, 1, 0);
            var ui = new GameObject("Emblem").AddComponent<bl_ClanMarkUI>();
            // The widget creates its Mark_BG, Mark_Outline and Mark_Symbol images when the
            // component is added.
            Assert.NotNull(Layer(ui, "Mark_BG"));
            // The symbol layer does not block raycasts.
            Assert.False(Layer(ui, "Mark_Symbol").raycastTarget);

            ui.SetClan(c.ID);
            Assert.True(EngineLoop.RunUntil(() => Layer(ui, "Mark_Outline").sprite != null, 4000, 5));
            // Mark (1, 1, 0): a symbol of 0 hides that layer while background and outline show.
            Assert.False(Layer(ui, "Mark_Symbol").gameObject.activeSelf);
            Assert.NotEqual("NoClanEmblem", Layer(ui, "Mark_BG").sprite.name);

            // Clan info is read from its MarkLayer fields without a fetch; a first layer of 0
            // shows the placeholder.
            ui.SetClan(new bl_ClanInfo { ID = 42, MarkLayer01 = 0 });
            Assert.True(EngineLoop.RunUntil(() => Layer(ui, "Mark_BG").sprite.name == "NoClanEmblem", 4000, 5));
            // Layers (1, 0, 1) hide the outline and show the symbol.
            ui.SetClan(new bl_ClanInfo { ID = 43, MarkLayer01 = 1, MarkLayer02 = 0, MarkLayer03 = 1 });
            Assert.True(EngineLoop.RunUntil(() => Layer(ui, "Mark_Symbol").gameObject.activeSelf, 4000, 5));
            Assert.False(Layer(ui, "Mark_Outline").gameObject.activeSelf);
        }

        [Fact]
        public void AStaleFetchDoesNotOverwriteTheEmblemShownSince()
        {
            Start("MainMenu");
            var ui = new GameObject("Emblem").AddComponent<bl_ClanMarkUI>();
            Image outline = Layer(ui, "Mark_Outline");
            // Each pass starts a fetch by ID and then shows something else before it answers: no
            // clan, or an all-zero mark.
            foreach (Action<bl_ClanMarkUI> showSince in new Action<bl_ClanMarkUI>[] { u => u.SetClan((bl_ClanInfo)null), u => u.SetMark(0, 0, 0) })
            {
                var c = NewClan(1, 1, 1);
                ui.SetClan(c.ID);
                showSince(ui);
                // The fetch does answer with a mark, yet the widget must ignore it because it was
                // not the last request.
                Assert.True(Fetch(c.ID).HasMark);
                // RunUntil returns false if the outline is never shown within its bound.
                Assert.False(EngineLoop.RunUntil(() => outline.gameObject.activeSelf, 120, 5));
                Assert.Equal("NoClanEmblem", Layer(ui, "Mark_BG").sprite.name);
            }
        }

        [Fact]
        public void AnEmblemClearedOfItsClanFetchesNoMarkWhenShownAgain()
        {
            Start("MainMenu");
            var ui = new GameObject("Emblem").AddComponent<bl_ClanMarkUI>();
            // With autoFetchByClanID on, the widget fetches its clan again when it is enabled.
            ui.autoFetchByClanID = true;
            var c = NewClan(1, 1, 1);
            ui.SetClan(c.ID);
            Until(() => Layer(ui, "Mark_Outline").gameObject.activeSelf);
            // Clearing the clan must also clear the ID, so enabling again fetches nothing and the
            // placeholder stays.
            ui.SetClan((bl_ClanInfo)null);
            ui.gameObject.SetActive(false);
            ui.gameObject.SetActive(true);
            Assert.False(EngineLoop.RunUntil(() => Layer(ui, "Mark_Outline").gameObject.activeSelf, 120, 5));
            Assert.Equal("NoClanEmblem", Layer(ui, "Mark_BG").sprite.name);
        }

        const string Form = "Windows/Player Clan/Create Clan/", Info = "Windows/Player Clan/MyClan/Player Clan Info/";

        /// <summary>The clan screen (the prefab Lobby/Clans): the creation form and purchase window, the shown clan's emblem, tag and tier.</summary>
        (bl_ClanPurchaseWindow window, GameObject content, bl_ClanMarkUI emblem, bl_ClanRankUI tier) ClanScreen()
        {
            // The name is set so that GameObject.Find can reach the screen by the "Clans/" path in
            // later steps.
            var screen = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Lobby/Clans")).transform;
            screen.name = "Clans";
            return (screen.Find(Form + "Purchase Window").GetComponent<bl_ClanPurchaseWindow>(), screen.Find(Form + "Purchase Window/Content").gameObject,
                screen.Find(Info + "Emblem").GetComponent<bl_ClanMarkUI>(), screen.Find(Info + "Tier").GetComponent<bl_ClanRankUI>());
        }

        /// <summary>Fills the form, opens the purchase window with its button and clicks the price in that coin.</summary>
        static void Buy(bl_ClanPurchaseWindow window, string name, string tag, int coinID)
        {
            // The creation form is a sibling of the purchase window under the same parent.
            var form = window.transform.parent.Find("Creation Form");
            UiInput.Type(form.Find("Name").gameObject, name);
            UiInput.Type(form.Find("Tag").gameObject, tag);
            Assert.True(UiInput.Click(form.Find("Create Button").gameObject));
            // Price buttons are named by coin index, so coin 0 is credits and 1 is low-coins.
            Assert.True(UiInput.Click(window.transform.Find("Content/Prices/Price " + coinID).gameObject));
        }

        [Fact]
        public void ASignedInAccountBuysAClanAndItsEmblemAndTierShow()
        {
            Start("MainMenu", credits: 500);
            var screen = ClanScreen();
            Frames(2);
            // With no clan the tag reads "SEM CLÃ" and the emblem shows the placeholder.
            Assert.Equal("SEM CLÃ", GameObject.Find("Clans/" + Info + "Tag").GetComponent<TextMeshProUGUI>().text);
            Assert.Equal("NoClanEmblem", Layer(screen.emblem, "Mark_BG").sprite.name);

            Buy(screen.window, "Lobos da Serra", "LDS", 0);
            // Choosing a price hides the window's content while the purchase runs.
            Assert.False(screen.content.activeSelf);
            Func<string, string> label = path => screen.content.transform.Find("Prices/" + path + "/Label").GetComponent<TextMeshProUGUI>().text;
            // The labels show the clan price in each coin: 300 credits or 3000 low-coins.
            Assert.Equal("300 Credits", label("Price 0"));
            Assert.Equal("3000 Low-Coins", label("Price 1"));

            var user = bl_DataBase.Instance.LocalUser;
            Assert.True(EngineLoop.RunUntil(() => user.Clan.ID > 0 && Layer(screen.emblem, "Mark_Symbol").sprite != null, 4000, 5));
            // 500 credits minus the 300 price leaves 200, locally and in the backend.
            Assert.Equal(200, user.Coins[0]);
            Assert.Equal(200, Accounts.Find("alice").Coins[0]);
            Assert.Equal("LDS", Accounts.Find("alice").Clan.Tag);
            Assert.Equal("[LDS]", GameObject.Find("Clans/" + Info + "Tag").GetComponent<TextMeshProUGUI>().text);
            // The bought clan becomes the displayed clan, with its tag in brackets and its emblem
            // fetched.
            Assert.Equal(user.Clan, bl_ClanDisplayer.Instance.DisplayingClan);
            Assert.NotEqual("NoClanEmblem", Layer(screen.emblem, "Mark_BG").sprite.name);
            Frames(1);
            // A new clan has score 0, which is the lowest tier, COBRE.
            Assert.Equal("COBRE", screen.tier.rankNameText.text);
            // A 1,000-point match's score sync adds to the clan.
            ZENDAVO.Runtime.Rank.bl_LansaFenRankManager.Instance.SyncMatchScore(user.ID, 1000, 20, 0);
            Until(() => Accounts.Find("alice").Clan.Score == 1000);

            // The next sign-in brings the clan back, at the next tier.
            Restart();
            Assert.True(HostSignIn.SignIn("alice", "secret"));
            // Signing in again returns the clan with its tag and first mark layer from the
            // backend.
            Assert.Equal("LDS", bl_DataBase.Instance.LocalUser.Clan.Tag);
            Assert.Equal(1, bl_DataBase.Instance.LocalUser.Clan.MarkLayer01);
            Boot("MainMenu");
            screen = ClanScreen();
            // At 1000 points the clan's tier moves up to BRONZE.
            Until(() => screen.tier.rankNameText.text == "BRONZE", 1000);
        }

        /// <summary>Signs in a member of a clan with that score.</summary>
        void StartAsMember(string scene, int score)
        {
            var clan = NewClan(1, 1, 1, score);
            var bob = Accounts.Create("bob", "secret");
            clan.Members.Add(bob);
            // The member is linked on both sides, in the clan's member list and through the
            // account's clan and clan ID.
            bob.Clan = clan;
            bob.ClanID = clan.ID;
            Start(scene, "bob");
        }

        [Fact]
        public void TierManagerIsMadeInMenuAndLobbyScenesAndReadsTheLocalClanScore()
        {
            StartAsMember("Splash", 16000);
            // The manager creates itself under this object name in the Splash scene and registers
            // as the single instance.
            var made = GameObject.Find("bl_ClanRankManager_Autonomous").GetComponent<bl_ClanRankManager>();
            Assert.Same(made, bl_ClanRankManager.Instance);
            var m = bl_ClanRankManager.Instance;
            Assert.Equal(16000, m.GetLocalClanScore());
            // 16000 points falls in tier 3, Ouro.
            Assert.Equal(3, m.GetRankIndex(16000));
            Assert.Equal("Ouro", m.GetRankName(16000));
            // Ouro starts at 15000 and the next tier at 30000, so 16000 is 1000 of 15000 through
            // it.
            Assert.Equal(1000f / 15000f, m.GetRankProgress(16000), 5);
            // No icons are set, so no icon is returned.
            Assert.Null(m.GetRankIcon(16000));

            UnityEngine.Object.Destroy(made.gameObject);
            UnityEngine.SceneManagement.SceneManager.LoadScene("Map");
            Frames(2);
            // No tier manager is created in the Map scene.
            Assert.Null(UnityEngine.Object.FindObjectOfType<bl_ClanRankManager>());
            UnityEngine.SceneManagement.SceneManager.LoadScene("MainLobby");
            Frames(2);
            Assert.NotNull(GameObject.Find("bl_ClanRankManager_Autonomous"));
            UnityEngine.SceneManagement.SceneManager.LoadScene("MainMenu");
            Frames(2);
            // Loading MainMenu after MainLobby still leaves exactly one manager.
            Assert.Single(UnityEngine.Object.FindObjectsOfType<bl_ClanRankManager>());

            bl_DataBase.Instance.LocalUser.Clan = new bl_ClanInfo { ID = -1, Score = 5000 };
            // A clan ID of -1 counts as no clan, so its score reads as 0.
            Assert.Equal(0, m.GetLocalClanScore());
        }

        [Fact]
        public void TierBoundariesTopTierProgressAndShortIconOrNameLists()
        {
            Boot("Map");
            var m = new GameObject("Tiers").AddComponent<bl_ClanRankManager>();
            // Tier edges: under 1000 is tier 0 (negative scores too), 1000 to 4999 is tier 1,
            // 99999 is tier 5, and 100000 starts the top tier, 6.
            Assert.Equal(new[] { 0, 0, 1, 1, 5, 6 }, Array.ConvertAll(new[] { -5, 999, 1000, 4999, 99999, 100000 }, m.GetRankIndex));
            Assert.Equal("Lenda", m.GetRankName(100000));
            Assert.Equal(0f, m.GetRankProgress(-5));
            // In the top tier, progress is measured from 100000: 125000 gives 0.5, and 500000 is
            // capped at 1.
            Assert.Equal(0.5f, m.GetRankProgress(125000), 5);
            Assert.Equal(1f, m.GetRankProgress(500000));

            var icons = new[] { Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero), Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero) };
            m.rankIcons = icons;
            // With a two-icon list a low score takes the first icon and higher tiers reuse the
            // last one.
            Assert.Same(icons[0], m.GetRankIcon(999));
            Assert.Same(icons[1], m.GetRankIcon(50000));
            m.rankNames = new[] { "Cobre", "Bronze" };
            // A name list too short for the tier gives "Desconhecido".
            Assert.Equal("Desconhecido", m.GetRankName(5000));
        }

        [Fact]
        public void TierWidgetShowsTheLocalOrDisplayedClanAndRedrawsWhenTheScoreChanges()
        {
            StartAsMember("MainMenu", 16000);
            var icons = new[] { Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero) };
            bl_ClanRankManager.Instance.rankIcons = icons;
            var screen = ClanScreen();
            var displayed = Child<bl_ClanRankUI>(null, "Displayed Tier");
            // This widget follows the displayed clan; the screen's own Tier widget follows the
            // local clan.
            displayed.target = bl_ClanRankUI.TargetClan.ClanDisplayerClan;
            displayed.rankNameText = Child<TextMeshProUGUI>(displayed.transform, "Name");
            Frames(2);
            Assert.Equal("OURO", screen.tier.rankNameText.text);
            // 16000 points gives OURO with progress 1000 / 15000 = 1/15, and the single icon is
            // shown.
            Assert.Equal(1f / 15f, screen.tier.progressSlider.value, 5);
            Assert.Same(icons[0], screen.tier.rankIconImage.sprite);
            Assert.True(screen.tier.rankIconImage.gameObject.activeSelf);
            Assert.Equal("OURO", displayed.rankNameText.text);

            bl_DataBase.Instance.LocalUser.Clan.Score = 30000;
            bl_ClanRankManager.Instance.rankIcons = null;
            // The widget redraws on the next frame after the score changes, without being told.
            Frames(1);
            Assert.Equal("PLATINA", screen.tier.rankNameText.text);
            // 30000 is exactly the start of PLATINA, so progress is 0, and with no icons the image
            // is hidden.
            Assert.Equal(0f, screen.tier.progressSlider.value);
            Assert.False(screen.tier.rankIconImage.gameObject.activeSelf);

            UnityEngine.Object.Destroy(GameObject.Find("Clans/" + Info.TrimEnd('/')));
            Frames(2);
            // With the clan info object destroyed, the displayed-clan widget falls back to the
            // lowest tier, COBRE.
            Assert.Equal("COBRE", displayed.rankNameText.text);
        }
    }
}
