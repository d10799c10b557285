/*
 * Serializable pairing of a shop category's display name and item type.
 */
using ZENDAVO.Shop;
using System;
using UnityEngine;

namespace ZENDAVO.Shop
{
    [Serializable]
    public class ShopCategoryInfo
    {
        public string Name;
        public ShopItemType itemType;
    }
}
