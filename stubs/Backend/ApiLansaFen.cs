// Stand-in for the game's LansaFen API (php/api_lansafen.php). Plain form fields, `action` names the call;
// answers JSON with "status" ("success", or "error" with a "message" for an unknown player or room), 400
// for a bad or missing field. Tables and rules: lansafen.json (LansaFenStore).
//   update_room: `room_name`, `map_name`, `game_mode`, `host_nick`, `current_players`, `max_players`,
//                `room_status`; adds or replaces the room of that name (the admin panel's room list).
//   close_room: `room_name`; removes it.
//   get_player_rank: `user_id`; answers {"player":{id,nick,score,level,rank_name,rank_url,progress (0-1),
//                next_rank,next_score}}, the rank (patente) the account's EXP score reaches.
//   sync_score: `user_id`, `add_score`, `add_kills`, `add_deaths` (>= 0); the score grows by add_score plus
//                the badges' EXP bonus; each rank reached pays its coins_bonus into the account's coins
//                (type 0); the account's clan's Score grows by add_score. Answers new_score, new_level, rank_name,
//                level_up, coins_bonus, rank_url.
//   get_player_ranked: `user_id` (or, when 0, `nick`: the account name); answers {"data":{...}}, the ranked
//                record (the fields of LansaFenPlayerRankedData, history newest first).
//   submit_ranked_match: `user_id`/`nick`, `result` (win, loss or draw), `kills`, `deaths`, `headshots`,
//                `mode`, `map`. A win gives `win` points plus kills - deaths (0 to win_bonus_max), a loss
//                `loss`, a draw `draw`; the first `placements` matches calibrate. Reaching a higher medal
//                after calibration is a promotion and pays the coins_bonus of each medal reached. Answers
//                the fields of LansaFenRankedSyncResponse.
//   get_badges: `user_id`; answers {"badges":{selected_badge,assault_lev,...,elite_lev,exp_bonus},"level_ups":[]}.
//   sync_badges: `user_id`, `category`, `xp` (>= 0): adds the XP to the category; each grade reached pays its
//                coins; answers the badges and level_ups [{category,grade (name),coins_bonus}].
// GET /assets/images/badge/CATEGORY/GRADE.PNG, /assets/images/ranks/ranked/ID.png and
// /assets/images/ranks/patente/LEVEL.png answer the placeholder image (LansaFenImages/placeholder.png).
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

