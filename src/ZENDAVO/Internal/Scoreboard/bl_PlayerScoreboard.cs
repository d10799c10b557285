using System.Linq;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

/// <summary>
/// The match scoreboard: in modes without teams one table of every player, else a table per team
/// (TwoTeamScoreboards[0] Team A, [1] Team B). Rows are copies of playerscoreboardUIBinding.
/// </summary>
public class bl_PlayerScoreboard : bl_PhotonHelper
{
    public GameObject playerscoreboardUIBinding;
    public bl_PlayerScoreboardTableBase OneTeamScoreboard;
    public bl_PlayerScoreboardTableBase[] TwoTeamScoreboards;

    /// <summary>Rebuilds every table from the room's players, highest score first.</summary>
    public void ForceUpdateAll()
    {
        Player[] players = PhotonNetwork.PlayerList.OrderByDescending(p => p.CustomProperties[bl_Extensions.PlayerScoreKey] is int s ? s : 0).ToArray();
        if (isOneTeamMode)
        {
            if (OneTeamScoreboard != null) OneTeamScoreboard.SetPlayers(players, playerscoreboardUIBinding);
            return;
        }
        if (TwoTeamScoreboards == null) return;

        Team[] teams = { Team.TeamA, Team.TeamB };
        for (int i = 0; i < TwoTeamScoreboards.Length && i < teams.Length; i++)
        {
            if (TwoTeamScoreboards[i] != null)
                TwoTeamScoreboards[i].SetPlayers(players.Where(p => p.GetPlayerTeam() == teams[i]).ToArray(), playerscoreboardUIBinding);
        }
    }
}
