namespace ZENDAVO.Addon.KillStreak
{
    /// <summary>
    /// How many runs of the same ability may be active at once.
    /// </summary>
    public enum StackingRule
    {
        None = 0,
        OnlyOneActiveInGame = 1,
        OnlyOneActivePerPlayer = 2,
    }
}
