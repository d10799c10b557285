using System;
using ZENDAVO.Addon.Clan;

/// <summary>
/// The signed-in account, filled from the sign-in answer.
/// </summary>
[Serializable]
public class LoginUserInfo
{
    public int ID;
    public string LoginName;
    /// <summary>Balance of each coin type by coin ID.</summary>
    public int[] Coins = new int[0];
    public bl_UserMetaData metaData = new bl_UserMetaData();
    public bl_UserShopData ShopData = new bl_UserShopData();
    /// <summary>The account's clan; ID -1 when it has none.</summary>
    public bl_ClanInfo Clan = new bl_ClanInfo();
}
