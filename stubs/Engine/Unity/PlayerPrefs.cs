// Stand-in for the Unity engine: PlayerPrefs, kept in a JSON file (PlayerPrefs.json) under
// Application.persistentDataPath. Every change is written at once (Unity writes on Save and on quit);
// EngineLoop.Reset makes the next access read the file again, from the folder in force then.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        class Store
        {
            public Dictionary<string, int> ints = new Dictionary<string, int>();
            public Dictionary<string, float> floats = new Dictionary<string, float>();
            public Dictionary<string, string> strings = new Dictionary<string, string>();
        }

        /// <summary>
        /// In this stub, calls from any thread are serialised on this lock, unlike Unity, which
        /// allows PlayerPrefs calls only on the main thread.
        /// </summary>
        static readonly object gate = new object();
        static Store store;
        static string file;

        static PlayerPrefs()
        {
            StandIn.EngineLoop.ResetHooks += () => { lock (gate) store = null; };
        }

        static Store Data
        {
            get
            {
                if (store != null) return store;
                file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                store = File.Exists(file) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(file)) ?? new Store() : new Store();
                return store;
            }
        }

        static void Write() { File.WriteAllText(file, JsonConvert.SerializeObject(store, Formatting.Indented)); }

        static void Set<T>(Dictionary<string, T> into, string key, T value)
        {
            lock (gate)
            {
                var d = Data;
                d.ints.Remove(key); d.floats.Remove(key); d.strings.Remove(key);
                into[key] = value;
                Write();
            }
        }

        static T Get<T>(Func<Store, Dictionary<string, T>> from, string key, T defaultValue)
        {
            lock (gate) return from(Data).TryGetValue(key, out var v) ? v : defaultValue;
        }

        public static void SetInt(string key, int value) { lock (gate) Set(Data.ints, key, value); }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { return Get(s => s.ints, key, defaultValue); }
        public static void SetString(string key, string value) { lock (gate) Set(Data.strings, key, value ?? ""); }
        public static string GetString(string key, string defaultValue) { return Get(s => s.strings, key, defaultValue); }

        public static bool HasKey(string key)
        {
            lock (gate) { var d = Data; return d.ints.ContainsKey(key) || d.floats.ContainsKey(key) || d.strings.ContainsKey(key); }
        }

        public static void DeleteKey(string key)
        {
            lock (gate)
            {
                var d = Data;
                if (d.ints.Remove(key) | d.floats.Remove(key) | d.strings.Remove(key)) Write();
            }
        }

        public static void Save() { lock (gate) { if (Data != null) Write(); } }
    }
}
