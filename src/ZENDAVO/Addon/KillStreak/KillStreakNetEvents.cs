namespace ZENDAVO.Addon.KillStreak
{
    /// <summary>
    /// The "cmd" of a kill-streak network event. Execution must stay 0: the missile strike sends the plain number 0.
    /// </summary>
    public enum KillStreakNetEvents
    {
        Execution = 0,
        Finishing = 1,
    }
}
