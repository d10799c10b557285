using System.Linq;
using ExitGames.Client.Photon;
using Microsoft.Extensions.DependencyInjection;
using Photon.Pun;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests.Ranked
{
    /// <summary>The LansaFen tests' start: the backend in-process, a signed-in player and matches.</summary>
    public abstract class LansaFenTest : EngineTest
    {
        protected LansaFenTest()
        {
            StartBackend();
            bl_LoginProDataBase.Instance.AssetsHostPath = BackendUrl.Replace("/php/", "");
        }

        protected LansaFenStore LansaFen { get { return Backend.Services.GetRequiredService<LansaFenStore>(); } }
        protected object Gate { get { return Backend.Services.GetRequiredService<Store>().Gate; } }

        /// <summary>Signs in as the host's --user does (before the scene), then loads the scene with the parts.</summary>
        protected void SignInAndBoot(string name, string scene, params object[] parts)
        {
            Assert.True(HostSignIn.SignIn(name, "secret"));
            Boot(scene, parts);
            Frames(2);
        }

        protected static T Find<T>(string path) where T : Component
        {
            var go = GameObject.Find(path);
            Assert.NotNull(go);
            return go.GetComponent<T>();
        }

        /// <summary>As on leaving play mode: every live object goes (OnDisable, OnDestroy), so no static event keeps them.</summary>
        public override void Dispose()
        {
            foreach (var scene in new[] { SceneManager.GetActiveScene(), EngineLoop.DontDestroyScene })
                if (scene.IsValid()) foreach (var go in scene.GetRootGameObjects()) UnityEngine.Object.DestroyImmediate(go);
            base.Dispose();
        }
    }
}
