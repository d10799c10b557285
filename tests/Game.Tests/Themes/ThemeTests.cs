/*
 * Checks the lobby's theme components by loading the shipped lobby prefab, opening its themed
 * windows, and reading colours, fonts, sprites, texts and layout sizes at fixed child paths.
 * Lobby() is the shared setup that every test calls first. Img, Tmp, Drawn and Count read values
 * from the built hierarchy. A path that no longer exists makes Find return null, so the test fails
 * with an exception and not with a failed assertion. The last test opens every screen a second
 * time and checks that no theme object or Shadow is added again.
 */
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
        /// <summary>
        /// xUnit builds a new instance for each test, so Boot("Menu") runs again before every fact.
        /// </summary>
        public ThemeTests() { Boot("Menu"); }

        /// <summary>The shipped lobby with its themed windows opened once each, as its tabs do (the Barracks holds the
        /// Ranking and Clan screens).</summary>
        static Transform Lobby()
        {
            // The lobby is instantiated fresh in each test, so objects that an earlier test
            // created are never carried over.
            var lobby = Object.Instantiate(Resources.Load<GameObject>("Lobby/Lobby")).GetComponent<bl_LobbyUI>();
            Frames(1);
            // Windows are opened in this fixed order, one frame apart, so each theme has a frame
            // to apply itself. Barracks is therefore the window left open when Lobby returns.
            foreach (var w in new[] { "shop", "profile", "barracks" }) { lobby.ChangeWindow(w); Frames(1); }
            return lobby.transform;
        }

        /// <summary>
        /// Transform.Find accepts a slash-separated path below root and returns null when the path
        /// is missing, so GetComponent then throws.
        /// </summary>
        static Color Img(Transform root, string path) { return root.Find(path).GetComponent<Image>().color; }
        static TextMeshProUGUI Tmp(Transform root, string path) { return root.Find(path).GetComponent<TextMeshProUGUI>(); }

        [Fact]
        public void CartoonThemeRecoloursTheScreensPickedByNameWhereTheTacticalThemesLeaveThem()
        {
            var l = Lobby();
            var profile = l.Find("Windows/Profile/Account/Window");
            // Colours are compared with Assert.Equal, which uses Unity's Color equality.
            Assert.Equal(C.CardBlue, Img(profile, "TopBar"));
            Assert.Equal(C.CardYellow, Img(profile, "AvatarFrame"));
            Assert.Equal(C.TextWhite, Tmp(profile, "TopBar/Title").color);
            // An effect distance of (3, -3) offsets the shadow three units right and three units
            // down.
            Assert.Equal(new Vector2(3f, -3f), profile.Find("TopBar/Title").GetComponent<Shadow>().effectDistance);
            Assert.Equal(new Vector2(3f, -3f), l.Find("Windows/Barracks/Windows/Ranking/Content/Ranking/Panel/TopBanner/Text").GetComponent<Shadow>().effectDistance);
            // The clan row "Top (1)" and the shop title both expect the dark text colour, not the
            // white text colour used on the profile bar.
            Assert.Equal(C.TextDark, Tmp(l, "Windows/Barracks/Windows/Clan/Clan UI/Windows/Clans/TopClans/Top (1)/Name").color);
            Assert.Equal(C.TextDark, Tmp(l, "Windows/Shop/Content/LeftPanel/Title/Text").color);
        }

        [Fact]
        public void UnifiedThemeFindsTheLoadedAssetsAndRestylesEachScreenByItsChildPaths()
        {
            var l = Lobby();
            var profile = l.Find("Windows/Profile");
            var theme = profile.GetComponent<bl_LansaFenUnifiedTheme>();
            // Assert.Same checks reference identity, so the theme must hold the exact asset
            // instance that Resources.Load returns.
            Assert.Same(Resources.Load<TMP_FontAsset>("Fonts/Khula-Bold SDF"), theme.tacticalFont);
            Assert.Same(Resources.Load<Sprite>("UI/quad-side-45"), theme.chamferSprite);
            Assert.Same(Resources.Load<Sprite>("UI/quad-side-stroke-45px"), theme.chamferStroke);

            var name = Tmp(profile, "Account/Window/Name");
            Assert.Same(theme.tacticalFont, name.font);
            // Comparing tuples checks size and colour in one assertion.
            Assert.Equal((18f, theme.accentOrange), (name.fontSize, name.color));
            Assert.Equal(theme.bgObsidian, Img(profile, "Account/Window"));
            Assert.Equal(theme.accentOrange, Img(profile, "Account/Window/TacticalHorizonLine"));
            Assert.Equal("[ DESCONECTAR ]", Tmp(profile, "Account/Window/Sign Out/Text").text);
            // Both stat cards are read and compared as an ordered pair: Card0 must hold the first
            // label and Card1 the second.
            Assert.Equal(new[] { "[ PONTUAÇÃO ]", "[ ABATES ]" }, new[] { Tmp(profile, "Account/Window/Layout/Card0/Name (1)").text, Tmp(profile, "Account/Window/Layout/Card1/Name (1)").text });

            var ranking = l.Find("Windows/Barracks/Windows/Ranking/Content/Ranking/Panel");
            Assert.Contains("TOP OPERADORES // LEADERBOARD", Tmp(ranking, "TopBanner/Text").text);
            Assert.Equal("[ OPERADOR ]", Tmp(ranking, "RankingInfo/Name").text);
            // This object is only checked for existence, so its name must stay exactly as written.
            Assert.NotNull(ranking.Find("RankingGoldHorizon"));
            Assert.NotNull(l.Find("Windows/Barracks/Windows/Clan/Clan UI/Windows/Clans/TopClans/Top (1)/ClanTopStripe"));

            var shop = l.Find("Windows/Shop");
            Assert.NotNull(shop.Find("Checkout/Content/Panel/CheckoutTopStripe"));
            Assert.Equal("ADQUIRIR >>", Tmp(shop, "Coins Pack Window/Content/Panel/Panel/Coin Pack/Buy Button/Text").text);
        }

        [Fact]
        public void ShopThemeLaysOutTheShopItsPopupsAndItsCardsWithTheLoadedAssets()
        {
            var shop = Lobby().Find("Windows/Shop");
            var theme = shop.GetComponent<bl_LansaFenShopTheme>();
            var quad = Resources.Load<Sprite>("UI/quad-side-45");
            Assert.Same(Resources.Load<TMP_FontAsset>("Fonts/Khula-Bold SDF"), theme.tacticalFont);

            var left = shop.Find("Content/LeftPanel").GetComponent<Image>();
            // The left panel must use the chamfer sprite with Sliced drawing, so the sprite's
            // corners keep their shape while the panel stretches.
            Assert.Equal((quad, Image.Type.Sliced, theme.panelCardDark), (left.sprite, left.type, left.color));
            Assert.Equal(new Vector2(340f, -115f), ((RectTransform)left.transform).sizeDelta);
            Assert.Same(theme.chamferStroke, shop.Find("Content/LeftPanel/TacticalOutline").GetComponent<Image>().sprite);
            Assert.True(shop.Find("Content/LeftPanel/Preview").GetComponent<Image>().preserveAspect);
            Assert.Equal(theme.statFillDamage, Img(shop, "Content/LeftPanel/InfoPanel/Field/Bar/Bar (1)"));
            Assert.Equal("ADQUIRIR ARMA", Tmp(shop, "Content/LeftPanel/Buy Button/Text").text);
            Assert.Same(theme.tacticalFont, Tmp(shop, "Content/LeftPanel/Title/Text").font);

            var panel = shop.Find("Content/ShopPanel");
            // offsetMin (385, 40) places the panel's lower-left corner 385 units right of and 40
            // units above its anchors.
            Assert.Equal(new Vector2(385f, 40f), ((RectTransform)panel).offsetMin);
            Assert.Same(quad, panel.GetComponent<Image>().sprite);
            Assert.Contains("MERCADO NEGRO", panel.Find("ShopPanelTacticalHeader").GetComponent<TextMeshProUGUI>().text);
            Assert.Equal("[ LOJA OFICIAL ]", Tmp(panel, "Bottom/Shop/Text").text);
            Assert.Equal(theme.accentGold, panel.Find("Bottom/Coins").GetComponent<Outline>().effectColor);
            // Passing true lets inactive objects be found. The grid's cell size must match the
            // card template's sizeDelta checked below, at 235 × 125.
            Assert.Equal(new Vector2(235f, 125f), panel.GetComponentInChildren<GridLayoutGroup>(true).cellSize);

            var card = panel.Find("Scroll View/Viewport/Content/ShopItem (Template)");
            Assert.Equal(new Vector2(235f, 125f), ((RectTransform)card).sizeDelta);
            Assert.Same(quad, card.GetComponent<Image>().sprite);
            Assert.Equal(theme.accentOrange, Img(card, "Outline/Line"));
            Assert.Equal(TextAlignmentOptions.MidlineLeft, Tmp(card, "NameBack/Text").alignment);
            Assert.True(card.Find("Icon").GetComponent<Image>().preserveAspect);
            Assert.Equal(theme.accentGold, Tmp(card, "BuyUI/Prices/Coins").color);
            Assert.Equal(8.5f, Tmp(card, "TypeText").fontSize);
            // The whole rich-text string, tags included, must match character for character.
            Assert.Equal("<color=#00FF9D><b>[ ADQUIRIDO ]</b></color>", Tmp(card, "Owned/Text").text);
            Assert.Same(quad, card.Find("Owned/Image").GetComponent<Image>().sprite);

            Assert.Contains("CONFIRMAÇÃO DE COMPRA", Tmp(shop, "Checkout/Content/Panel/Purchase Info/Header").text);
            Assert.NotNull(shop.Find("Checkout/Content/Panel/ModalTopAccent"));
            Assert.Equal("[ CANCELAR ]", Tmp(shop, "Checkout/Content/Cancel/Text").text);
            Assert.Equal(theme.accentGreen, shop.Find("After Purchase/Content").GetComponent<Outline>().effectColor);
            Assert.Equal("[ CONTINUAR ]", Tmp(shop, "After Purchase/Content/Continue Button/Text").text);
        }

        /// <summary>The colour on screen: the graphic's own colour tinted by its button's state.</summary>
        static Color Drawn(Transform t)
        {
            // The Image colour is read from the component and its tint is read from the
            // CanvasRenderer. A Selectable's colour-tint transition sets the second one.
            var g = t.GetComponent<Image>();
            Color a = g.color, b = g.canvasRenderer.GetColor();
            // The two colours are multiplied channel by channel. For example, an alpha of 0.9
            // times a renderer alpha of 1 draws at 0.9.
            return new Color(a.r * b.r, a.g * b.g, a.b * b.b, a.a * b.a);
        }

        [Fact]
        public void ShopButtonsAndTabsShowTheirChosenColoursAndTheirHover()
        {
            var l = Lobby();
            // Lobby() leaves Barracks open, so the shop is opened again here before its tint is
            // read.
            l.GetComponent<bl_LobbyUI>().ChangeWindow("shop");
            Frames(1);
            var bottom = l.Find("Windows/Shop/Content/ShopPanel/Bottom");
            Assert.Equal(new Color(0.12f, 0.15f, 0.2f, 0.9f), Drawn(bottom.Find("Coins")));
            var tab = bottom.Find("Shop");
            // At rest, the tab draws darker than the Coins button.
            Assert.Equal(new Color(0.09f, 0.115f, 0.155f, 0.9f), Drawn(tab));
            // Hovering through UiInput triggers the tab's highlight transition. The next line
            // expects a lighter, more opaque colour.
            StandIn.UiInput.Hover(tab.gameObject);
            Assert.Equal(new Color(0.18f, 0.23f, 0.32f, 0.98f), Drawn(tab));
        }

        [Fact]
        public void OpeningEachThemedScreenAgainLeavesOneOfEveryCreatedObject()
        {
            var l = Lobby();
            var windows = l.Find("Windows");
            var before = Count(windows);
            var barracks = l.GetComponentInChildren<bl_BarracksWindow>();
            // Each Barracks sub-window is reopened first, then each lobby window, so every theme
            // runs a second time on an already themed hierarchy.
            foreach (var w in new[] { "ranking", "clan", "identity" }) { barracks.OpenWindow(w); Frames(1); }
            foreach (var w in new[] { "shop", "profile", "barracks" }) { l.GetComponent<bl_LobbyUI>().ChangeWindow(w); Frames(1); }
            // If a theme added objects or Shadows again on the second run, the counts would grow
            // and this assertion would fail.
            Assert.Equal(before, Count(windows));
            foreach (var t in windows.GetComponentsInChildren<Transform>(true))
            {
                // Outline derives from Shadow, so a transform carrying both a Shadow and an
                // Outline also fails this check.
                Assert.True(t.GetComponents<Shadow>().Length <= 1, t.name);
                // Rows that a list makes from its template are clones; a theme's own objects are made once.
                var names = Enumerable.Range(0, t.childCount).Select(i => t.GetChild(i).name).Where(n => !n.EndsWith("(Clone)")).ToList();
                // Among children that are not clones, any repeated name means an object was
                // created twice.
                Assert.Equal(names.Count, names.Distinct().Count());
            }
        }

        /// <summary>
        /// Both counts include inactive objects, so hidden windows are counted too.
        /// </summary>
        static (int, int) Count(Transform root) { return (root.GetComponentsInChildren<Transform>(true).Length, root.GetComponentsInChildren<Shadow>(true).Length); }
    }
}
