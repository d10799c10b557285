// The start: plays the engine's part. Loads SCENE, puts each named component type on a new empty
// GameObject in it (or an instance of each named prefab of Resources), then runs frames at real-time pace and
// reads commands from standard input.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;

static class Program
{
    static readonly Stopwatch clock = Stopwatch.StartNew();
    static long frameTicks;

    static int Main(string[] args)
    {
        string user = null, password = null;
        var rest = new System.Collections.Generic.List<string>();
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--user" && i + 1 < args.Length) user = args[++i];
            else if (args[i] == "--password" && i + 1 < args.Length) password = args[++i];
            else rest.Add(args[i]);
        }
        if (rest.Count == 0)
        {
            Console.Error.WriteLine("usage: host [--user NAME --password PASSWORD] SCENE [Namespace.Type | Resources/prefab/path ...]");
            return 2;
        }
        var game = Assembly.Load("Game");
        // Each name is a component type, or else a prefab in Resources that the scene holds an instance of.
        var types = rest.Skip(1).Select(n => (object)FindType(game, n) ?? (System.IO.File.Exists(System.IO.Path.Combine(AppContext.BaseDirectory, "Resources", n + ".prefab.json")) ? n : throw new ArgumentException("no type or prefab " + n + " in the game"))).ToList();
        EngineLoop.Reset();
        if (user != null && !HostSignIn.SignIn(user, password)) return 1;
        EngineLoop.Boot(rest[0], () =>
        {
            foreach (var t in types)
            {
                if (t is Type type) new GameObject(type.Name).AddComponent(type);
                else UnityEngine.Object.Instantiate(Resources.Load<GameObject>((string)t)).name = System.IO.Path.GetFileName((string)t);
            }
        }, game);

        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.In.ReadLine()) != null) lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        while (!EngineLoop.QuitRequested)
        {
            if (lines.TryTake(out var line, 0))
            {
                if (!Run(line.Trim())) break;
                continue;
            }
            if (lines.IsCompleted) break;
            Step();
        }
        return 0;
    }

    /// <summary>A type of the game, else of the engine (e.g. UnityEngine.Canvas) or the match stand-in (StandIn.Match).</summary>
    public static Type FindType(Assembly game, string name) { return game.GetType(name) ?? typeof(GameObject).Assembly.GetType(name) ?? typeof(Match).Assembly.GetType(name); }

    /// <summary>One frame, then sleeps so frames go at the engine's fixed step in real time.</summary>
    static void Step()
    {
        EngineLoop.Frame();
        frameTicks += (long)(Stopwatch.Frequency * UnityEngine.Time.Step);
        long ahead = frameTicks - clock.ElapsedTicks;
        if (ahead > 0) Thread.Sleep((int)(ahead * 1000 / Stopwatch.Frequency));
        else if (ahead < -Stopwatch.Frequency) frameTicks = clock.ElapsedTicks;
    }

    static void Frames(int n) { for (int i = 0; i < n && !EngineLoop.QuitRequested; i++) Step(); }

    static bool Run(string line)
    {
        if (line.Length == 0 || line.StartsWith("#")) return true;
        var parts = line.Split(' ', 2);
        string arg = parts.Length > 1 ? parts[1].Trim() : "";
        try
        {
            switch (parts[0])
            {
                case "frames": Frames(int.Parse(arg)); break;
                case "wait": Frames((int)Math.Ceiling(float.Parse(arg, System.Globalization.CultureInfo.InvariantCulture) / UnityEngine.Time.Step)); break;
                case "key": InputFeed.Press(InputFeed.ParseKey(arg)); Step(); InputFeed.Release(InputFeed.ParseKey(arg)); Step(); break;
                case "hold":
                    {
                        var a = arg.Split(' ');
                        var k = InputFeed.ParseKey(a[0]);
                        InputFeed.Press(k); Frames(a.Length > 1 ? int.Parse(a[1]) : 1); InputFeed.Release(k); Step();
                        break;
                    }
                case "click": HostUi.Click(arg); Step(); break;
                case "type":
                    {
                        var a = arg.Split(' ', 2);
                        HostUi.Type(a[0], a.Length > 1 ? a[1] : ""); Step();
                        break;
                    }
                case "load": SceneManager.LoadScene(arg); Step(); break;
                case "dump": Console.Write(Dump(arg)); break;
                case "quit": return false;
                default: Console.Error.WriteLine("unknown command: " + parts[0]); break;
            }
        }
        catch (Exception ex) { Console.Error.WriteLine(parts[0] + ": " + ex.Message); }
        return true;
    }

    /// <summary>The stand-in of the screen: the active hierarchy with each component and its text.</summary>
    public static string Dump(string path)
    {
        var sb = new StringBuilder();
        var scene = SceneManager.GetActiveScene();
        sb.AppendLine("scene " + scene.name);
        var room = Photon.Pun.PhotonNetwork.CurrentRoom;
        if (room != null) sb.AppendLine("photon room " + room.Name + " {" + string.Join(", ", room.CustomProperties.Select(e => e.Key + "=" + e.Value)) + "}");
        if (path.Length > 0)
        {
            var go = GameObject.Find(path);
            if (go == null) sb.AppendLine("no active object at " + path); else Node(sb, go.transform, 0);
            return sb.ToString();
        }
        foreach (var s in new[] { scene, EngineLoop.DontDestroyScene })
            foreach (var go in s.GetRootGameObjects()) if (go.activeSelf) Node(sb, go.transform, 0);
        return sb.ToString();
    }

    static void Node(StringBuilder sb, Transform t, int depth)
    {
        var p = t.position;
        sb.Append(' ', depth * 2).Append(t.name).Append(string.Format(System.Globalization.CultureInfo.InvariantCulture, " ({0:0.00}, {1:0.00}, {2:0.00})", p.x, p.y, p.z));
        var comps = t.GetComponents<Component>().Where(c => !(c is Transform)).ToList();
        if (comps.Count > 0) sb.Append(" [").Append(string.Join(", ", comps.Select(c => c.GetType().Name))).Append(']');
        foreach (var c in comps)
        {
            var prop = c.GetType().GetProperty("text", BindingFlags.Public | BindingFlags.Instance);
            if (prop != null && prop.PropertyType == typeof(string)) { var text = (string)prop.GetValue(c); if (!string.IsNullOrEmpty(text)) sb.Append(" \"").Append(text.Replace("\n", "\\n")).Append('"'); }
        }
        sb.AppendLine();
        var children = Enumerable.Range(0, t.childCount).Select(t.GetChild).Where(c => c.gameObject.activeSelf).ToList();
        int shown = children.Count > 40 ? 5 : children.Count;
        foreach (var c in children.Take(shown)) Node(sb, c, depth + 1);
        if (shown < children.Count) sb.Append(' ', (depth + 1) * 2).AppendLine("... " + (children.Count - shown) + " more");
    }
}
