/// <summary>
/// Shortcuts to the game's shared data.
/// </summary>
public static class bl_ZENDAVO
{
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
    }
}
