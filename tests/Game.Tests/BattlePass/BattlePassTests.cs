/*
 * Tests the lobby's battle pass window against the backend's season data: track building, season
 * reset, claiming rewards and buying the premium pass. An account's stored pass progress is
 * written into its metadata before sign-in, then Open signs in, boots the lobby, clicks the pass
 * button and waits until one tile exists per season item. Claims go through the backend: coin
 * packs add coins, items go through the shop with the current purchase list, and the claim flags
 * are saved with the season data. Progress is the local copy and StoredSeason the backend copy;
 * tests check both, often waiting for the save to land.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.Extensions.DependencyInjection;
using StandIn;
using UnityEngine;
using Xunit;

namespace Game.Tests.BattlePass
{
    /// <summary>The lobby's battle pass window (the prefab Lobby/BattlePass in Lobby/Lobby) against the backend, with Season.json's
    /// six levels: 1 free 500 credits (0 XP), 2 free M4A1 (100), 3 premium camo (200), 4 free 50 low-coins (300),
    /// 5 premium 1200 credits (400), 6 premium AWP (500).</summary>
    public class BattlePassTests : EngineTest
    {
        /// <summary>
        /// Every test here needs the backend, because season data, claims and purchases are all
        /// served from it.
        /// </summary>
        public BattlePassTests() { StartBackend(); }

        Store Store => Backend.Services.GetRequiredService<Store>();
        Season Season => Backend.Services.GetRequiredService<Season>();
        /// <summary>
        /// Manager, Progress and Loading read live singletons, so each access sees the current
        /// instance after a Restart.
        /// </summary>
        static BattlePassManager Manager => BattlePassManager.Instance;
        /// <summary>
        /// The local user's season progress, held in the same metadata shape that StoredSeason
        /// reads from the backend.
        /// </summary>
        static SeasonInfo Progress => bl_DataBase.Instance.LocalUser.metaData.rawData.SeasonData;
        static GameObject Loading => bl_LobbyUI.Instance.overAllEmptyLoading;

        static List<BPItemUI> Tiles()
        {
            var panel = Manager.RewardPanel;
            // Child 0 of the reward panel is not a tile, so tiles are children 1 onwards, which
            // puts level n at list index n - 1.
            return Enumerable.Range(1, panel.childCount - 1).Select(i => panel.GetChild(i).GetComponent<BPItemUI>()).ToList();
        }

        static BPItemUI Tile(int level) { return Tiles()[level - 1]; }

        /// <summary>Stored pass progress of season 1 (set before the window opens, so opening it saves nothing).</summary>
        static string Pass(int xp, int pass, string claims = "true,false,false,false,false,false")
        {
            // The claims default marks only level 1 claimed. For example, Pass(250, 1) is season 1
            // with 250 XP, the premium pass, and level 1 already claimed.
            return "{\"PassXP\":" + xp + ",\"Pass\":" + pass + ",\"CurrentSeason\":1,\"Claims\":[" + claims + "]}";
        }

        /// <summary>
        /// Reads the season data from the account's stored metadata; the null-conditional gives
        /// null when no season has been saved yet.
        /// </summary>
        JsonNode StoredSeason(string user) { return JsonNode.Parse(Store.Find(user).MetaData)["rawData"]?["SeasonData"]; }

        /// <summary>Makes the account the first time (with its stored pass progress and credits), signs in as the host
        /// does and opens the lobby's battle pass window, waiting for the track.</summary>
        void Open(string user, string seasonData = null, int credits = 0)
        {
            // The account is only made on the first call, so after a Restart, Open keeps its saved
            // progress and coins.
            if (Store.Find(user) == null)
            {
                var a = Store.Create(user, "pw");
                // The metadata is written in the same rawData.SeasonData shape that the game reads
                // and saves.
                if (seasonData != null) a.MetaData = "{\"rawData\":{\"SeasonData\":" + seasonData + "}}";
                a.Coins[0] = credits;
            }
            Assert.True(HostSignIn.SignIn(user, "pw"));
            Boot("MainMenu", "Lobby/Lobby");
            Frames(1);
            // The window opens through its top bar button, as a player would open it.
            Assert.True(UiInput.Click(GameObject.Find("Lobby/TopBar/Buttons/BattlePass")));
            // The window is ready only when the track has one tile for each season item.
            Until(() => Tiles().Count == Season.Items.Count);
        }

        [Fact]
        public void TheScoreOfAMatchIsAddedToThePassXpAndTheAllTimeScoreAndSaved()
        {
            Store.Create("ana", "pw").MetaData = "{\"rawData\":{\"SeasonData\":" + Pass(40, 0) + "}}";
            Assert.True(HostSignIn.SignIn("ana", "pw"));
            Boot("Map", typeof(Match));
            Frames(2);
            // Three kills and a round end; the score then reaches the pass only when L ends the
            // match.
            for (int i = 0; i < 3; i++) InputFeed.Tap(KeyCode.K);
            // Outside the ranked round rules R ends no round; the match end counts the score once.
            InputFeed.Tap(KeyCode.R);
            InputFeed.Tap(KeyCode.L);
            // 40 XP stored plus 150 from the match gives 190; the same 150 is saved as the
            // all-time Score.
            Assert.Equal(190, Progress.PassXP);
            // The local value changes at once, but the backend copy is saved later, so the test
            // waits for it.
            Until(() => (int)StoredSeason("ana")["PassXP"] == 190);
            Assert.Equal(150, (int)JsonNode.Parse(Store.Find("ana").MetaData)["rawData"]["Score"]);
        }

        [Fact]
        public void ANewerSeasonResetsThePassAndTheTrackIsBuilt()
        {
            Season.Number = 2;
            // The extra hour keeps the remaining time at ten whole days while the test runs.
            Season.EndDate = DateTime.Now.AddDays(10).AddHours(1);
            Open("alice", Pass(250, 1, "true,true,false,false,false,false"));

            // Stored season 1 is older than the backend's season 2, so opening the window saves a
            // reset: 0 XP, free pass, no claims.
            Until(() => (int?)StoredSeason("alice")["CurrentSeason"] == 2);
            Assert.Equal(0, (int)StoredSeason("alice")["PassXP"]);
            Assert.Equal(0, (int)StoredSeason("alice")["Pass"]);
            Assert.Equal(new[] { false, false, false, false, false, false }, Progress.Claims);
            Assert.Equal(new[] { "500 Credits", "M4A1", "Urban Camo", "50 Low-Coins", "1200 Credits", "AWP" }, Tiles().Select(t => t.NameText.text));
            // At 0 XP only level 1 is reached and unclaimed, so only its tile is highlighted.
            Assert.Equal(new[] { true, false, false, false, false, false }, Tiles().Select(t => t.Highlight.activeSelf));
            // Levels 3, 5 and 6 are premium and the account has no pass, so their tiles show the
            // lock.
            Assert.Equal(new[] { false, false, true, false, true, true }, Tiles().Select(t => t.Locked.activeSelf));
            Assert.Equal("CoinPack", Tile(1).Preview.sprite.name);
            Assert.Equal("Weapon", Tile(2).Preview.sprite.name);
            // Number panel children are numbered by level from child 1; a level's On marker is lit
            // once its XP is reached.
            var numbers = Manager.NumberPanel;
            Assert.Equal("1", numbers.GetChild(1).Find("Text").GetComponent<TMPro.TMP_Text>().text);
            Assert.True(numbers.GetChild(1).Find("On").gameObject.activeSelf);
            Assert.False(numbers.GetChild(2).Find("On").gameObject.activeSelf);
            // The bar's maximum is the top level's requirement, 500, and its value is the pass XP.
            Assert.Equal(500, Manager.BPPorgress.maxValue);
            Assert.Equal(0, Manager.BPPorgress.value);
            // Season and pass texts end with the days left, the season number and the pass type.
            Assert.EndsWith(" 10 Days", Manager.TimeText.text);
            Assert.EndsWith(" 2", Manager.SeasonText.text);
            Assert.EndsWith(" Free", Manager.BPTypeText.text);
            Assert.True(Manager.ActivateButton.activeSelf);
        }

        [Fact]
        public void TheSameSeasonKeepsTheProgressAndAnEndedOneShowsNoTrack()
        {
            // The same season keeps 250 XP, the premium pass and level 1's claim.
            Open("alice", Pass(250, 1));
            Assert.Equal(250, Manager.BPPorgress.value);
            // Levels 2 and 3 (100 and 200 XP) are reached and unclaimed; level 1 is claimed and
            // level 4 needs 300.
            Assert.Equal(new[] { false, true, true, false, false, false }, Tiles().Select(t => t.Highlight.activeSelf));
            // With the premium pass no tile is locked.
            Assert.All(Tiles(), t => Assert.False(t.Locked.activeSelf));
            Assert.True(Manager.NumberPanel.GetChild(3).Find("On").gameObject.activeSelf);
            Assert.False(Manager.NumberPanel.GetChild(4).Find("On").gameObject.activeSelf);
            Assert.EndsWith(" <color=#FF00F1>Premium</color>", Manager.BPTypeText.text);
            Assert.False(Manager.ActivateButton.activeSelf);

            Season.EndDate = DateTime.Now.AddHours(-1);
            // The season is ended and one item removed before the window is reopened.
            Season.Items.RemoveAt(5);
            Manager.gameObject.SetActive(false);
            Manager.gameObject.SetActive(true);
            Until(() => Manager.TimeText.text.EndsWith(" 0 Days"));
            Frames(2);
            // An ended season builds no new track, so the six tiles from before are still there,
            // and the time shows zero days.
            Assert.Equal(6, Tiles().Count);
        }

        [Fact]
        public void ClaimingACoinPackAddsItsCoinsAndTheClaimIsKept()
        {
            Open("alice", Pass(0, 0, "false,false,false,false,false,false"));
            Assert.True(UiInput.Click(Tile(1).gameObject));
            // Claiming level 1's coin pack saves its claim flag; the test waits for that save.
            Until(() => (bool)StoredSeason("alice")["Claims"][0]);
            Assert.Equal(500, Store.Find("alice").Coins[0]);
            // The 500 credits are added both in the backend and in the local user's coins.
            Assert.Equal(500, bl_DataBase.Instance.LocalUser.Coins[0]);
            // A claim popup scales up to full size and a single sound plays.
            Until(() => Manager.ClaimPopup.transform.localScale == Vector3.one);
            Assert.Single(Manager.GetComponent<AudioSource>().played);
            Assert.False(Tile(1).Highlight.activeSelf);
            Frames(130);
            // 130 frames later the popup has scaled back to zero.
            Assert.Equal(Vector3.zero, Manager.ClaimPopup.transform.localScale);

            Restart();
            // After a restart Open finds the account, so the saved claim and coins are read back
            // from the backend.
            Open("alice");
            Assert.False(Tile(1).Highlight.activeSelf);
            Assert.Equal(new[] { true, false, false, false, false, false }, Progress.Claims);
            Assert.Equal(500, bl_DataBase.Instance.LocalUser.Coins[0]);
        }

        [Fact]
        public void ClaimingAnItemBuysItThroughTheShopWithThePurchaseList()
        {
            Open("alice", Pass(100, 0));
            // An earlier purchase is put both in the backend and in the local shop list, so the
            // claim must send the full list and keep that entry.
            Store.Find("alice").Purchases.Add(new Purchase { ID = 7, TypeID = 1 });
            bl_DataBase.Instance.LocalUser.ShopData.ShopPurchases.Add(new bl_ShopPurchase { ID = 7, TypeID = 1 });
            int purchased = 0;
            // onItemPurchased is a static hook; the counter proves one purchase event, and the
            // hook is cleared before the test ends.
            bl_ShopData.onItemPurchased = () => purchased++;
            var tile = Tile(2);
            UiInput.Hover(tile.gameObject);
            Assert.True(UiInput.Click(tile.gameObject));
            // The shop purchase shows the lobby's loading overlay until the backend answers.
            Assert.True(Loading.activeSelf);
            Until(() => !Loading.activeSelf);
            // The pass item is added as purchase (3, 0) after the existing (7, 1), so the earlier
            // purchase is kept.
            Assert.Equal(new[] { (7, 1), (3, 0) }, Store.Find("alice").Purchases.Select(p => (p.ID, p.TypeID)));
            Assert.True(bl_DataBase.IsItemPurchased(0, 3));
            Assert.Equal(1, purchased);
            Assert.True(BattlePassData.Instance.BPLevels[1].Claimed);
            Assert.False(tile.Highlight.activeSelf);
            Until(() => tile.transform.localScale == Vector3.one);
            bl_ShopData.onItemPurchased = null;

            // The claim is kept with the season, so the track read again shows the level claimed.
            Until(() => (bool)StoredSeason("alice")["Claims"][1]);
            var claimed = BattlePassData.Instance.BPLevels[1];
            Manager.gameObject.SetActive(false);
            Manager.gameObject.SetActive(true);
            // Reopening the window rebuilds the level data; a new object at index 1 shows the
            // reload happened, and it still comes back claimed.
            Until(() => BattlePassData.Instance.BPLevels[1] != claimed);
            Assert.True(BattlePassData.Instance.BPLevels[1].Claimed);
        }

        [Fact]
        public void RewardsNotReachedOrPremiumWithoutThePassAreNotClaimed()
        {
            // At 250 XP without the pass: level 1 is already claimed, 3 and 6 are premium, and 4
            // needs 300 XP.
            Open("alice", Pass(250, 0));
            foreach (int level in new[] { 1, 3, 4, 6 })
            {
                UiInput.Hover(Tile(level).gameObject);
                // Hovering a tile that cannot be claimed does not highlight it.
                Assert.False(Tile(level).Highlight.activeSelf);
                UiInput.Click(Tile(level).gameObject);
            }
            // None of the clicks started a request, so the loading overlay never appears.
            Assert.False(Loading.activeSelf);
            Frames(30);
            // Unclaimable tiles also keep their normal scale.
            Assert.All(Tiles(), t => Assert.Equal(Vector3.one, t.transform.localScale));
            Assert.Empty(Store.Find("alice").Purchases);
            Assert.Equal(0, Store.Find("alice").Coins[0]);
            // Nothing was bought or paid, and the claims keep only level 1.
            Assert.Equal(new[] { true, false, false, false, false, false }, Progress.Claims);
        }

        [Fact]
        public void HoveringAClaimableTileScalesItUp()
        {
            Open("alice");
            var tile = Tile(1).gameObject;
            UiInput.Hover(tile);
            Frames(15);
            // A claimable tile eases up to 1.1 scale while hovered; fifteen frames let it get
            // there.
            Assert.Equal(new Vector3(1.1f, 1.1f, 1.1f), tile.transform.localScale);
        }

        [Fact]
        public void ThePassIsBoughtWithTheAccountsCoinsOrTheNoFundsWindowShows()
        {
            Open("alice", Pass(0, 0), 1500);
            var price = Manager.ActivateButton.GetComponentInChildren<BattlePassCostUI>();
            // The pass costs 1000 and is paid in credits.
            Assert.Equal("1000", price.Cost.text);
            Assert.Equal("Credits", price.Icon.sprite.name);
            Assert.True(UiInput.Click(Manager.ActivateButton));
            // 1500 minus 1000 leaves 500 in the backend, the stored pass flag turns to 1, and the
            // overlay clears.
            Until(() => Store.Find("alice").Coins[0] == 500 && (int?)StoredSeason("alice")?["Pass"] == 1 && !Loading.activeSelf);
            // The local coins follow the backend answer and can arrive a little later.
            Until(() => bl_DataBase.Instance.LocalUser.Coins[0] == 500);
            Assert.EndsWith("Premium</color>", Manager.BPTypeText.text);
            Assert.False(Manager.ActivateButton.activeSelf);
            Assert.False(Manager.NoFundsWindow.activeSelf);
            Assert.All(Tiles(), t => Assert.False(t.Locked.activeSelf));

            Restart();
            // 999 is one below the cost, so the click opens the no-funds window and nothing is
            // charged.
            Open("bob", Pass(0, 0), 999);
            Assert.True(UiInput.Click(Manager.ActivateButton));
            Assert.True(Manager.NoFundsWindow.activeSelf);
            Frames(30);
            Assert.Equal(0, Progress.Pass);
            Assert.Equal(999, Store.Find("bob").Coins[0]);
            Assert.True(Manager.ActivateButton.activeSelf);
        }

        [Fact]
        public void LevelsComeSortedAndNumberedByPositionSoClaimsMatchTheirLevel()
        {
            var items = Season.Items;
            // Two cloned items: the 50 low-coin pack is given LevelID 20 and XP 0, and the 500
            // credit pack LevelID 10.
            Season.Items = new JsonArray(items[3].DeepClone(), items[0].DeepClone());
            Season.Items[0]["LevelID"] = 20;
            Season.Items[1]["LevelID"] = 10;
            Season.Items[0]["ScoreNeeded"] = 0;
            Open("alice", Pass(0, 0, "false,false"));
            // Sorting by LevelID puts the credit pack first, and the levels are then renumbered 1
            // and 2 by position.
            Assert.Equal(new[] { "500 Credits", "50 Low-Coins" }, Tiles().Select(t => t.NameText.text));
            Assert.Equal(new[] { 1, 2 }, BattlePassData.Instance.BPLevels.Select(l => l.LevelID));
            UiInput.Click(Tile(2).gameObject);
            Until(() => (bool)StoredSeason("alice")["Claims"][1]);
            // Claim 2 pays the second tile's item, 50 in coin slot 1, so claim flags line up with
            // positions after sorting.
            Assert.Equal(50, Store.Find("alice").Coins[1]);
            Until(() => !Tile(2).Highlight.activeSelf);
            // Level 1 is still unclaimed at 0 XP, so it stays highlighted.
            Assert.True(Tile(1).Highlight.activeSelf);
        }

        [Fact]
        public void ACoinPackClickedTwiceBeforeTheAnswerPaysOnce()
        {
            Open("alice", Pass(0, 0, "false,false,false,false,false,false"));
            UiInput.Click(Tile(1).gameObject);
            // The second click comes before the first claim is answered.
            UiInput.Click(Tile(1).gameObject);
            Until(() => (bool)StoredSeason("alice")["Claims"][0]);
            Frames(60);
            // Sixty frames after the claim was saved the coins are still 500, so the pack was paid
            // once.
            Assert.Equal(500, Store.Find("alice").Coins[0]);
        }

        [Fact]
        public void AnItemTheShopRefusedIsNotOwned()
        {
            Open("alice", Pass(100, 0));
            // A new backend session invalidates the client's, so the shop refuses the purchase.
            Store.NewSession(Store.Find("alice"));
            UiInput.Click(Tile(2).gameObject);
            Until(() => !Loading.activeSelf);
            Assert.Empty(Store.Find("alice").Purchases);
            Assert.False(bl_DataBase.IsItemPurchased(0, 3));
            // A refused purchase leaves no purchase, no owned item and no claim.
            Assert.False(BattlePassData.Instance.BPLevels[1].Claimed);
        }

        [Fact]
        public void AnItemClaimedWhileTheTrackReloadsIsMarkedClaimed()
        {
            Open("alice", Pass(100, 0));
            var tile = Tile(2).gameObject;
            Manager.gameObject.SetActive(false);
            // Reopening starts a track reload, and the click comes before it finishes.
            Manager.gameObject.SetActive(true);
            UiInput.Click(tile);
            System.Threading.Thread.Sleep(500);
            Until(() => !Loading.activeSelf);
            Assert.Empty(EngineLoop.Exceptions);
            Assert.Single(Store.Find("alice").Purchases);
            // The item must still be bought once and its level marked claimed in the rebuilt data,
            // with no errors.
            Assert.True(BattlePassData.Instance.BPLevels[1].Claimed);
        }
    }
}
