// Stand-in for the game's shop script (php/bl_Shop.php). The session (`hash` + `hashparm` "name", see
// Store.Authorize) and the secure fields `type`, `id`, `name`, `coins`, `coinid` and `line`:
//   type 0, purchase: `line` is the user's whole purchase list, "TypeID,ID" for each item joined by '-',
//           which becomes the account's; `coins` of coin `coinid` (the price, >= 0) are taken from the
//           account's balance, which never goes below 0 (409). Answers "done".
// A missing or wrong session is refused with 401.
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

public static class Shop
{
    public static void Map(WebApplication app)
    {
        app.MapPost("/php/bl_Shop.php", async (HttpRequest req, Store store) =>
        {
            if (!req.HasFormContentType) return Results.Text("form expected", statusCode: 400);
            var form = await req.ReadFormAsync();
            var a = store.Authorize(form);
            if (a == null || Secure.Field(form, "id") != a.ID.ToString()) return Results.Text("invalid session", statusCode: 401);
            if (Secure.Field(form, "type") != "0") return Results.Text("unknown type", statusCode: 400);
            var purchases = ParseLine(Secure.Field(form, "line") ?? "");
            if (purchases == null || !int.TryParse(Secure.Field(form, "coins"), out int price) || price < 0
                || !int.TryParse(Secure.Field(form, "coinid"), out int coinId) || coinId < 0 || coinId >= Store.CoinTypes)
                return Results.Text("bad purchase", statusCode: 400);
            lock (store.Gate)
            {
                if (a.Coins[coinId] < price) return Results.Text("not enough coins", statusCode: 409);
                a.Coins[coinId] -= price;
                a.Purchases = purchases;
            }
            return Results.Text("done");
        });
    }

    /// <summary>The purchases of a compiled line; null when it isn't one.</summary>
    static List<Purchase> ParseLine(string line)
    {
        var list = new List<Purchase>();
        if (line.Length == 0) return list;
        foreach (var part in line.Split('-'))
        {
            var p = part.Split(',');
            if (p.Length != 2 || !int.TryParse(p[0], out int typeId) || !int.TryParse(p[1], out int id)) return null;
            list.Add(new Purchase { ID = id, TypeID = typeId });
        }
        return list;
    }
}
