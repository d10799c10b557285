// Stand-in for the game's clan script (php/bl_Clan.php, the Clans URL of the game's settings). Plain form
// fields; `hash` is the session token of the signed-in account (missing or unknown: 401), `type` the call:
//   type 1, clan data: `clanID`; answers "yes|ID|Name|Tag|Score|Members|LeaderID|LeaderName|Created|Mark1|Mark2|Mark3"
//           (marks: background, outline, symbol), or 404 "no" for an unknown clan.
//   type 2, create a clan: `name`, `tag` (required, no '|'), `coinID`, `mark1`..`mark3`. The price in that
//           coin (CreationPrice in clans.json beside the program; 0 or below: not sold for it, 400) is taken
//           from the account's coins (409 when short, or when the account already has a clan); the account
//           leads the new clan. Answers {"Paid":price,"Clan":{...}}, the price taken and the clan.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

public class Clan
{
    public int ID;
    public string Name;
    public string Tag;
    public int Score;
    public int[] Marks = new int[3];
    public Account Leader;
    public List<Account> Members = new List<Account>();
    public DateTime Created;
}

/// <summary>The clans, kept in memory while the backend runs (changed under Store.Gate), and the price of a new one.</summary>
public class ClanStore
{
    public readonly Dictionary<int, Clan> ByID = new Dictionary<int, Clan>();
    public int NextID = 1;
    public readonly int[] CreationPrice;

    public ClanStore()
    {
        var settings = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "clans.json")));
        CreationPrice = settings["CreationPrice"].AsArray().Select(p => (int)p).ToArray();
    }
}

public static class Clans
{
    public static void Map(WebApplication app)
    {
        app.MapPost("/php/bl_Clan.php", async (HttpRequest req, Store store, ClanStore clans) =>
        {
            if (!req.HasFormContentType) return Results.Text("form expected", statusCode: 400);
            var form = await req.ReadFormAsync();
            var a = store.Authorize(form);
            if (a == null) return Results.Text("invalid session", statusCode: 401);
            switch ((string)form["type"])
            {
                case "1": return ClanData(store, clans, form["clanID"]);
                case "2": return Create(store, clans, a, form);
                default: return Results.Text("unknown type", statusCode: 400);
            }
        });
    }

    /// <summary>The clan as the sign-in and creation answers carry it (bl_ClanInfo's fields).</summary>
    public static JsonObject Info(Clan c)
    {
        return new JsonObject
        {
            ["ID"] = c.ID,
            ["Name"] = c.Name,
            ["Tag"] = c.Tag,
            ["Score"] = c.Score,
            ["MarkLayer01"] = c.Marks[0],
            ["MarkLayer02"] = c.Marks[1],
            ["MarkLayer03"] = c.Marks[2],
        };
    }

    static IResult ClanData(Store store, ClanStore clans, string clanID)
    {
        lock (store.Gate)
        {
            if (!int.TryParse(clanID, out int id) || !clans.ByID.TryGetValue(id, out var c)) return Results.Text("no", statusCode: 404);
            return Results.Text(string.Join("|", "yes", c.ID, c.Name, c.Tag, c.Score, c.Members.Count, c.Leader.ID, c.Leader.Name,
                c.Created.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), c.Marks[0], c.Marks[1], c.Marks[2]));
        }
    }

    static IResult Create(Store store, ClanStore clans, Account a, IFormCollection form)
    {
        string name = ((string)form["name"] ?? "").Trim(), tag = ((string)form["tag"] ?? "").Trim();
        if (name.Length == 0 || tag.Length == 0 || name.Contains('|') || tag.Contains('|')) return Results.Text("a name and a tag without '|' are required", statusCode: 400);
        var marks = new int[3];
        for (int i = 0; i < 3; i++)
            if (!int.TryParse(form["mark" + (i + 1)], out marks[i])) return Results.Text("bad mark", statusCode: 400);
        if (!int.TryParse(form["coinID"], out int coin) || coin < 0 || coin >= Store.CoinTypes || coin >= clans.CreationPrice.Length || clans.CreationPrice[coin] <= 0)
            return Results.Text("a clan isn't sold for that coin", statusCode: 400);
        lock (store.Gate)
        {
            if (a.Clan != null) return Results.Text("already in a clan", statusCode: 409);
            int price = clans.CreationPrice[coin];
            if (a.Coins[coin] < price) return Results.Text("not enough coins", statusCode: 409);
            a.Coins[coin] -= price;
            var c = new Clan { ID = clans.NextID++, Name = name, Tag = tag, Marks = marks, Leader = a, Created = DateTime.UtcNow };
            c.Members.Add(a);
            clans.ByID[c.ID] = c;
            a.Clan = c;
            a.ClanID = c.ID;
            return Results.Text(new JsonObject
            {
                ["Paid"] = price,
                ["Clan"] = Info(c),
            }.ToJsonString(), "application/json");
        }
    }
}
