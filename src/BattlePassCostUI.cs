/*
 * Shows the pass price and its coin icon, read once at Start from BattlePassData.
 */
using Newtonsoft.Json.Linq;
using ZENDAVO.ULogin;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using TMPro;

public class BattlePassCostUI : MonoBehaviour
{
    public TMP_Text Cost;
    public Image Icon;

    void Start()
    {
        var data = BattlePassData.Instance;
        Cost.text = data.PassCost.ToString();
        Icon.sprite = bl_ZENDAVO.Coins.GetCoinData(data.PassCoinType).CoinIcon;
    }
}
