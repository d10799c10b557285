using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

/// <summary>
/// The shop's settings: its catalogue and coin packs. The asset is Resources/ShopData.
/// </summary>
public class bl_ShopData : ScriptableObject
{
    public List<bl_ShopItemData> ShopItems = new List<bl_ShopItemData>();
    public List<bl_CoinsPack> CoinsPacks = new List<bl_CoinsPack>();

    /// <summary>Raised when an item was bought and the user's purchases hold it.</summary>
    public static Action onItemPurchased;

    public static bl_ShopData Instance => Resources.Load<bl_ShopData>("ShopData");

    /// <summary>
    /// The purchase list as the shop script stores it: "TypeID,ID" for each item, joined by '-'.
    /// </summary>
    public static string CompilePurchases(List<bl_ShopPurchase> purchases)
    {
        return string.Join("-", purchases.Select(x => x.TypeID.ToString(CultureInfo.InvariantCulture) + "," + x.ID.ToString(CultureInfo.InvariantCulture)));
    }
}
