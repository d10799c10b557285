/// <summary>
/// The game modes a room can be played in; a room keeps its mode as this number under "rGm".
/// </summary>
public enum GameMode
{
    TDM,
    DM,
    CP,
    GUN,
    SND,
    MF,
}
