using UnityEngine;

/// <summary>
/// A bot of the match, with its team.
/// </summary>
public class bl_AIShooter : MonoBehaviour
{
    public Team AITeam = Team.All;

    /// <summary>True when the bot plays on the local player's team (nobody does in Team.All).</summary>
    public bool isTeamMate
    {
        get { return AITeam != Team.All && AITeam == bl_PhotonNetwork.LocalPlayer.GetPlayerTeam(); }
    }
}
