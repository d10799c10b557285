using UnityEngine;

/// <summary>
/// Marks a scoreboard part with the team it stands for (Team.All in modes without teams).
/// </summary>
public class bl_GraphicTeamColor : MonoBehaviour
{
    public Team team = Team.All;
}
