// Stand-in for the game's news script (php/bl_News.php), called by bl_GameNews and the admin news
// tools. Every call carries `hash`, the shared API token (configuration key ApiToken, by default the
// APIToken of src/Resources/LoginDataBasePro.json); a wrong one is refused with 401.
//   type 2, list: `max`; answers the newest `max` posts not expired, oldest first, as a bare JSON array
//           [{"id","title","short_body","action_id","action_data","end_date","img_url"}], or 204 when none.
//   type 1, create / type 4, edit (`id`): `title`, `short_body`, `action_id`, `action_data`, `end_date`
//           (a day count: <= 0 never expires and is kept as "0", else the UTC date now + days,
//           "yyyy-MM-dd"), `image_url`; an uploaded file `newImg` is saved under img/news/ and its file
//           name becomes img_url instead. Answers "done" (edit of an unknown id: 404).
//   type 3, delete: `id`; answers "done" (unknown id: 404).
// GET /php/img/news/NAME serves an uploaded image.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

public static class News
{
    public const string DefaultApiToken = "local-api-token";

    public static void Map(WebApplication app)
    {
        string apiToken = app.Configuration["ApiToken"] ?? DefaultApiToken;

        app.MapPost("/php/bl_News.php", async (HttpRequest req, NewsStore store) =>
        {
            if (!req.HasFormContentType) return Results.Text("form expected", statusCode: 400);
            var form = await req.ReadFormAsync();
            if (form["hash"] != apiToken) return Results.Text("invalid token", statusCode: 401);
            switch ((string)form["type"])
            {
                case "1": return await Save(store, form, null);
                case "2": return List(store, form["max"]);
                case "3":
                    if (!int.TryParse(form["id"], out int deleteId)) return Results.Text("bad id", statusCode: 400);
                    return store.Remove(deleteId) ? Results.Text("done") : Results.Text("no such post", statusCode: 404);
                case "4":
                    if (!int.TryParse(form["id"], out int editId)) return Results.Text("bad id", statusCode: 400);
                    var post = store.Find(editId);
                    if (post == null) return Results.Text("no such post", statusCode: 404);
                    return await Save(store, form, post);
                default: return Results.Text("unknown type", statusCode: 400);
            }
        });

        app.MapGet("/php/img/news/{file}", (string file, NewsStore store) =>
        {
            var image = store.Image(file);
            return image == null ? Results.NotFound() : Results.Bytes(image.Data, image.ContentType);
        });
    }

    static IResult List(NewsStore store, string max)
    {
        if (!int.TryParse(max, out int count)) return Results.Text("bad max", statusCode: 400);
        var posts = store.Current(DateTime.UtcNow.Date, count);
        if (posts.Count == 0) return Results.NoContent();
        var list = new JsonArray(posts.Select(p => (JsonNode)new JsonObject
        {
            ["id"] = p.ID,
            ["title"] = p.Title,
            ["short_body"] = p.ShortBody,
            ["action_id"] = p.ActionID,
            ["action_data"] = p.ActionData,
            ["end_date"] = p.EndDate,
            ["img_url"] = p.ImgUrl,
        }).ToArray());
        return Results.Text(list.ToJsonString(), "application/json");
    }

    /// <summary>Creates a post (edit null) or overwrites the one being edited with the form's fields.</summary>
    static async Task<IResult> Save(NewsStore store, IFormCollection form, NewsPost edit)
    {
        string title = form["title"];
        if (string.IsNullOrEmpty(title)) return Results.Text("title is required", statusCode: 400);
        if (!int.TryParse(form["action_id"], out int actionId) || !int.TryParse(form["end_date"], out int days))
            return Results.Text("bad action_id or end_date", statusCode: 400);

        string imgUrl = form["image_url"];
        var upload = form.Files["newImg"];
        if (upload != null)
        {
            string fileName = Path.GetFileName(upload.FileName);
            if (string.IsNullOrEmpty(fileName)) return Results.Text("bad image name", statusCode: 400);
            using var data = new MemoryStream();
            await upload.CopyToAsync(data);
            store.SaveImage(fileName, new NewsImage { Data = data.ToArray(), ContentType = upload.ContentType ?? "application/octet-stream" });
            imgUrl = fileName;
        }

        lock (store.Gate)
        {
            var post = edit ?? new NewsPost();
            post.Title = title;
            post.ShortBody = form["short_body"].ToString();
            post.ActionID = actionId;
            post.ActionData = form["action_data"].ToString();
            post.EndDate = days <= 0 ? "0" : DateTime.UtcNow.AddDays(days).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            post.ImgUrl = imgUrl ?? "";
            if (edit == null) store.Add(post);
        }
        return Results.Text("done");
    }
}
