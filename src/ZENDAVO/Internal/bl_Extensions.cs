using Photon.Realtime;

/// <summary>
/// Reads the match values the game keeps in the Photon room and player properties.
/// </summary>
public static class bl_Extensions
{
    /// <summary>Room keys of each team's score, player keys of the team and the score.</summary>
    public const string Team1ScoreKey = "Team1Score";
    public const string Team2ScoreKey = "Team2Score";
    public const string PlayerTeamKey = "Team";
    public const string PlayerScoreKey = "Score";
    /// <summary>Room key of the game mode, a GameMode number.</summary>
    public const string GameModeKey = "rGm";

    /// <summary>The team's score in the room; 0 when none is stored (and for Team.All).</summary>
    public static int GetRoomScore(this Room room, Team team)
    {
        string key = team == Team.Team1 ? Team1ScoreKey : team == Team.Team2 ? Team2ScoreKey : null;
        if (key == null) return 0;
        object score = room.CustomProperties[key];
        return score is int i ? i : 0;
    }

    /// <summary>The player's team; Team.All when the player has none.</summary>
    public static Team GetPlayerTeam(this Player player)
    {
        object team = player.CustomProperties[PlayerTeamKey];
        return team is int i ? (Team)i : Team.All;
    }

    /// <summary>True for the local player and for a player of the local player's team (none is in Team.All).</summary>
    public static bool isTeamMate(this Player player)
    {
        if (player.ActorNumber == Photon.Pun.PhotonNetwork.LocalPlayer.ActorNumber) return true;
        Team team = player.GetPlayerTeam();
        return team != Team.All && team == Photon.Pun.PhotonNetwork.LocalPlayer.GetPlayerTeam();
    }

    /// <summary>Runs the action after that many seconds, on the behaviour's frame loop (not if it is disabled first).</summary>
    public static void InvokeAfter(this UnityEngine.MonoBehaviour behaviour, float seconds, System.Action action)
    {
        behaviour.StartCoroutine(WaitAndInvoke(seconds, action));
    }

    private static System.Collections.IEnumerator WaitAndInvoke(float seconds, System.Action action)
    {
        yield return new UnityEngine.WaitForSeconds(seconds);
        action();
    }

    /// <summary>The room's game mode; TDM when the room names none.</summary>
    public static GameMode GetGameMode(this Room room)
    {
        object mode = room.CustomProperties[GameModeKey];
        return mode is int i ? (GameMode)i : GameMode.TDM;
    }

    /// <summary>The player with the highest score (the first of equals); null for no players.</summary>
    public static Player GetPlayerWithHighestScore(this Player[] players)
    {
        Player best = null;
        int bestScore = 0;
        foreach (Player p in players)
        {
            int score = p.CustomProperties[PlayerScoreKey] is int i ? i : 0;
            if (best == null || score > bestScore)
            {
                best = p;
                bestScore = score;
            }
        }
        return best;
    }

    /// <summary>PlayerPrefs key of the class chosen in the loadout menu.</summary>
    public const string PlayerClassKey = "player.class";

    /// <summary>The class saved from the loadout menu; the first class when none was saved.</summary>
    public static ZENDAVO.Internal.Structures.PlayerClass GetSavePlayerClass()
    {
        return (ZENDAVO.Internal.Structures.PlayerClass)UnityEngine.PlayerPrefs.GetInt(PlayerClassKey, 0);
    }

    public static void SavePlayerClass(ZENDAVO.Internal.Structures.PlayerClass playerClass)
    {
        UnityEngine.PlayerPrefs.SetInt(PlayerClassKey, (int)playerClass);
    }
}
