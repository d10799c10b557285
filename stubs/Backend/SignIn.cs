// Stand-in for the game's sign-in service (php/bl_Login.php): secure fields `name` and `password`.
// The first sign-in of a name creates the account; a wrong password is refused (401). The answer is
// the account as JSON: ID, LoginName, Coins, metaData, ShopData.ShopPurchases, Clan and the session Token.
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

public static class SignIn
{
    public static void Map(WebApplication app)
    {
        app.MapPost("/php/bl_Login.php", async (HttpRequest req, Store store) =>
        {
            if (!req.HasFormContentType) return Results.Text("form expected", statusCode: 400);
            var form = await req.ReadFormAsync();
            string name = Secure.Field(form, "name"), password = Secure.Field(form, "password");
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(password)) return Results.Text("name and password are required", statusCode: 400);
            Account a;
            lock (store.Gate)
            {
                a = store.Find(name) ?? store.Create(name, password);
                if (!store.CheckPassword(a, password)) return Results.Text("wrong password", statusCode: 401);
                store.NewSession(a);
            }
            return Results.Text(Answer(a).ToJsonString(), "application/json");
        });
    }

    public static JsonObject Answer(Account a)
    {
        return new JsonObject
        {
            ["ID"] = a.ID,
            ["LoginName"] = a.Name,
            ["Coins"] = new JsonArray(a.Coins.Select(c => (JsonNode)c).ToArray()),
            ["metaData"] = JsonNode.Parse(a.MetaData),
            ["ShopData"] = new JsonObject
            {
                ["ShopPurchases"] = new JsonArray(a.Purchases.Select(p => (JsonNode)new JsonObject { ["ID"] = p.ID, ["TypeID"] = p.TypeID }).ToArray()),
            },
            ["Clan"] = a.Clan != null ? Clans.Info(a.Clan) : new JsonObject { ["ID"] = a.ClanID },
            ["Token"] = a.Token,
        };
    }
}
