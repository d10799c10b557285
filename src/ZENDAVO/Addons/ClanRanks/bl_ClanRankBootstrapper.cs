using UnityEngine;
using UnityEngine.SceneManagement;

namespace ZENDAVO.Addons.ClanRanks
{
    /// <summary>
    /// Injeta o bl_ClanRankManager automaticamente nas cenas de menu e lobby,
    /// sem que seja preciso configurar nada manualmente na cena.
    /// Usa Resources.Load para carregar o prefab e instanciá-lo.
    /// </summary>
    public static class bl_ClanRankBootstrapper
    {
        /// <summary>
        /// Runs before the first scene loads so the handler also sees scene 0.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void Initialize()
        {
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            // Cena 0 (Menu inicial), cenas de Menu ou de Lobby
            if (scene.buildIndex == 0 || scene.name.Contains("Menu") || scene.name.Contains("Lobby"))
            {
                EnsureManagerExists();
            }
        }

        private static void EnsureManagerExists()
        {
            // Skips creation when a manager already exists, so repeated menu loads keep one
            // instance.
            if (Object.FindObjectOfType<bl_ClanRankManager>() == null)
            {
                GameObject prefab = Resources.Load<GameObject>("ClanSystem/ClanRankManager");
                if (prefab != null)
                {
                    GameObject instance = Object.Instantiate(prefab);
                    instance.name = "bl_ClanRankManager_Autonomous";
                }
                else
                {
                    // Fallback: cria o GameObject via código se o prefab não existir
                    var go = new GameObject("bl_ClanRankManager_Autonomous");
                    go.AddComponent<bl_ClanRankManager>();
                }
            }
        }
    }
}
