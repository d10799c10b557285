using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ZENDAVO.Runtime.UI;
using ZENDAVO.Shop;
using C = ZENDAVO.Runtime.UI.bl_LansaFenCartoonTheme;

namespace Game.Tests.Themes
{
    public class ThemeTests : EngineTest
    {
        public ThemeTests() { Boot("Menu"); }

        /// <summary>A screen as its prefab holds it: "a/b" is an Image, "a/b!" a button (Image and Button),
        /// "a/b=text" a TextMeshPro label.</summary>
        static GameObject Screen(string name, params string[] specs)
        {
            var root = new GameObject(name, typeof(RectTransform));
            foreach (var spec in specs)
            {
                string path = spec.Split('=')[0].TrimEnd('!');
                Transform node = root.transform;
                foreach (var part in path.Split('/'))
                {
                    var child = node.Find(part);
                    if (child == null) { child = new GameObject(part, typeof(RectTransform)).transform; child.SetParent(node, false); }
                    node = child;
                }
                if (spec.Contains('=')) node.gameObject.AddComponent<TextMeshProUGUI>().text = spec.Split('=')[1];
                else if (node.GetComponent<Image>() == null) node.gameObject.AddComponent<Image>();
                if (spec.EndsWith("!")) node.gameObject.AddComponent<Button>();
            }
            return root;
        }

        static Color Img(GameObject root, string path) { return root.transform.Find(path).GetComponent<Image>().color; }
        static TextMeshProUGUI Tmp(GameObject root, string path) { return root.transform.Find(path).GetComponent<TextMeshProUGUI>(); }

        static GameObject[] Cartoon()
        {
            var ranking = Screen("RankingScreen", "Content/Ranking/Panel", "Content/Ranking/Panel/TopBanner", "Content/Ranking/Panel/TopBanner/Text=Ranking",
                "Content/Ranking/Panel/TopBanner/Refresh!", "Content/Ranking/Panel/RankingInfo/Background", "Content/Ranking/Panel/RankingInfo/Rank=#", "Content/Ranking/Panel/ScrollView");
            var clan = Screen("ClanMenu", "Fade", "Top/My Clan Button!", "Top/My Clan Button/Text=My Clan", "Windows/Clans/TopClans/Top (1)", "Windows/Clans/TopClans/Top (1)/Name=Lobos",
                "Windows/Player Clan/MyClan/Player Clan Info", "Windows/Player Clan/MyClan/Player Clan Info/Leave Clan!", "Windows/Player Clan/MyClan/Player Clan Info/Leave Clan/Text=Leave");
            var shop = Screen("Shop", "Content/Background", "Content/LeftPanel", "Content/LeftPanel/Name/Name=AK-47", "Content/LeftPanel/Buy Button!", "Content/LeftPanel/Buy Button/Text=Buy",
                "Content/ShopPanel/Bottom/Coins!", "Content/ShopPanel/Bottom/Coins/Text=Coins", "Checkout/Content/Panel", "Checkout/Content/Cancel!", "After Purchase/Content/Continue Button!");
            var profile = Screen("Profile", "Account/Window", "Account/Window/TopBar", "Account/Window/TopBar/Title=Perfil", "Account/Window/Layout/Card2");
            var screens = new[] { ranking, clan, shop, profile };
            foreach (var s in screens) s.AddComponent<C>();
            return screens;
        }

        [Fact]
        public void CartoonThemeRecoloursTheRankingClanAndShopScreensPickedByName()
        {
            var s = Cartoon();
            Assert.Equal(C.BgWhite, Img(s[0], "Content/Ranking/Panel"));
            Assert.Equal(C.CardBlue, Img(s[0], "Content/Ranking/Panel/TopBanner"));
            Assert.Equal(C.CardYellow, Img(s[0], "Content/Ranking/Panel/TopBanner/Refresh"));
            Assert.Equal(C.TextWhite, Tmp(s[0], "Content/Ranking/Panel/TopBanner/Text").color);
            Assert.Equal(C.TextDark, Tmp(s[0], "Content/Ranking/Panel/RankingInfo/Rank").color);
            Assert.Equal(new Vector2(3f, -3f), s[0].transform.Find("Content/Ranking/Panel/TopBanner/Text").GetComponent<Shadow>().effectDistance);

            Assert.Equal(C.OverlayBlue, Img(s[1], "Fade"));
            Assert.Equal(C.CardBlue, Img(s[1], "Top/My Clan Button"));
            Assert.Equal(C.TextWhite, Tmp(s[1], "Top/My Clan Button/Text").color);
            Assert.Equal(C.TextDark, Tmp(s[1], "Windows/Clans/TopClans/Top (1)/Name").color);
            Assert.Equal(C.CardRed, Img(s[1], "Windows/Player Clan/MyClan/Player Clan Info/Leave Clan"));
            Assert.Equal(C.TextWhite, Tmp(s[1], "Windows/Player Clan/MyClan/Player Clan Info/Leave Clan/Text").color);

            Assert.Equal(C.BgCream, Img(s[2], "Content/Background"));
            Assert.Equal(C.CardRed, Img(s[2], "Content/LeftPanel/Buy Button"));
            Assert.Equal(C.TextDark, Tmp(s[2], "Content/LeftPanel/Name/Name").color);
            Assert.Equal(C.TextWhite, Tmp(s[2], "Content/LeftPanel/Buy Button/Text").color);
            Assert.Equal(C.CardYellow, Img(s[2], "Content/ShopPanel/Bottom/Coins"));
            Assert.Equal(C.BgWhite, Img(s[2], "Checkout/Content/Panel"));
            Assert.Equal(C.CardRed, Img(s[2], "Checkout/Content/Cancel"));
            Assert.Equal(C.CardGreen, Img(s[2], "After Purchase/Content/Continue Button"));

            Assert.Equal(C.CardRed, Img(s[3], "Account/Window/Layout/Card2"));
            Assert.Equal(C.TextWhite, Tmp(s[3], "Account/Window/TopBar/Title").color);
        }

