// Stand-in for the host of the clan mark images (the game names a fixed image host; its setting
// ClanMarksHostPath points here instead): GET /assets/images/clan/[BG/|OUTLINE/|SYMBOL/]KEY.png answers
// the PNG of that name from the ClanMarks folder beside the program, 404 for any other.
using System;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

public static class ClanMarkImages
{
    static readonly Regex name = new Regex(@"^((BG|OUTLINE|SYMBOL)/)?[A-Za-z0-9_]+\.png$");

    public static void Map(WebApplication app)
    {
        app.MapGet("/assets/images/clan/{**path}", (string path) =>
        {
            string file = Path.Combine(AppContext.BaseDirectory, "ClanMarks", path ?? "");
            if (path == null || !name.IsMatch(path) || !File.Exists(file)) return Results.NotFound();
            return Results.File(File.ReadAllBytes(file), "image/png");
        });
    }
}
