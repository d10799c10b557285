using System;
using System.Collections.Generic;

/// <summary>
/// The user's battle pass progress in a season, kept in the user metadata.
/// </summary>
[Serializable]
public class SeasonInfo
{
    public int PassXP;
    /// <summary>1 when the user has bought the premium pass of the season.</summary>
    public int Pass;
    public int CurrentSeason;
    /// <summary>Whether each level's coin pack was claimed, by level (index = LevelID - 1).</summary>
    public List<bool> Claims = new List<bool>();
}
