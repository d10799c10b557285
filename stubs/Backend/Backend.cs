// Stand-in for the game's PHP web backend: one route per PHP script under /php/, data kept in memory
// (Store) while it runs. Each script's routes are in a file of their own, mapped here.
using System;
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;

public static class Backend
{
    public const string DefaultUrls = "http://127.0.0.1:8085";

    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        if (string.IsNullOrEmpty(builder.Configuration["urls"])) builder.WebHost.UseUrls(DefaultUrls);
        builder.Services.AddSingleton<Store>();
        builder.Services.AddSingleton<ClanStore>();
        builder.Services.AddSingleton<NewsStore>();
        builder.Services.AddSingleton<LansaFenStore>();
        builder.Services.AddSingleton(Season.Load(Path.Combine(AppContext.BaseDirectory, "Season.json")));
        var app = builder.Build();
        SignIn.Map(app);
        Accounts.Map(app);
        Clans.Map(app);
        ClanMarkImages.Map(app);
        News.Map(app);
        ApiLansaFen.Map(app);
        Season.Map(app);
        Shop.Map(app);
        return app;
    }

    /// <summary>Starts the backend in this process (for tests) and returns the running app; app.Urls holds the bound address.</summary>
    public static WebApplication Start(string urls)
    {
        var app = Build(new[] { "--urls", urls, "--Logging:LogLevel:Default", "Warning" });
        app.StartAsync().GetAwaiter().GetResult();
        return app;
    }
}
