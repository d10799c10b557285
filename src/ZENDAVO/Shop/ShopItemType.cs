namespace ZENDAVO.Shop
{
    /// <summary>
    /// The kinds of item the shop sells; a purchase stores it as its TypeID.
    /// </summary>
    public enum ShopItemType
    {
        Weapon = 0,
        WeaponCamo = 1,
        CoinPack = 2,
    }
}
