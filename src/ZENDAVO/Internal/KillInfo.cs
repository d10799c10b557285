/// <summary>
/// One kill, as the game reports it with bl_EventHandler.onLocalKill.
/// </summary>
[System.Serializable]
public class KillInfo
{
}
