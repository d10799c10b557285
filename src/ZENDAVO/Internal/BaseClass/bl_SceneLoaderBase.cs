using UnityEngine;
using UnityEngine.SceneManagement;

namespace ZENDAVO.Internal.BaseClass
{
    /// <summary>
    /// An asset that loads the game's scenes, by name or by build index; a loader decides how.
    /// </summary>
    public abstract class bl_SceneLoaderBase : ScriptableObject
    {
        public abstract void LoadScene(string sceneName, LoadSceneMode loadSceneMode = LoadSceneMode.Single);
        public abstract void LoadScene(int sceneID, LoadSceneMode loadSceneMode = LoadSceneMode.Single);
    }
}
