// Stand-in for the game's season script (php/Season.php), called by BattlePassManager with the form field
// type=3 (no session): answers the current season from Season.json beside the backend, as JSON:
//   {"Season":n,"Items":[{"ID","LevelID","BPItemType","Type","CoinType","ItemName","ScoreNeeded","Claimed":false}, ...],
//    "EndDate":"yyyy-MM-dd HH:mm:ss"}
// with the items sorted by level and LevelID = position + 1 (the client indexes claims both ways).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

public class Season
{
    public readonly object Gate = new object();
    public int Number;
    public DateTime EndDate;
    /// <summary>The season's rewards as the data file lists them.</summary>
    public JsonArray Items = new JsonArray();

    public static Season Load(string file)
    {
        var node = JsonNode.Parse(File.ReadAllText(file));
        return new Season
        {
            Number = (int)node["Season"],
            EndDate = DateTime.Parse((string)node["EndDate"], CultureInfo.InvariantCulture),
            Items = node["Items"].AsArray(),
        };
    }

    public static void Map(WebApplication app)
    {
        app.MapPost("/php/Season.php", async (HttpRequest req, Season season) =>
        {
            if (!req.HasFormContentType) return Results.Text("form expected", statusCode: 400);
            var form = await req.ReadFormAsync();
            if (form["type"] != "3") return Results.Text("unknown type", statusCode: 400);
            return Results.Text(season.Answer().ToJsonString(), "application/json");
        });
    }

    JsonObject Answer()
    {
        lock (Gate)
        {
            var items = Items.Select(i => i.DeepClone().AsObject()).OrderBy(i => (int?)i["LevelID"] ?? int.MaxValue).ToList();
            for (int i = 0; i < items.Count; i++)
            {
                items[i]["LevelID"] = i + 1;
                items[i]["Claimed"] = false;
            }
            return new JsonObject
            {
                ["Season"] = Number,
                ["Items"] = new JsonArray(items.ToArray()),
                ["EndDate"] = EndDate.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
            };
        }
    }
}
