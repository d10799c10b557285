using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ZENDAVO.Addon.Clan
{
    /// <summary>
    /// The price buttons of a clan purchase: one per coin type the clan is sold for.
    /// </summary>
    public class bl_ClanPriceUI : MonoBehaviour
    {
        [SerializeField] private Transform buttonsPanel = null;
        /// <summary>Inactive button template under the panel, with a TextMeshProUGUI label.</summary>
        [SerializeField] private Button buttonTemplate = null;
        /// <summary>Name of each coin type shown beside its price (index = coin ID).</summary>
        public string[] coinNames = new string[] { "Credits", "Low-Coins" };

        public void ShowPricesButtons(int[] prices, Action<int> onSelectCoin)
        {
            // Buttons of an earlier opening go; the template stays.
            foreach (Transform child in buttonsPanel)
            {
                if (child != buttonTemplate.transform) Destroy(child.gameObject);
            }

            for (int coinID = 0; coinID < prices.Length; coinID++)
            {
                if (prices[coinID] <= 0) continue;

                int id = coinID;
                Button button = Instantiate(buttonTemplate, buttonsPanel);
                button.name = $"Price {coinID}";
                string coinName = coinID < coinNames.Length ? coinNames[coinID] : string.Empty;
                button.GetComponentInChildren<TextMeshProUGUI>(true).text = $"{prices[coinID]} {coinName}".Trim();
                button.onClick.AddListener(() => onSelectCoin?.Invoke(id));
                button.gameObject.SetActive(true);
            }
        }
    }
}
