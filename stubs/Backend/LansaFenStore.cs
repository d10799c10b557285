// Stand-in for the game's PHP web backend: what php/api_lansafen.php keeps, in memory while the backend
// runs: the rooms reported for the admin panel, and each account's rank (EXP score, kills, deaths),
// ranked record (points, placements, history) and badge XP. The tables (ranks, medals, badge grades
// and the ranked rules) are the server's own content, in lansafen.json beside the program.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

public class LansaFenRoom
{
    public string Name, Map, Mode, Host, Status;
    public int Players, MaxPlayers;
    public DateTime Updated;
}

public class LansaFenRankedMatch
{
    public int ID, ScoreChange, ScoreAfter, Kills, Deaths, Headshots;
    public string Result, Mode, Map;
    public DateTime Date;
}

/// <summary>One account's records (changed under Store.Gate).</summary>
public class LansaFenPlayer
{
    public int Score, Kills, Deaths;
    public int RankScore, HighestScore, Placements, Wins, Losses, Draws, RankedKills, RankedDeaths, Headshots, Streak, BestStreak;
    /// <summary>Newest first.</summary>
    public List<LansaFenRankedMatch> History = new List<LansaFenRankedMatch>();
    public int[] BadgeXP = new int[5];
    public string SelectedBadge = "ASSAULT";
}

public class LansaFenTables
{
    public class Rank { public int level { get; set; } public string name { get; set; } public int score { get; set; } public int coins_bonus { get; set; } }
    public class Medal
    {
        public int id { get; set; } public string tier { get; set; } public int division { get; set; } public int score { get; set; } public string color { get; set; } public int coins_bonus { get; set; }
        public string Name => division > 0 ? tier + " " + division : tier;
    }
    public class RankedRules { public int start_score { get; set; } public int placements { get; set; } public int win { get; set; } public int win_bonus_max { get; set; } public int loss { get; set; } public int draw { get; set; } }
    public class BadgeRules
    {
        public string[] categories { get; set; } public string[] grade_names { get; set; } public int[] grade_xp { get; set; } public int[] grade_coins { get; set; } public int exp_bonus_per_grade { get; set; }
    }

    public List<Rank> Ranks { get; set; }
    public RankedRules Ranked { get; set; }
    public List<Medal> Medals { get; set; }
    public BadgeRules Badges { get; set; }

    /// <summary>The last entry whose threshold the value reaches (tables are in ascending order); the first for less.</summary>
    public static T Reached<T>(List<T> table, int value, Func<T, int> threshold)
    {
        T found = table[0];
        foreach (var t in table) if (value >= threshold(t)) found = t;
        return found;
    }

    public int Grade(int xp)
    {
        int grade = 0;
        for (int g = 1; g < Badges.grade_xp.Length; g++) if (xp >= Badges.grade_xp[g]) grade = g;
        return grade;
    }
}

public class LansaFenStore
{
    public readonly LansaFenTables Tables;
    public readonly Dictionary<string, LansaFenRoom> Rooms = new Dictionary<string, LansaFenRoom>(StringComparer.Ordinal);
    readonly Dictionary<int, LansaFenPlayer> players = new Dictionary<int, LansaFenPlayer>();
    public int NextMatchID = 1;

    public LansaFenStore()
    {
        Tables = JsonSerializer.Deserialize<LansaFenTables>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "lansafen.json")));
    }

    /// <summary>The account's records, made on first use (call under Store.Gate).</summary>
    public LansaFenPlayer Of(Account a)
    {
        if (!players.TryGetValue(a.ID, out var p))
        {
            p = new LansaFenPlayer { RankScore = Tables.Ranked.start_score, HighestScore = Tables.Ranked.start_score };
            players[a.ID] = p;
        }
        return p;
    }
}
