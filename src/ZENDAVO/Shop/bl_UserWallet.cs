/// <summary>
/// The signed-in user's coins, as the account holds them.
/// </summary>
public static class bl_UserWallet
{
    /// <summary>
    /// Whether the signed-in user holds at least price coins of that coin.
    /// </summary>
    public static bool HasFundsFor(int price, bl_CoinData coin)
    {
        if (!bl_DataBase.IsUserLogged) return false;
        int coinID = bl_ZENDAVO.Coins.GetCoinID(coin);
        int[] coins = bl_DataBase.Instance.LocalUser.Coins;
        return coinID >= 0 && coins != null && coinID < coins.Length && coins[coinID] >= price;
    }
}