        static (TMP_FontAsset font, Sprite quad, Sprite stroke) Assets()
        {
            new TMP_FontAsset { name = "Arial SDF" };
            return (new TMP_FontAsset { name = "Khula-Bold SDF" }, new Sprite { name = "quad-side-45" }, new Sprite { name = "quad-side-stroke-45px" });
        }

        static GameObject[] Unified()
        {
            var screens = new[]
            {
                Screen("Profile", "Account/Window", "Account/Window/Name=Ana", "Account/Window/Sign Out!", "Account/Window/Sign Out/Text=Sair",
                    "Account/Window/Layout/Score", "Account/Window/Layout/Score/Name (1)=Score", "Account/Window/Layout/Score/Value=900", "Account/Window/Layout/Kills/Name (1)=Kills"),
                Screen("Ranking", "Content/Ranking/Panel", "Content/Ranking/Panel/TopBanner/Text=Ranking", "Content/Ranking/Panel/RankingInfo/Name=Name"),
                Screen("RankingUI", "Background", "Rank=1", "Name=Ana", "Score=900"),
                Screen("Clans", "Top/Home Button!", "Top/Home Button/Text=Home", "Windows/Clans/TopClans/Top (1)", "Windows/Invitations/Player Invite Form/Invite Button!", "Windows/Invitations/Player Invite Form/Invite Button/Text=Invite"),
                Screen("Pass", "Content/TopPanel", "Content/TextGroup/Name=Pass", "Content/TextGroup/UpgradeButton!", "Content/TextGroup/UpgradeButton/Text=Upgrade",
                    "Content/NoFundsWindow/No Funds", "Content/NoFundsWindow/No Funds/Text (2)=No coins"),
                Screen("Store", "Checkout/Content/Panel", "Checkout/Content/Panel/Purchase Info/Header=Checkout", "Checkout/Content/Cancel!", "Checkout/Content/Cancel/Text=Cancel",
                    "After Purchase/Content", "Coins Pack Window/Content/Panel", "Coins Pack Window/Content/Panel/Panel/Coin Pack/Buy Button!", "Coins Pack Window/Content/Panel/Panel/Coin Pack/Buy Button/Text=Buy"),
            };
            foreach (var s in screens) s.AddComponent<bl_LansaFenUnifiedTheme>();
            return screens;
        }

