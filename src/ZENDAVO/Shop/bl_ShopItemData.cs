using System;
using UnityEngine;
using ZENDAVO.Shop;

/// <summary>
/// An item of the shop catalogue: its ID within its type and its icon (a sprite under Resources).
/// </summary>
[Serializable]
public class bl_ShopItemData
{
    public int ID;
    public ShopItemType Type;
    /// <summary>Resources path of the icon sprite.</summary>
    public string Icon;

    public Sprite GetIcon()
    {
        return Resources.Load<Sprite>(Icon);
    }
}
