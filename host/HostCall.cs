// The host's call command: `call Namespace.Type.Method [ARG ...]` runs a public static method of the game
// (or the engine) with the given arguments, as a part of the game outside the scene would: e.g.
// `call Photon.Pun.PhotonNetwork.CreateRoom Arena` makes and joins a room, `call
// bl_EventHandler.DispatchRoundEndEvent` ends the match. Arguments are converted to the parameter types
// (text, numbers, true/false, enum names); parameters left out take their default values.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;

static class HostCall
{
    public static void Call(string line)
    {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) throw new ArgumentException("call TYPE.METHOD [ARG ...]");
        int dot = words[0].LastIndexOf('.');
        if (dot <= 0) throw new ArgumentException("call TYPE.METHOD [ARG ...]");
        var type = Program.FindType(Assembly.Load("Game"), words[0].Substring(0, dot)) ?? throw new ArgumentException("no type " + words[0].Substring(0, dot));
        string name = words[0].Substring(dot + 1);
        var args = words.Skip(1).ToArray();
        var method = type.GetMethods(BindingFlags.Public | BindingFlags.Static)
            .Where(m => m.Name == name && args.Length <= m.GetParameters().Length && m.GetParameters().Skip(args.Length).All(p => p.HasDefaultValue))
            .OrderBy(m => m.GetParameters().Length).FirstOrDefault() ?? throw new ArgumentException("no public static " + name + " with " + args.Length + " arguments in " + type.FullName);
        var parameters = method.GetParameters();
        var values = parameters.Select((p, i) => i < args.Length ? Convert(args[i], p.ParameterType) : p.DefaultValue).ToArray();
        var result = method.Invoke(null, values);
        if (method.ReturnType != typeof(void)) Console.WriteLine(name + " -> " + (result ?? "null"));
    }

    static object Convert(string text, Type type)
    {
        if (type.IsEnum) return Enum.Parse(type, text, true);
        return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }
}
