// Stand-in for the game's season service (php/bl_CompSeason.php), called by bl_CompetitiveSeason with the form
// fields `action`, `userID`, `season` (the client's current season) and `hash` (that user's session token;
// else 401). A season's reward is for the season before it: the first request that names season S closes
// season S-1, and the first `top` accounts of the ranked standings at that moment (CompRanking.Standings) get
// the reward that CompSeason.json beside the program sets (`coins` of coin type `coinId`).
//   action check_rewards: answers "reward_pending", "reward_collected" or "no_reward".
//   action claim_reward: a pending reward's coins go to the account; answers "done", else "no_reward".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

public class CompSeasons
{
    /// <summary>The reward of a closed season's best players, from CompSeason.json.</summary>
    public class Reward { public int top { get; set; } public int coinId { get; set; } public int coins { get; set; } }

    public readonly Reward SeasonReward = JsonSerializer.Deserialize<Reward>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "CompSeason.json")));
    /// <summary>Closed seasons: the rewarded account IDs, each with whether it has collected.</summary>
    public readonly Dictionary<int, Dictionary<int, bool>> Closed = new Dictionary<int, Dictionary<int, bool>>();
}

public static class CompSeason
{
    public static void Map(WebApplication app)
    {
        app.MapPost("/php/bl_CompSeason.php", async (HttpRequest req, Store store, CompSeasons seasons) =>
        {
            if (!req.HasFormContentType) return Results.Text("form expected", statusCode: 400);
            var form = await req.ReadFormAsync();
            if (!int.TryParse(form["userID"], out int id) || !int.TryParse(form["season"], out int season) || season < 1)
                return Results.Text("bad request", statusCode: 400);
            var a = store.Authorize(form);
            if (a == null) return Results.Text("invalid session", statusCode: 401);
            lock (seasons)
            {
                int ended = season - 1;
                if (ended >= 1 && !seasons.Closed.ContainsKey(ended))
                    seasons.Closed[ended] = CompRanking.Standings(store).Take(seasons.SeasonReward.top).ToDictionary(x => x.account.ID, x => false);
                bool rewarded = seasons.Closed.TryGetValue(ended, out var winners) && winners.ContainsKey(id);
                switch ((string)form["action"])
                {
                    case "check_rewards":
                        return Results.Text(!rewarded ? "no_reward" : winners[id] ? "reward_collected" : "reward_pending");
                    case "claim_reward":
                        if (!rewarded || winners[id]) return Results.Text("no_reward");
                        winners[id] = true;
                        lock (store.Gate) a.Coins[seasons.SeasonReward.coinId] += seasons.SeasonReward.coins;
                        return Results.Text("done");
                    default:
                        return Results.Text("unknown action", statusCode: 400);
                }
            }
        });
    }
}
