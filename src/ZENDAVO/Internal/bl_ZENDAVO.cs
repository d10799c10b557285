/// <summary>
/// Shortcuts to the game's shared data.
/// </summary>
public static class bl_ZENDAVO
{
    /// <summary>
    /// The coins of the game, looked up by coin ID.
    /// </summary>
    public static class Coins
    {
        /// <summary>The coin with that ID, or null when there is none.</summary>
        public static bl_CoinData GetCoinData(int coinID)
        {
            var settings = bl_CoinsSettings.Instance;
            if (settings == null || coinID < 0 || coinID >= settings.Coins.Count) return null;
            return settings.Coins[coinID];
        }

        /// <summary>The ID of the coin, or -1 when it isn't one of the game's coins.</summary>
        public static int GetCoinID(bl_CoinData coin)
        {
            var settings = bl_CoinsSettings.Instance;
            return settings == null || coin == null ? -1 : settings.Coins.IndexOf(coin);
        }
    }

    /// <summary>
    /// The player on this machine.
    /// </summary>
    public static class LocalPlayer
    {
        /// <summary>
        /// The signed-in player's stats, kept with the account.
        /// </summary>
        public static class Stats
        {
            /// <summary>The score of every match played (the level system's XP); 0 when nobody is signed in.</summary>
            public static int GetAllTimeScore()
            {
                return bl_DataBase.IsUserLogged ? bl_DataBase.GetLocalUserMetaData().rawData.Score : 0;
            }
        }

        /// <summary>True while the local player's character is in the match (bl_GameManager).</summary>
        public static bool IsAlive
        {
            get { return bl_GameManager.Instance != null && bl_GameManager.Instance.LocalPlayer != null; }
        }

        /// <summary>The view id of the local player's character; 0 when there is none.</summary>
        public static int ViewID
        {
            get { return bl_GameManager.LocalPlayerViewID; }
        }

        /// <summary>The local player as an actor of the match; null outside one.</summary>
        public static ZENDAVOPlayer ZENDAVOActor
        {
            get { return bl_GameManager.Instance != null ? bl_GameManager.Instance.LocalActor : null; }
        }
    }
}