        [Fact]
        public void UnifiedThemeLoadsItsAssetsAndRestylesEveryScreenByItsChildPaths()
        {
            var assets = Assets();
            var s = Unified();
            Frames(1);
            var theme = s[0].GetComponent<bl_LansaFenUnifiedTheme>();
            Assert.Same(assets.font, theme.tacticalFont);
            Assert.Same(assets.quad, theme.chamferSprite);
            Assert.Same(assets.stroke, theme.chamferStroke);

            var name = Tmp(s[0], "Account/Window/Name");
            Assert.Same(assets.font, name.font);
            Assert.Equal((18f, theme.accentOrange), (name.fontSize, name.color));
            Assert.Equal(theme.bgObsidian, Img(s[0], "Account/Window"));
            Assert.Equal(theme.accentOrange, Img(s[0], "Account/Window/TacticalHorizonLine"));
            Assert.Equal("[ DESCONECTAR ]", Tmp(s[0], "Account/Window/Sign Out/Text").text);
            Assert.Equal(new[] { "[ PONTUAÇÃO ]", "[ ABATES ]" }, new[] { Tmp(s[0], "Account/Window/Layout/Score/Name (1)").text, Tmp(s[0], "Account/Window/Layout/Kills/Name (1)").text });
            Assert.Equal(theme.accentCyan, Tmp(s[0], "Account/Window/Layout/Score/Value").color);

            Assert.Contains("TOP OPERADORES", Tmp(s[1], "Content/Ranking/Panel/TopBanner/Text").text);
            Assert.Equal("[ OPERADOR ]", Tmp(s[1], "Content/Ranking/Panel/RankingInfo/Name").text);
            Assert.NotNull(s[1].transform.Find("Content/Ranking/Panel/RankingGoldHorizon"));

            Assert.Equal(theme.panelCardDark, Img(s[2], "Background"));
            Assert.Equal((14f, theme.accentGold), (Tmp(s[2], "Rank").fontSize, Tmp(s[2], "Rank").color));
            Assert.Same(assets.font, Tmp(s[2], "Score").font);

            Assert.Equal("[ TODOS OS CLÃS ]", Tmp(s[3], "Top/Home Button/Text").text);
            var hover = theme.accentOrange;
            hover.a = 0.85f;
            Assert.Equal(hover, s[3].transform.Find("Top/Home Button").GetComponent<Button>().colors.highlightedColor);
            Assert.NotNull(s[3].transform.Find("Windows/Clans/TopClans/Top (1)/ClanTopStripe"));
            Assert.Equal("CONVIDAR OPERADOR >>", Tmp(s[3], "Windows/Invitations/Player Invite Form/Invite Button/Text").text);

            Assert.Equal("DESBLOQUEAR VIP >>", Tmp(s[4], "Content/TextGroup/UpgradeButton/Text").text);
            Assert.Equal(theme.accentGold, Img(s[4], "Content/TextGroup/UpgradeButton"));
            Assert.StartsWith("<color=#FF3B30>SALDO INSUFICIENTE", Tmp(s[4], "Content/NoFundsWindow/No Funds/Text (2)").text);
            Assert.NotNull(s[4].transform.Find("Content/TopPanel/BPTopHorizon"));

            Assert.Contains("CONFIRMAR REQUISIÇÃO", Tmp(s[5], "Checkout/Content/Panel/Purchase Info/Header").text);
            Assert.Equal("[ESC] CANCELAR", Tmp(s[5], "Checkout/Content/Cancel/Text").text);
            Assert.Equal(theme.accentGreen, s[5].transform.Find("After Purchase/Content").GetComponent<Outline>().effectColor);
            Assert.Equal("ADQUIRIR >>", Tmp(s[5], "Coins Pack Window/Content/Panel/Panel/Coin Pack/Buy Button/Text").text);
        }

        static GameObject[] Shop()
        {
            const string item = "Content/ShopPanel/Scroll View/Viewport/Content/ShopItem (Template)";
            var shop = Screen("Shop", "Content/Background", "Content/LeftPanel", "Content/LeftPanel/Title/Text=Info", "Content/LeftPanel/Preview",
                "Content/LeftPanel/InfoPanel/Field/Text=Damage", "Content/LeftPanel/InfoPanel/Field/Bar", "Content/LeftPanel/InfoPanel/Field/Bar/Bar (1)",
                "Content/LeftPanel/Buy Button!", "Content/LeftPanel/Buy Button/Text=Buy", "Content/ShopPanel/Bottom/Shop!", "Content/ShopPanel/Bottom/Shop/Text=Shop",
                "Content/ShopPanel/Bottom/Coins!", "Content/ShopPanel/Bottom/Coins/Text=Coins", "Content/ShopPanel/Scroll View/Viewport/Content",
                item, item + "/Outline", item + "/Outline/Line", item + "/NameBack", item + "/NameBack/Text=AK-47", item + "/Icon", item + "/BuyUI/Buy Button!",
                "Checkout/Content/Panel", "Checkout/Content/Panel/Purchase Info/Header=Checkout", "Checkout/Content/Cancel!", "Checkout/Content/Cancel/Text=Cancel",
                "After Purchase/Content", "After Purchase/Content/Continue Button!", "After Purchase/Content/Continue Button/Text=OK");
            shop.transform.Find("Content/ShopPanel/Scroll View/Viewport/Content").gameObject.AddComponent<GridLayoutGroup>();
            var card = Screen("ShopItem", "NameBack", "NameBack/Text=M4", "TypeText=Rifle", "BuyUI", "BuyUI/Price/Coins=500", "Owned/Image", "Owned/Text=Owned");
            card.AddComponent<Image>();
            var screens = new[] { shop, card };
            foreach (var s in screens) s.AddComponent<bl_LansaFenShopTheme>();
            return screens;
        }

