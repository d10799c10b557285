using UnityEngine;

/// <summary>
/// One actor of the match, a player or a bot: its object, where to aim at it and whether it is alive.
/// </summary>
public class ZENDAVOPlayer
{
    public Transform Actor;
    public Transform AimPosition;
    public bool isAlive;
    public bool isRealPlayer;
}
