/// <summary>
/// Where the current match stands.
/// </summary>
public enum MatchState
{
    Waiting,
    Playing,
    Finished,
}
