/*
 * Opens the clan purchase panel and shows the creation price as coin buttons; the callback passes
 * the chosen coin ID to clan creation, then hides the panel.
 */
using UnityEngine;

namespace ZENDAVO.Addon.Clan
{
    public class bl_ClanPurchaseWindow : bl_ClanBase
    {
        [SerializeField] private GameObject content = null;
        [SerializeField] private bl_ClanCreation clanCreation = null;

        public bl_ClanPriceUI priceUI;

        public void Open()
        {
            content.SetActive(true);

            priceUI.ShowPricesButtons(ClanSettings.clanCreationPrice, (int coinID) =>
                {
                    clanCreation.Create(coinID);
                    content.SetActive(false);
                });
        }
    }
}
