// The start: plays the engine's part. Loads SCENE, puts each named component type on a new empty
// GameObject in it (or an instance of each named prefab of Resources), then runs frames at real-time pace and
// reads commands from standard input; at `quit` or the end of input the player quits (OnApplicationQuit).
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

/// <summary>
/// Keeps the run's state in static fields: the stopwatch and frame schedule that pace Step, and the
/// game assembly that Parts searches. Main parses the arguments, boots the scene, then interleaves
/// stdin commands (Run) with idle frames (Step) until a quit.
/// </summary>
static class Program
{
    /// <summary>
    /// Started when the class initialises. Its ticks are the real-time base for frame pacing in
    /// Step and for the five-second wait in Quit.
    /// </summary>
    static readonly Stopwatch clock = Stopwatch.StartNew();
    /// <summary>
    /// Stopwatch tick at which the next frame is due. Each Step adds one frame's worth of ticks,
    /// and Step compares the sum with the clock to decide how long to sleep.
    /// </summary>
    static long frameTicks;

    static int Main(string[] args)
    {
        string user = null, password = null;
        var rest = new System.Collections.Generic.List<string>();
        for (int i = 0; i < args.Length; i++)
        {
            // A flag takes the next argument only if one exists. A trailing "--user" or
            // "--password" therefore falls into rest as a scene or part name.
            if (args[i] == "--user" && i + 1 < args.Length) user = args[++i];
            else if (args[i] == "--password" && i + 1 < args.Length) password = args[++i];
            else rest.Add(args[i]);
        }
        // rest[0] is the scene and the remaining entries are parts. With no scene, the program
        // prints usage and exits with code 2 before loading anything.
        if (rest.Count == 0)
        {
            Console.Error.WriteLine("usage: host [--user NAME --password PASSWORD] SCENE [Namespace.Type | Resources/prefab/path ...]");
            return 2;
        }
        // Must be set before Parts runs, because FindType is called with this field from the
        // lambda inside Parts.
        game = Assembly.Load("Game");
        // Every name is resolved now, so an unknown name throws here, before sign-in or boot.
        // Placing them waits for the returned Action.
        var parts = Parts(rest.Skip(1));
        EngineLoop.Reset();
        // Sign-in is attempted only when --user was given, and password may still be null. A
        // failed sign-in exits with code 1 without booting.
        if (user != null && !HostSignIn.SignIn(user, password)) return 1;
        EngineLoop.Boot(rest[0], parts, game);

        // Reading from Console.In blocks, so a background thread queues the lines. Being a
        // background thread, it does not keep the process alive after Main returns.
        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.In.ReadLine()) != null) lines.Add(line);
            // Marks the end of input. IsCompleted becomes true only once every queued line has
            // also been taken, so no command is lost.
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        // Queued commands always run before another idle frame, and each command steps its own
        // frames. Frames advance on their own only while no input is waiting.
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
        // Reached by `quit`, the end of input, or a quit the game requested; all three shut down
        // the same way.
        Quit();
        return 0;
    }

    static Assembly game;

    /// <summary>What puts the named parts in a scene: each name is a component type, on a new empty GameObject, or else a
    /// prefab in Resources that the scene holds an instance of.</summary>
    static Action Parts(System.Collections.Generic.IEnumerable<string> names)
    {
        // Each name becomes a Type if FindType knows it. Otherwise it stays a string if
        // Resources/NAME.prefab.json exists beside the executable, else an ArgumentException is
        // thrown. For example, "UI/Menu" is checked as Resources/UI/Menu.prefab.json. ToList
        // forces this at once.
        var types = names.Select(n => (object)FindType(game, n) ?? (System.IO.File.Exists(System.IO.Path.Combine(AppContext.BaseDirectory, "Resources", n + ".prefab.json")) ? n : throw new ArgumentException("no type or prefab " + n + " in the game"))).ToList();
        // The returned Action captures the already-resolved list, so calling it later does no
        // lookups.
        return () => EngineLoop.Place(types);
    }

    /// <summary>The player quits: OnApplicationQuit everywhere, then the requests already sent are let finish.</summary>
    static void Quit()
    {
        EngineLoop.Quit();
        // After OnApplicationQuit, the program waits at most five seconds of real time, polling
        // every 10 ms, for web requests still in flight.
        var until = clock.Elapsed + TimeSpan.FromSeconds(5);
        while (UnityEngine.Networking.UnityWebRequest.InFlight > 0 && clock.Elapsed < until) Thread.Sleep(10);
    }

    /// <summary>A type of the game, else of the engine (e.g. UnityEngine.Canvas) or the match stand-in (StandIn.Match).</summary>
    public static Type FindType(Assembly game, string name) { return game.GetType(name) ?? typeof(GameObject).Assembly.GetType(name) ?? typeof(Match).Assembly.GetType(name); }

    /// <summary>One frame, then sleeps so frames go at the engine's fixed step in real time.</summary>
    static void Step()
    {
        // Pacing example, if Time.Step were 0.02 and Frequency 10,000,000: each frame adds 200,000
        // ticks, and a schedule 150,000 ticks ahead of the clock sleeps 15 ms. Running behind by
        // less than a second means no sleep, so frames run back to back until caught up.
        EngineLoop.Frame();
        frameTicks += (long)(Stopwatch.Frequency * UnityEngine.Time.Step);
        long ahead = frameTicks - clock.ElapsedTicks;
        // Falling more than one second behind resets the schedule to now instead of running a
        // burst of catch-up frames.
        if (ahead > 0) Thread.Sleep((int)(ahead * 1000 / Stopwatch.Frequency));
        else if (ahead < -Stopwatch.Frequency) frameTicks = clock.ElapsedTicks;
    }

    /// <summary>
    /// Stops early once the game asks to quit, so a long `frames` or `wait` does not outlast a
    /// quit.
    /// </summary>
    static void Frames(int n) { for (int i = 0; i < n && !EngineLoop.QuitRequested; i++) Step(); }

    /// <summary>
    /// Returns false only for `quit`. Errors are printed and still return true, so the session
    /// continues.
    /// </summary>
    static bool Run(string line)
    {
        // Blank lines and lines starting with # are ignored.
        if (line.Length == 0 || line.StartsWith("#")) return true;
        // The line splits at the first space into the command and its argument; the argument is ""
        // when absent.
        var parts = line.Split(' ', 2);
        string arg = parts.Length > 1 ? parts[1].Trim() : "";
        // Any exception from parsing or from the command is printed as "command: message" to
        // standard error.
        try
        {
            switch (parts[0])
            {
                case "frames": Frames(int.Parse(arg)); break;
                // Seconds are rounded up to whole frames, parsed with the invariant culture so
                // "0.5" works in any locale. With a step of 0.02, "wait 0.05" gives ceil(2.5) = 3
                // frames.
                case "wait": Frames((int)Math.Ceiling(float.Parse(arg, System.Globalization.CultureInfo.InvariantCulture) / UnityEngine.Time.Step)); break;
                // The key is down for exactly one frame, then one more frame runs with it up so
                // the release is seen.
                case "key": InputFeed.Press(InputFeed.ParseKey(arg)); Step(); InputFeed.Release(InputFeed.ParseKey(arg)); Step(); break;
                case "hold":
                    {
                        var a = arg.Split(' ');
                        // "hold A+B 30" presses both keys for 30 frames; without a count it holds
                        // for 1 frame. One frame with the keys released follows.
                        var keys = a[0].Split('+').Select(InputFeed.ParseKey).ToList();
                        keys.ForEach(InputFeed.Press); Frames(a.Length > 1 ? int.Parse(a[1]) : 1); keys.ForEach(InputFeed.Release); Step();
                        break;
                    }
                case "mouse":
                    {
                        var a = arg.Split(' ');
                        // dy defaults to 0 when only dx is given.
                        float dx = float.Parse(a[0], System.Globalization.CultureInfo.InvariantCulture), dy = a.Length > 1 ? float.Parse(a[1], System.Globalization.CultureInfo.InvariantCulture) : 0f;
                        InputFeed.Axis("Mouse X", dx);
                        InputFeed.Axis("Mouse Y", dy);
                        // The pointer moves with the mouse and stays on the screen.
                        var p = Input.mousePosition;
                        InputFeed.MoveMouse(new Vector3(Mathf.Clamp(p.x + dx, 0, Screen.width), Mathf.Clamp(p.y + dy, 0, Screen.height), 0));
                        Step();
                        break;
                    }
                case "click": HostUi.Click(arg); Step(); break;
                case "hover": UiInput.Hover(HostUi.Find(arg)); Step(); break;
                case "type":
                    {
                        // The first word is the UI path and the rest, spaces included, is the text
                        // to type (possibly empty).
                        var a = arg.Split(' ', 2);
                        HostUi.Type(a[0], a.Length > 1 ? a[1] : ""); Step();
                        break;
                    }
                case "load":
                    {
                        // RemoveEmptyEntries lets repeated spaces through. With no argument, a[0]
                        // throws and the catch below prints it. Parts throws on an unknown name
                        // before LoadScene is called.
                        var a = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                        EngineLoop.LoadScene(a[0], Parts(a.Skip(1))); Step();
                        break;
                    }
                case "join":
                    {
                        // Another client enters the local player's room (its OnPlayerEnteredRoom handlers run).
                        var room = Photon.Pun.PhotonNetwork.CurrentRoom ?? throw new InvalidOperationException("not in a room");
                        PhotonServer.AddPlayer(room, arg); Step();
                        break;
                    }
                // Prints only and runs no frame.
                case "dump": Console.Write(Dump(arg)); break;
                case "quit": return false;
                default: Console.Error.WriteLine("unknown command: " + parts[0]); break;
            }
        }
        catch (Exception ex) { Console.Error.WriteLine(parts[0] + ": " + ex.Message); }
        return true;
    }

    /// <summary>The stand-in of the screen: the active hierarchy with each component, its text and the values a player sees (colour, font, fill, ...).</summary>
    public static string Dump(string path)
    {
        var sb = new StringBuilder();
        var scene = SceneManager.GetActiveScene();
        sb.AppendLine("scene " + scene.name);
        var room = Photon.Pun.PhotonNetwork.CurrentRoom;
        // In a room, the header lists the room's custom properties. When only connected, it shows
        // the region; otherwise it shows neither.
        if (room != null) sb.AppendLine("photon room " + room.Name + " {" + string.Join(", ", room.CustomProperties.Select(e => e.Key + "=" + e.Value)) + "}");
        else if (Photon.Pun.PhotonNetwork.IsConnected) sb.AppendLine("photon region " + Photon.Pun.PhotonNetwork.CloudRegion);
        // Sent RPCs are listed only while in a room. A null target is shown as "to others".
        if (room != null) foreach (var rpc in PhotonServer.SentRpcs) sb.AppendLine("  rpc " + rpc.Method + "(" + string.Join(", ", rpc.Args) + ")" + (rpc.To != null ? " to " + rpc.To.NickName : " to others"));
        // A non-empty path dumps only that object's subtree. Otherwise the active roots of the
        // active scene and the DontDestroyOnLoad scene are dumped, in that order.
        if (path.Length > 0)
        {
            var go = HostUi.Find(path);
            Node(sb, go.transform, 0);
            return sb.ToString();
        }
        foreach (var s in new[] { scene, EngineLoop.DontDestroyScene })
            foreach (var go in s.GetRootGameObjects()) if (go.activeSelf) Node(sb, go.transform, 0);
        return sb.ToString();
    }

    /// <summary>
    /// Writes one line per transform: indented two spaces per depth, then its name and world
    /// position. Most values are added only when they differ from a default (rotation, scale, white
    /// colour, the LiberationSans SDF font, full uvRect), which keeps common nodes short. Slider
    /// values are always shown.
    /// </summary>
    static void Node(StringBuilder sb, Transform t, int depth)
    {
        var p = t.position;
        sb.Append(' ', depth * 2).Append(t.name).Append(string.Format(System.Globalization.CultureInfo.InvariantCulture, " ({0:0.00}, {1:0.00}, {2:0.00})", p.x, p.y, p.z));
        var comps = t.GetComponents<Component>().Where(c => !(c is Transform)).ToList();
        if (t.localRotation != Quaternion.identity) sb.Append(string.Format(System.Globalization.CultureInfo.InvariantCulture, " rotation ({0:0.0}, {1:0.0}, {2:0.0})", t.localEulerAngles.x, t.localEulerAngles.y, t.localEulerAngles.z));
        if (t.localScale != Vector3.one) sb.Append(string.Format(System.Globalization.CultureInfo.InvariantCulture, " scale ({0:0.00}, {1:0.00}, {2:0.00})", t.localScale.x, t.localScale.y, t.localScale.z));
        // Transform is left out of the list. A disabled Behaviour is marked "(off)".
        if (comps.Count > 0) sb.Append(" [").Append(string.Join(", ", comps.Select(c => c.GetType().Name + (c is Behaviour b && !b.enabled ? " (off)" : "")))).Append(']');
        foreach (var g in comps.OfType<UnityEngine.UI.Graphic>()) if (g.color != Color.white) sb.Append(" #").Append(ColorUtility.ToHtmlStringRGBA(g.color));
        foreach (var x in comps.OfType<TMPro.TMP_Text>()) if (x.font.name != "LiberationSans SDF") sb.Append(" font ").Append(x.font.name);
        foreach (var s in comps.OfType<UnityEngine.UI.Slider>()) sb.Append(string.Format(System.Globalization.CultureInfo.InvariantCulture, " value {0:0.00}", s.value));
        foreach (var r in comps.OfType<Renderer>()) if (r.sharedMaterial != null) sb.Append(" material ").Append(r.sharedMaterial.name);
        foreach (var r in comps.OfType<UnityEngine.UI.RawImage>()) if (!r.uvRect.Equals(new Rect(0, 0, 1, 1))) sb.Append(string.Format(System.Globalization.CultureInfo.InvariantCulture, " uvRect ({0:0.00}, {1:0.00}, {2:0.00}, {3:0.00})", r.uvRect.x, r.uvRect.y, r.uvRect.width, r.uvRect.height));
        foreach (var i in comps.OfType<UnityEngine.UI.Image>()) if (i.type == UnityEngine.UI.Image.Type.Filled) sb.Append(string.Format(System.Globalization.CultureInfo.InvariantCulture, " fill {0:0.00}", i.fillAmount));
        foreach (var c in comps)
        {
            // Any component with a public string property named text is shown, not only known UI
            // types. Newlines are escaped so each node stays on one line.
            var prop = c.GetType().GetProperty("text", BindingFlags.Public | BindingFlags.Instance);
            if (prop != null && prop.PropertyType == typeof(string)) { var text = (string)prop.GetValue(c); if (!string.IsNullOrEmpty(text)) sb.Append(" \"").Append(text.Replace("\n", "\\n")).Append('"'); }
        }
        sb.AppendLine();
        // Children whose own activeSelf is false are omitted together with their whole subtree.
        var children = Enumerable.Range(0, t.childCount).Select(t.GetChild).Where(c => c.gameObject.activeSelf).ToList();
        // Up to 40 active children are all shown. Beyond that, only the first 5 appear: 100
        // children print 5 lines and then "... 95 more".
        int shown = children.Count > 40 ? 5 : children.Count;
        foreach (var c in children.Take(shown)) Node(sb, c, depth + 1);
        if (shown < children.Count) sb.Append(' ', (depth + 1) * 2).AppendLine("... " + (children.Count - shown) + " more");
    }
}
