using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using StandIn;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>Base of every test: a fresh engine (objects, scenes, time, input) with PlayerPrefs in a temporary folder.</summary>
    public abstract class EngineTest : IDisposable
    {
        protected readonly string DataDir;

        protected EngineTest()
        {
            DataDir = Path.Combine(Path.GetTempPath(), "program-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataDir);
            Environment.SetEnvironmentVariable("PROGRAM_DATA_DIR", DataDir);
            EngineLoop.Reset();
        }

        /// <summary>Loads the scene as the host does: one new object holding each component type, an instance of each prefab path of Resources.</summary>
        protected static void Boot(string scene, params object[] parts)
        {
            EngineLoop.Boot(scene, () => EngineLoop.Place(parts), typeof(FavelaBombDefuse.FavelaBombDefuseMain).Assembly);
        }

        protected static void Frames(int n) { EngineLoop.Frames(n); }

        /// <summary>Runs frames (5 ms apart, so web answers come) until the condition holds; the test fails when it never does.</summary>
        protected static void Until(Func<bool> condition, int frames = 4000) { Assert.True(EngineLoop.RunUntil(condition, frames, 5)); }

        /// <summary>The match (StandIn.Match) played by its keys: the deaths (each waiting for the respawn), the kills, then its end.</summary>
        protected static void PlayMatch(int kills, int deaths = 0)
        {
            for (int i = 0; i < deaths; i++) { InputFeed.Tap(KeyCode.J); Frames(200); }
            for (int i = 0; i < kills; i++) InputFeed.Tap(KeyCode.K);
            InputFeed.Tap(KeyCode.L);
            Frames(1);
        }

        /// <summary>A new UI object (with a RectTransform) holding T, under parent when given.</summary>
        protected static T Ui<T>(string name, Transform parent = null) where T : Component
        {
            var go = new GameObject(name, typeof(RectTransform));
            if (parent != null) go.transform.SetParent(parent, false);
            return go.AddComponent<T>();
        }

        /// <summary>Sets a serialized field (of the type or a base type) as the scene file does.</summary>
        protected static void Set(object target, string field, object value)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
                if (f != null) { f.SetValue(target, value); return; }
            }
            throw new ArgumentException(field);
        }

        /// <summary>The backend replacement started by StartBackend, and its address.</summary>
        protected WebApplication Backend;
        protected string BackendUrl;

        /// <summary>Starts the backend in this process on a free 127.0.0.1 port (stopped with the test) and points the login settings at it.</summary>
        protected void StartBackend()
        {
            Backend = global::Backend.Start("http://127.0.0.1:0");
            BackendUrl = Backend.Urls.First().TrimEnd('/') + "/php/";
            bl_LoginProDataBase.Instance.PhpHostPath = BackendUrl;
        }

        /// <summary>The backend's account of that name; null for none.</summary>
        protected Account Stored(string name) { return Backend.Services.GetRequiredService<Store>().Find(name); }

        /// <summary>Posts the fields (name, value, …) to api_lansafen.php, as another client would.</summary>
        protected void Api(params string[] fields)
        {
            using (var http = new HttpClient())
            {
                var form = new List<KeyValuePair<string, string>>();
                for (int i = 0; i < fields.Length; i += 2) form.Add(new KeyValuePair<string, string>(fields[i], fields[i + 1]));
                Assert.True(http.PostAsync(BackendUrl + "api_lansafen.php", new FormUrlEncodedContent(form)).Result.IsSuccessStatusCode);
            }
        }

        /// <summary>A new start of the game: a fresh engine, still pointed at the test's backend.</summary>
        protected void Restart()
        {
            EngineLoop.Reset();
            if (BackendUrl != null) bl_LoginProDataBase.Instance.PhpHostPath = BackendUrl;
        }

        /// <summary>Runs a coroutine on the frame loop (on a new object) until it ends, waiting for its web requests.</summary>
        protected static void RunCoroutine(IEnumerator routine)
        {
            bool ended = false;
            IEnumerator Run() { yield return routine; ended = true; }
            new GameObject("[Coroutine]").AddComponent<CoroutineRunner>().StartCoroutine(Run());
            Assert.True(EngineLoop.RunUntil(() => ended, 4000, 5), "the coroutine did not end");
        }

        class CoroutineRunner : MonoBehaviour { }

        public virtual void Dispose()
        {
            if (Backend != null) Backend.DisposeAsync().AsTask().GetAwaiter().GetResult();
            EngineLoop.Reset();
            try { Directory.Delete(DataDir, true); } catch (IOException) { }
        }
    }
}
