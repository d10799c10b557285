// The host's click, type, hover and dump commands: reach the object at a hierarchy path, where a segment #N is the
// Nth child (0-based) of the object before it.
using System;
using System.Linq;
using UnityEngine;

static class HostUi
{
    public static GameObject Find(string path)
    {
        var parts = path.Trim('/').Split('/');
        if (!parts.Any(p => p.StartsWith("#"))) return GameObject.Find(path) ?? throw new ArgumentException("no active object at " + path);
        foreach (var root in StandIn.EngineLoop.AllGameObjects().Where(g => g.transform.parent == null && g.name == parts[0]))
        {
            var t = root.transform;
            foreach (var part in parts.Skip(1))
            {
                if (t == null) break;
                t = part.StartsWith("#") && int.TryParse(part.Substring(1), out int n) ? (n < t.childCount ? t.GetChild(n) : null) : t.Find(part);
            }
            if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
        }
        throw new ArgumentException("no active object at " + path);
    }

    public static void Click(string path)
    {
        var go = Find(path);
        if (!StandIn.UiInput.Click(go)) throw new InvalidOperationException("nothing at " + path + " takes a click");
    }

    public static void Type(string path, string text)
    {
        StandIn.UiInput.Type(Find(path), text);
    }
}
