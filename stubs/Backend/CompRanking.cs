// Stand-in for the game's ranked leaderboard (php/bl_CompRanking.php), called by bl_CompetitiveLeaderboard
// with the form field `top` (how many, default 100). Answers the accounts that have played ranked (points,
// wins or losses in the metadata they saved: metaData.rawData.CompPoints/CompWins/CompLosses), most points
// first, at most `top` of them, as {"players":[{"name":"login","score":1234,"clan":"TAG"}, ...]} ("clan" empty
// without one); 204 when there are none.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

public static class CompRanking
{
    public static void Map(WebApplication app)
    {
        app.MapPost("/php/bl_CompRanking.php", async (HttpRequest req, Store store) =>
        {
            if (!req.HasFormContentType) return Results.Text("form expected", statusCode: 400);
            var form = await req.ReadFormAsync();
            int top = 100;
            string t = form["top"];
            if (!string.IsNullOrEmpty(t) && (!int.TryParse(t, out top) || top < 1)) return Results.Text("bad top", statusCode: 400);
            JsonNode[] players;
            lock (store.Gate)
                players = Standings(store).Take(top).Select(x => (JsonNode)new JsonObject { ["name"] = x.account.Name, ["score"] = x.points, ["clan"] = x.account.Clan?.Tag ?? "" }).ToArray();
            if (players.Length == 0) return Results.StatusCode(204);
            return Results.Text(new JsonObject { ["players"] = new JsonArray(players) }.ToJsonString(), "application/json");
        });
    }

    /// <summary>The accounts that have played ranked with their points, most points first (older accounts first on equal points).</summary>
    public static List<(Account account, int points)> Standings(Store store)
    {
        var list = new List<(Account, int)>();
        foreach (var a in store.All())
        {
            JsonNode raw;
            lock (store.Gate) { try { raw = JsonNode.Parse(a.MetaData)?["rawData"]; } catch (JsonException) { raw = null; } }
            int points = Int(raw, "CompPoints");
            if (points > 0 || Int(raw, "CompWins") > 0 || Int(raw, "CompLosses") > 0) list.Add((a, points));
        }
        return list.OrderByDescending(x => x.Item2).ToList();
    }

    static int Int(JsonNode raw, string name)
    {
        return raw?[name] is JsonValue v && v.TryGetValue(out int i) ? i : 0;
    }
}
