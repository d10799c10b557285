using System;
using System.IO;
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

        /// <summary>Loads the scene as the host does, with one new object holding each component.</summary>
        protected static void Boot(string scene, params Type[] components)
        {
            EngineLoop.Boot(scene, () => { foreach (var t in components) new GameObject(t.Name).AddComponent(t); }, typeof(FavelaBombDefuse.FavelaBombDefuseMain).Assembly);
        }

        protected static void Frames(int n) { EngineLoop.Frames(n); }

        public virtual void Dispose()
        {
            EngineLoop.Reset();
            try { Directory.Delete(DataDir, true); } catch (IOException) { }
        }
    }
}
