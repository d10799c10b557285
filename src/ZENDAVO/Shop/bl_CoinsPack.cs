using System;

/// <summary>
/// A pack of coins the shop gives; a battle pass coin pack reward names it by its index in
/// bl_ShopData.CoinsPacks.
/// </summary>
[Serializable]
public class bl_CoinsPack
{
    public int Coins;

    public int GetCoins()
    {
        return Coins;
    }
}
