namespace ZENDAVO.Addon.KillStreak
{
    /// <summary>
    /// The kill-streak abilities. Sent over the network as its number.
    /// </summary>
    public enum AbilityType
    {
        UAV = 0,
        MissileGust = 1,
        Helicopter = 2,
    }
}
