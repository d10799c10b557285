/// <summary>
/// Shortcuts to the game's state.
/// </summary>
public static class bl_ZENDAVO
{
    /// <summary>
    /// The local player's character in the current match (bl_GameManager).
    /// </summary>
    public static class LocalPlayer
    {
        /// <summary>True while the local player's character is in the match.</summary>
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
