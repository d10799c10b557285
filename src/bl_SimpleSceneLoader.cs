/*
 * Loads scenes synchronously through SceneManager, by name or by build index, from an asset
 * created through the asset menu.
 */
using System;
using ZENDAVO.Internal.BaseClass;
using UnityEngine.SceneManagement;
using UnityEngine;

[CreateAssetMenu(fileName = "Simple Scene Loader", menuName = "ZENDAVO/Level/Simple Loader")]
public class bl_SimpleSceneLoader : bl_SceneLoaderBase
{
    public override void LoadScene(string sceneName, LoadSceneMode loadSceneMode = LoadSceneMode.Single) => SceneManager.LoadScene(sceneName, loadSceneMode);
    public override void LoadScene(int sceneID, LoadSceneMode loadSceneMode = LoadSceneMode.Single) => SceneManager.LoadScene(sceneID, loadSceneMode);
}
