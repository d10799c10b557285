// The host's click and type commands: reach the UI object at a hierarchy path.
using System;
using UnityEngine;

static class HostUi
{
    public static void Click(string path)
    {
        var go = GameObject.Find(path) ?? throw new ArgumentException("no active object at " + path);
        if (!StandIn.UiInput.Click(go)) throw new InvalidOperationException("nothing at " + path + " takes a click");
    }

    public static void Type(string path, string text)
    {
        var go = GameObject.Find(path) ?? throw new ArgumentException("no active object at " + path);
        StandIn.UiInput.Type(go, text);
    }
}
