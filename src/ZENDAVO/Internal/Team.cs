/// <summary>
/// The side a player plays on. The code names the two sides three ways (Team1/Alpha/TeamA and
/// Team2/Beta/TeamB); each pair is one value, so (int)team is 1 or 2 whatever the spelling.
/// </summary>
public enum Team
{
    All = 0,
    Team1 = 1,
    Alpha = 1,
    TeamA = 1,
    Team2 = 2,
    Beta = 2,
    TeamB = 2,
}
