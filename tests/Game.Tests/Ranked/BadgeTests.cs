/*
 * Checks bl_LansaFenBadgeCache's badge lookups and how they reach UI images, then a full match
 * whose end drives the badge HUD, the level-up notice and the summary. Bundled badges come back
 * before the call returns, and graded ones only after a download, so those asserts wait with
 * Until. Each lookup gets a fresh Image from NewImage so that a sprite or tint left by an earlier
 * key can't pass for its result.
 */
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ZENDAVO.Runtime.Badge;
using ZENDAVO.Runtime.Rank;

namespace Game.Tests.Ranked
{
    public class BadgeTests : LansaFenTest
    {
        /// <summary>
        /// Tint that ApplyBadge gives a greyed badge: mid grey at alpha 0.45. Assert.Equal compares
        /// it exactly, so it must match the cache's own value.
        /// </summary>
        static readonly Color Grey = new Color(0.4f, 0.4f, 0.4f, 0.45f);

        /// <summary>The cache's sprite for a bundled badge (given at once).</summary>
        static Sprite Bundled(string category)
        {
            Sprite sprite = null;
            bl_LansaFenBadgeCache.GetBadgeSprite(category, 0, s => sprite = s);
            // Reading sprite.name throws if the callback has not run yet, so this also proves
            // bundled badges are served synchronously, as the grade-0 sprite named "0".
            Assert.Equal("0", sprite.name);
            return sprite;
        }

        static Image NewImage() { return new GameObject("Icon", typeof(RectTransform), typeof(Image)).GetComponent<Image>(); }

        [Fact]
        public void BadgeCacheServesBundledBadgesAtOnceAndDownloadsTheOthersOnce()
        {
            Boot("MainMenu");
            var local = NewImage();
            bl_LansaFenBadgeCache.ApplyBadge("ASSAULT_0", local);
            Assert.Same(Bundled("ASSAULT"), local.sprite);
            Assert.Equal(Grey, local.color);

            var first = NewImage();
            bl_LansaFenBadgeCache.ApplyBadge("SNIPER_4", first);
            // A graded badge that is not bundled is fetched, so the image gets no sprite at once.
            Assert.Null(first.sprite);
            Until(() => first.sprite != null);
            Assert.Equal((64, Color.white), (first.sprite.texture.width, first.color));
            var again = NewImage();
            // Lower case finds the very same sprite: keys match regardless of case, and the
            // fetched sprite is reused.
            bl_LansaFenBadgeCache.ApplyBadge("sniper_4", again);
            Assert.Same(first.sprite, again.sprite);

            var missing = NewImage();
            // Red is set first so that the wait below proves the failed lookup set white, rather
            // than a default colour staying.
            missing.color = Color.red;
            bl_LansaFenBadgeCache.ApplyBadge("TANK_3", missing);
            Until(() => missing.color == Color.white);
            Assert.Null(missing.sprite);
        }

        [Fact]
        public void BadgeKeysAndGradeNames()
        {
            Boot("MainMenu");
            // 4 gives B1 and 9 gives A3; 0 and 10 lie outside the named grades and give the dash.
            Assert.Equal(new[] { "—", "B1", "A3", "—" }, new[] { 0, 4, 9, 10 }.Select(bl_LansaFenBadgeCache.GetGradeName));
            // The category lookup ignores case, returns an unknown category unchanged and maps
            // null to the title the match test shows for ASSAULT.
            Assert.Equal(new[] { "Escoteiro", "TANK", "Fuzileiro" }, new[] { "scout", "TANK", null }.Select(bl_LansaFenBadgeCache.GetCategoryTitle));

            var knife = Bundled("KNIFE");
            // A non-number, a missing suffix and a negative grade all fall back to the bundled
            // sprite, greyed.
            foreach (var key in new[] { "KNIFE_x", "knife", "KNIFE_-3" })
            {
                var image = NewImage();
                bl_LansaFenBadgeCache.ApplyBadge(key, image);
                Assert.Same(knife, image.sprite);
                Assert.Equal(Grey, image.color);
            }
            var notGreyed = NewImage();
            bl_LansaFenBadgeCache.ApplyBadge("KNIFE_0", notGreyed, false);
            Assert.Equal(Color.white, notGreyed.color);
        }

        [Fact]
        public void MatchEndSyncsBadgeXpAndScoreThenHudNoticeAndSummaryShowTheGradesGained()
        {
            // The match HUD is in the first scene, as the host puts it.
            SignInAndBoot("alice", "Arena", typeof(StandIn.Match), "Match/MatchHUD");
            var hud = Find<bl_LansaFenBadgeHUD>("MatchHUD/BadgeHUD");
            var notice = hud.LevelUpPanel;
            var summary = Find<bl_LansaFenMatchEndIntegrator>("MatchHUD/GameFinish");
            var (icons, labels) = (summary.BadgeSummaryIcons, summary.BadgeSummaryLabels);
            Until(() => bl_LansaFenBadgeSync.Instance.SelectedBadge == "ASSAULT");
            ZENDAVO.Runtime.Rank.LansaFenScoreSyncResponse leveled = null;
            System.Action<LansaFenScoreSyncResponse> onLevel = r => leveled = r;
            // OnPlayerLeveledUp is static, so the finally below unhooks the handler even when an
            // assert fails, and later tests never see it.
            bl_LansaFenRankManager.OnPlayerLeveledUp += onLevel;
            try
            {
                PlayMatch(10, 0);
                Assert.True(summary.BadgeSummaryPanel.activeInHierarchy);
                Until(() => leveled != null && notice.activeSelf);
            }
            finally { bl_LansaFenRankManager.OnPlayerLeveledUp -= onLevel; }

            Assert.Equal(("Soldado", 2), (leveled.rank_name, leveled.new_level));
            // The 1500 is the badge bonus the notice shows; the other 200 also land in Coins[0].
            Assert.Equal(1500 + 200, Stored("alice").Coins[0]);
            Assert.Equal("Fuzileiro <b>C2</b>\n<size=8><color=#FFCC00>+2% EXP/GP</color></size>", hud.BadgeLabel.text);
            Assert.Equal("🏅 NOVO GRAU!\nFuzileiro — <b>C2</b>\n<size=10>+1500 Coins!</size>", notice.GetComponent<Text>().text);
            Assert.Equal(new[] { "Fuzileiro\nC2", "Sniper\n—" }, new[] { labels[0].text, labels[1].text });
            Assert.Same(Bundled("SNIPER"), icons[1].sprite);
            Until(() => hud.BadgeIcon.color == Color.white && icons[0].color == Color.white);
            // Downloaded sprites carry an empty name, unlike bundled ones named "0", so the HUD
            // shows the fetched grade sprite.
            Assert.Equal("", hud.BadgeIcon.sprite.name);

            // Past the notice's 5*60 frames of display, plus two, it has closed.
            Frames(5 * 60 + 2);
            Assert.False(notice.activeSelf);
        }
    }
}
