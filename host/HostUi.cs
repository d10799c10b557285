// The host's click and type commands: reach the UI object at a hierarchy path.
using System;
using UnityEngine;

static class HostUi
{
    public static void Click(string path)
    {
        var go = GameObject.Find(path) ?? throw new ArgumentException("no active object at " + path);
        go.SendMessage("OnPointerClick", null, SendMessageOptions.DontRequireReceiver);
    }

    public static void Type(string path, string text)
    {
        var go = GameObject.Find(path) ?? throw new ArgumentException("no active object at " + path);
        throw new NotSupportedException("typing into " + go.name + " needs the UI stand-in");
    }
}