public static class ApiLansaFen
{
    public static void Map(WebApplication app)
    {
        app.MapPost("/php/api_lansafen.php", async (HttpRequest req, Store store, LansaFenStore lf) =>
        {
            if (!req.HasFormContentType) return Results.Text("form expected", statusCode: 400);
            var form = await req.ReadFormAsync();
            lock (store.Gate)
            {
                switch ((string)form["action"])
                {
                    case "update_room": return UpdateRoom(lf, form);
                    case "close_room": return Answer(lf.Rooms.Remove(form["room_name"].ToString()) ? Ok() : Error("no such room"));
                    case "get_player_rank": return WithAccount(store, form, false, a => Ok().With("player", Rank(lf, a)));
                    case "sync_score": return WithAccount(store, form, false, a => SyncScore(lf, a, form));
                    case "get_player_ranked": return WithAccount(store, form, true, a => Ok().With("data", Ranked(lf, a)));
                    case "submit_ranked_match": return WithAccount(store, form, true, a => SubmitMatch(lf, a, form));
                    case "get_badges": return WithAccount(store, form, false, a => Ok().With("badges", Badges(lf, a)).With("level_ups", new JsonArray()));
                    case "sync_badges": return WithAccount(store, form, false, a => SyncBadges(lf, a, form));
                    default: return Results.Text("unknown action", statusCode: 400);
                }
            }
        });

        var image = new Regex(@"^(badge/(ASSAULT|SNIPER|SCOUT|KNIFE|ELITE)/\d\.PNG|ranks/(ranked|patente)/\d+\.png)$");
        app.MapGet("/assets/images/{**path}", (string path) =>
        {
            if (path == null || !image.IsMatch(path)) return Results.NotFound();
            return Results.File(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "LansaFenImages", "placeholder.png")), "image/png");
        });
    }

    class BadField : Exception { public BadField(string name) : base("bad " + name) { } }

    static JsonObject Ok() { return new JsonObject { ["status"] = "success" }; }
    static JsonObject Error(string message) { return new JsonObject { ["status"] = "error", ["message"] = message }; }
    static IResult Answer(JsonObject o) { return Results.Text(o.ToJsonString(), "application/json"); }
    static JsonObject With(this JsonObject o, string key, JsonNode value) { o[key] = value; return o; }

    static int Int(IFormCollection form, string name, int min = 0)
    {
        string v = form[name];
        if (string.IsNullOrEmpty(v)) return min > 0 ? throw new BadField(name) : 0;
        if (!int.TryParse(v, out int i) || i < min) throw new BadField(name);
        return i;
    }

    /// <summary>Runs the call for the account of `user_id` (or, if allowed and the id is 0, of `nick`).</summary>
    static IResult WithAccount(Store store, IFormCollection form, bool byNick, Func<Account, JsonObject> call)
    {
        try
        {
            int id = Int(form, "user_id");
            Account a = id > 0 ? store.FindById(id) : byNick && !string.IsNullOrEmpty(form["nick"]) ? store.Find(form["nick"]) : null;
            return Answer(a == null ? Error("player not found") : call(a));
        }
        catch (BadField e) { return Results.Text(e.Message, statusCode: 400); }
    }

    static IResult UpdateRoom(LansaFenStore lf, IFormCollection form)
    {
        string name = form["room_name"];
        if (string.IsNullOrEmpty(name)) return Results.Text("bad room_name", statusCode: 400);
        try
        {
            lf.Rooms[name] = new LansaFenRoom
            {
                Name = name, Map = form["map_name"], Mode = form["game_mode"], Host = form["host_nick"], Status = form["room_status"],
                Players = Int(form, "current_players"), MaxPlayers = Int(form, "max_players"), Updated = DateTime.Now,
            };
        }
        catch (BadField e) { return Results.Text(e.Message, statusCode: 400); }
        return Answer(Ok());
    }

    static JsonObject Rank(LansaFenStore lf, Account a)
    {
        var p = lf.Of(a);
        var ranks = lf.Tables.Ranks;
        var rank = LansaFenTables.Reached(ranks, p.Score, r => r.score);
        var next = ranks.FirstOrDefault(r => r.level == rank.level + 1);
        float progress = next == null ? 1f : (float)(p.Score - rank.score) / (next.score - rank.score);
        return new JsonObject
        {
            ["id"] = a.ID, ["nick"] = a.Name, ["score"] = p.Score, ["level"] = rank.level, ["rank_name"] = rank.name,
            ["rank_url"] = "/assets/images/ranks/patente/" + rank.level + ".png", ["progress"] = progress,
            ["next_rank"] = next == null ? rank.name : next.name, ["next_score"] = next == null ? rank.score : next.score,
        };
    }

    static int ExpBonus(LansaFenStore lf, LansaFenPlayer p) { return p.BadgeXP.Sum(lf.Tables.Grade) * lf.Tables.Badges.exp_bonus_per_grade; }

    static JsonObject SyncScore(LansaFenStore lf, Account a, IFormCollection form)
    {
        int add = Int(form, "add_score"), kills = Int(form, "add_kills"), deaths = Int(form, "add_deaths");
        var p = lf.Of(a);
        int oldLevel = LansaFenTables.Reached(lf.Tables.Ranks, p.Score, r => r.score).level;
        p.Score += add * (100 + ExpBonus(lf, p)) / 100;
        p.Kills += kills;
        p.Deaths += deaths;
        if (a.Clan != null) a.Clan.Score += add;
        var rank = LansaFenTables.Reached(lf.Tables.Ranks, p.Score, r => r.score);
        int coins = lf.Tables.Ranks.Where(r => r.level > oldLevel && r.level <= rank.level).Sum(r => r.coins_bonus);
        a.Coins[0] += coins;
        return Ok().With("new_score", p.Score).With("new_level", rank.level).With("rank_name", rank.name).With("level_up", rank.level > oldLevel)
            .With("coins_bonus", coins).With("rank_url", "/assets/images/ranks/patente/" + rank.level + ".png");
    }

    static LansaFenTables.Medal Medal(LansaFenStore lf, int score) { return LansaFenTables.Reached(lf.Tables.Medals, score, m => m.score); }

    static LansaFenTables.Medal NextMedal(LansaFenStore lf, LansaFenTables.Medal m) { return lf.Tables.Medals.FirstOrDefault(x => x.id == m.id + 1); }

    static int Progress(LansaFenStore lf, int score)
    {
        var m = Medal(lf, score);
        var next = NextMedal(lf, m);
        return next == null ? 100 : Math.Clamp((score - m.score) * 100 / (next.score - m.score), 0, 100);
    }

    static JsonObject Ranked(LansaFenStore lf, Account a)
    {
        var p = lf.Of(a);
        var m = Medal(lf, p.RankScore);
        var next = NextMedal(lf, m);
        int matches = p.Wins + p.Losses + p.Draws, placements = lf.Tables.Ranked.placements;
        return new JsonObject
        {
            ["user_id"] = a.ID, ["nick"] = a.Name, ["rank_score"] = p.RankScore, ["highest_score"] = p.HighestScore,
            ["placement_done"] = p.Placements, ["progress_percent"] = Progress(lf, p.RankScore),
            ["matches_count"] = matches, ["win_count"] = p.Wins, ["lose_count"] = p.Losses, ["draw_count"] = p.Draws,
            ["win_rate"] = matches == 0 ? 0f : MathF.Round(p.Wins * 100f / matches, 1),
            ["kill_count"] = p.RankedKills, ["death_count"] = p.RankedDeaths,
            ["kd_ratio"] = MathF.Round(p.RankedDeaths == 0 ? p.RankedKills : (float)p.RankedKills / p.RankedDeaths, 2),
            ["headshot_count"] = p.Headshots, ["current_streak"] = p.Streak, ["best_streak"] = p.BestStreak,
            ["medal_id"] = m.id, ["medal_name"] = m.Name, ["tier_name"] = m.tier, ["division"] = m.division,
            ["icon"] = m.id + ".png", ["icon_url"] = "/assets/images/ranks/ranked/" + m.id + ".png", ["color"] = m.color,
            ["is_calibrating"] = p.Placements < placements, ["placement_left"] = Math.Max(0, placements - p.Placements),
            ["next_rank_score"] = next == null ? m.score : next.score,
            ["history"] = new JsonArray(p.History.Select(h => (JsonNode)new JsonObject
            {
                ["id"] = h.ID, ["score_change"] = h.ScoreChange, ["result"] = h.Result, ["score_after"] = h.ScoreAfter,
                ["mode"] = h.Mode, ["map"] = h.Map, ["kills"] = h.Kills, ["deaths"] = h.Deaths, ["headshots"] = h.Headshots,
                ["date"] = h.Date.ToString("yyyy-MM-dd HH:mm:ss"),
            }).ToArray()),
        };
    }

    static JsonObject SubmitMatch(LansaFenStore lf, Account a, IFormCollection form)
    {
        string result = form["result"];
        if (result != "win" && result != "loss" && result != "draw") throw new BadField("result");
        int kills = Int(form, "kills"), deaths = Int(form, "deaths"), headshots = Int(form, "headshots");
        var rules = lf.Tables.Ranked;
        var p = lf.Of(a);
        int change = result == "win" ? rules.win + Math.Clamp(kills - deaths, 0, rules.win_bonus_max) : result == "loss" ? rules.loss : rules.draw;
        int oldScore = p.RankScore, newScore = Math.Max(0, oldScore + change);
        var oldMedal = Medal(lf, oldScore);
        var newMedal = Medal(lf, newScore);
        p.RankScore = newScore;
        p.HighestScore = Math.Max(p.HighestScore, newScore);
        p.Placements = Math.Min(rules.placements, p.Placements + 1);
        if (result == "win") { p.Wins++; p.Streak = p.Streak > 0 ? p.Streak + 1 : 1; }
        else if (result == "loss") { p.Losses++; p.Streak = p.Streak < 0 ? p.Streak - 1 : -1; }
        else { p.Draws++; p.Streak = 0; }
        p.BestStreak = Math.Max(p.BestStreak, p.Streak);
        p.RankedKills += kills;
        p.RankedDeaths += deaths;
        p.Headshots += headshots;
        p.History.Insert(0, new LansaFenRankedMatch
        {
            ID = lf.NextMatchID++, ScoreChange = newScore - oldScore, Result = result, ScoreAfter = newScore, Mode = form["mode"], Map = form["map"],
            Kills = kills, Deaths = deaths, Headshots = headshots, Date = DateTime.Now,
        });
        bool calibrating = p.Placements < rules.placements;
        bool promoted = !calibrating && newMedal.id > oldMedal.id, demoted = !calibrating && newMedal.id < oldMedal.id;
        int coins = promoted ? lf.Tables.Medals.Where(m => m.id > oldMedal.id && m.id <= newMedal.id).Sum(m => m.coins_bonus) : 0;
        a.Coins[0] += coins;
        var next = NextMedal(lf, newMedal);
        return Ok().With("old_score", oldScore).With("new_score", newScore).With("score_change", newScore - oldScore)
            .With("old_medal", oldMedal.id).With("new_medal", newMedal.id).With("old_medal_name", oldMedal.Name).With("new_medal_name", newMedal.Name)
            .With("tier", newMedal.tier).With("icon_url", "/assets/images/ranks/ranked/" + newMedal.id + ".png").With("icon", newMedal.id + ".png")
            .With("color", newMedal.color).With("is_calibrating", calibrating).With("placement_left", rules.placements - p.Placements)
            .With("progress_percent", Progress(lf, newScore)).With("next_rank_score", next == null ? newMedal.score : next.score)
            .With("promoted", promoted).With("demoted", demoted).With("coins_bonus", coins).With("streak", p.Streak);
    }

    static JsonObject Badges(LansaFenStore lf, Account a)
    {
        var p = lf.Of(a);
        var o = new JsonObject { ["selected_badge"] = p.SelectedBadge };
        for (int i = 0; i < p.BadgeXP.Length; i++) o[lf.Tables.Badges.categories[i].ToLowerInvariant() + "_lev"] = lf.Tables.Grade(p.BadgeXP[i]);
        o["exp_bonus"] = ExpBonus(lf, p);
        return o;
    }

    static JsonObject SyncBadges(LansaFenStore lf, Account a, IFormCollection form)
    {
        var rules = lf.Tables.Badges;
        int i = Array.FindIndex(rules.categories, c => string.Equals(c, form["category"], StringComparison.OrdinalIgnoreCase));
        if (i < 0) throw new BadField("category");
        int xp = Int(form, "xp");
        var p = lf.Of(a);
        int oldGrade = lf.Tables.Grade(p.BadgeXP[i]);
        p.BadgeXP[i] += xp;
        int grade = lf.Tables.Grade(p.BadgeXP[i]);
        var levelUps = new JsonArray();
        if (grade > oldGrade)
        {
            int coins = rules.grade_coins.Skip(oldGrade + 1).Take(grade - oldGrade).Sum();
            a.Coins[0] += coins;
            levelUps.Add(new JsonObject { ["category"] = rules.categories[i], ["grade"] = rules.grade_names[grade], ["coins_bonus"] = coins });
        }
        return Ok().With("badges", Badges(lf, a)).With("level_ups", levelUps);
    }
}
