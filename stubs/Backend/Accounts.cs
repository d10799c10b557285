// Stand-in for the game's account service (php/bl_Account.php), called by bl_DataBase. Every call
// carries the session (`hash` + `hashparm`, see Store.Authorize) and the secure fields `id` and `type`:
//   type 1, save metadata: `data` = the metadata JSON object; answers "done".
//   type 2, change coins: `coins` (amount >= 0), `coinid`, `op` (0 add, 1 subtract; a balance never goes
//           below 0: 409); answers "done".
// A missing or wrong session is refused with 401.
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

public static class Accounts
{
    public static void Map(WebApplication app)
    {
        app.MapPost("/php/bl_Account.php", async (HttpRequest req, Store store) =>
        {
            if (!req.HasFormContentType) return Results.Text("form expected", statusCode: 400);
            var form = await req.ReadFormAsync();
            var a = store.Authorize(form);
            if (a == null) return Results.Text("invalid session", statusCode: 401);
            switch (Secure.Field(form, "type"))
            {
                case "1": return SaveMetaData(store, a, Secure.Field(form, "data"));
                case "2": return ChangeCoins(store, a, Secure.Field(form, "coins"), Secure.Field(form, "coinid"), Secure.Field(form, "op"));
                default: return Results.Text("unknown type", statusCode: 400);
            }
        });
    }

    static IResult SaveMetaData(Store store, Account a, string data)
    {
        JsonNode node;
        try { node = data == null ? null : JsonNode.Parse(data); } catch (JsonException) { node = null; }
        if (!(node is JsonObject)) return Results.Text("metadata must be a JSON object", statusCode: 400);
        lock (store.Gate) a.MetaData = node.ToJsonString();
        return Results.Text("done");
    }

    static IResult ChangeCoins(Store store, Account a, string coins, string coinId, string op)
    {
        if (!int.TryParse(coins, out int amount) || amount < 0 || !int.TryParse(coinId, out int id) || id < 0 || id >= Store.CoinTypes || (op != "0" && op != "1"))
            return Results.Text("bad coin change", statusCode: 400);
        lock (store.Gate)
        {
            long next = op == "0" ? (long)a.Coins[id] + amount : (long)a.Coins[id] - amount;
            if (next < 0 || next > int.MaxValue) return Results.Text("not enough coins", statusCode: 409);
            a.Coins[id] = (int)next;
            return Results.Text("done");
        }
    }
}
