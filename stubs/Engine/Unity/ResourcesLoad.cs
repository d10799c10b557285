// Stand-in for the Unity engine: Resources.Load reads `<output dir>/Resources/<path>.json` (src/Resources
// copied to the output) into a new instance of the asked type with JsonUtility's rules; a Sprite or
// Texture2D comes from `<path>.png`, an AudioClip from `<path>.wav`, a GameObject (or a component of its
// root) from the prefab `<path>.prefab.json` (PrefabLoad.cs); a missing file gives null. As in Unity, loading
// the same asset again gives the same object, until EngineLoop.Reset forgets the loaded assets.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static partial class Resources
    {
        static readonly Dictionary<(string, Type), Object> loaded = new Dictionary<(string, Type), Object>();

        static Resources()
        {
            StandIn.EngineLoop.ResetHooks += () => { lock (loaded) loaded.Clear(); };
        }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        public static Object Load(string path, Type systemTypeInstance)
        {
            lock (loaded)
            {
                if (loaded.TryGetValue((path, systemTypeInstance), out var o) && o != null) return o;
                o = Read(path, systemTypeInstance);
                if (o != null) loaded[(path, systemTypeInstance)] = o;
                return o;
            }
        }

        static Object Read(string path, Type type)
        {
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path.Replace('\\', '/'));
            string name = Path.GetFileName(path);
            if (type == typeof(Sprite) || type == typeof(Texture2D) || type == typeof(Texture))
            {
                if (!File.Exists(file + ".png")) return null;
                var tex = new Texture2D(2, 2) { name = name };
                if (!tex.LoadImage(File.ReadAllBytes(file + ".png"))) return null;
                if (type != typeof(Sprite)) return tex;
                var sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                sprite.name = name;
                return sprite;
            }
            if (type == typeof(Material)) return ReadMaterial(file, name);
            if (type == typeof(GameObject)) return ReadPrefab(file + ".prefab.json", name);
            if (typeof(Component).IsAssignableFrom(type)) return (Load(path, typeof(GameObject)) as GameObject)?.GetComponent(type);
            if (type == typeof(AudioClip)) return ReadWav(file + ".wav", name);
            if (!File.Exists(file + ".json") || !typeof(ScriptableObject).IsAssignableFrom(type)) return null;
            var so = ScriptableObject.Create(type);
            string json = File.ReadAllText(file + ".json");
            JsonUtility.FromJsonOverwrite(json, so);
            LinkReferences(Newtonsoft.Json.Linq.JObject.Parse(json), so);
            so.name = name;
            so.Message("Awake");
            so.Message("OnEnable");
            return so;
        }
    }
}