        [Fact]
        public void ShopThemeLaysOutTheShopItsPopupsAndSingleCardsWithItsLoadedAssets()
        {
            var assets = Assets();
            var s = Shop();
            Frames(1);
            var theme = s[0].GetComponent<bl_LansaFenShopTheme>();
            Assert.Same(assets.font, theme.tacticalFont);

            var left = s[0].transform.Find("Content/LeftPanel").GetComponent<Image>();
            Assert.Equal((assets.quad, Image.Type.Sliced, theme.panelCardDark), (left.sprite, left.type, left.color));
            Assert.Equal(new Vector2(340f, -115f), ((RectTransform)left.transform).sizeDelta);
            Assert.Same(assets.stroke, s[0].transform.Find("Content/LeftPanel/TacticalOutline").GetComponent<Image>().sprite);
            Assert.True(s[0].transform.Find("Content/LeftPanel/Preview").GetComponent<Image>().preserveAspect);
            Assert.Equal(theme.statFillDamage, Img(s[0], "Content/LeftPanel/InfoPanel/Field/Bar/Bar (1)"));
            Assert.Equal("ADQUIRIR ARMA", Tmp(s[0], "Content/LeftPanel/Buy Button/Text").text);
            Assert.Same(assets.font, Tmp(s[0], "Content/LeftPanel/Title/Text").font);

            var panel = s[0].transform.Find("Content/ShopPanel");
            Assert.Equal(new Vector2(385f, 40f), ((RectTransform)panel).offsetMin);
            Assert.Same(assets.quad, panel.GetComponent<Image>().sprite);
            Assert.Contains("MERCADO NEGRO", panel.Find("ShopPanelTacticalHeader").GetComponent<TextMeshProUGUI>().text);
            Assert.Equal("[ LOJA OFICIAL ]", Tmp(s[0], "Content/ShopPanel/Bottom/Shop/Text").text);
            Assert.Equal(theme.accentGold, s[0].transform.Find("Content/ShopPanel/Bottom/Coins").GetComponent<Outline>().effectColor);
            Assert.Equal(new Vector2(235f, 125f), panel.GetComponentInChildren<GridLayoutGroup>().cellSize);
            var template = panel.Find("Scroll View/Viewport/Content/ShopItem (Template)");
            Assert.Equal(theme.accentOrange, template.Find("Outline/Line").GetComponent<Image>().color);
            Assert.Equal(TextAlignmentOptions.MidlineLeft, template.Find("NameBack/Text").GetComponent<TextMeshProUGUI>().alignment);
            Assert.True(template.Find("Icon").GetComponent<Image>().preserveAspect);

            Assert.Contains("CONFIRMAÇÃO DE COMPRA", Tmp(s[0], "Checkout/Content/Panel/Purchase Info/Header").text);
            Assert.NotNull(s[0].transform.Find("Checkout/Content/Panel/ModalTopAccent"));
            Assert.Equal("[ CANCELAR ]", Tmp(s[0], "Checkout/Content/Cancel/Text").text);
            Assert.Equal(theme.accentGreen, s[0].transform.Find("After Purchase/Content").GetComponent<Outline>().effectColor);
            Assert.Equal("[ CONTINUAR ]", Tmp(s[0], "After Purchase/Content/Continue Button/Text").text);

            Assert.Equal(new Vector2(235f, 125f), ((RectTransform)s[1].transform).sizeDelta);
            Assert.Same(assets.quad, s[1].GetComponent<Image>().sprite);
            Assert.Equal(theme.accentGold, Tmp(s[1], "BuyUI/Price/Coins").color);
            Assert.Equal(8.5f, Tmp(s[1], "TypeText").fontSize);
            Assert.Equal("<color=#00FF9D><b>[ ADQUIRIDO ]</b></color>", Tmp(s[1], "Owned/Text").text);
            Assert.Same(assets.quad, s[1].transform.Find("Owned/Image").GetComponent<Image>().sprite);
        }

        [Fact]
        public void RunningEachThemeAgainLeavesOneOfEveryCreatedObject()
        {
            Assets();
            var screens = Cartoon().Concat(Unified()).Concat(Shop()).ToArray();
            var before = screens.Select(s => Count(s)).ToArray();
            Frames(1);
            foreach (var s in screens) { s.SetActive(false); s.SetActive(true); }
            Frames(1);
            Assert.Equal(before, screens.Select(s => Count(s)));
            foreach (var t in screens.SelectMany(s => s.GetComponentsInChildren<Transform>(true)))
            {
                Assert.True(t.GetComponents<Shadow>().Length <= 1, t.name);
                Assert.Equal(t.childCount, Enumerable.Range(0, t.childCount).Select(i => t.GetChild(i).name).Distinct().Count());
            }
        }

        static (int, int) Count(GameObject root) { return (root.GetComponentsInChildren<Transform>(true).Length, root.GetComponentsInChildren<Shadow>(true).Length); }
    }
}
