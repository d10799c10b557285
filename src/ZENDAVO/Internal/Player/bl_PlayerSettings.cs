using UnityEngine;

/// <summary>
/// Settings of a player's character, among them its team.
/// </summary>
public class bl_PlayerSettings : MonoBehaviour
{
    public Team PlayerTeam = Team.All;

    /// <summary>True when the character plays on the local player's team (nobody does in Team.All).</summary>
    public bool isTeamMate
    {
        get { return PlayerTeam != Team.All && PlayerTeam == bl_PhotonNetwork.LocalPlayer.GetPlayerTeam(); }
    }
}
