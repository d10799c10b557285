using UnityEngine.Networking;

public static class bl_UtilityHelper
{
    /// <summary>
    /// True when the request could not connect, got an HTTP error code or its data could not be processed.
    /// </summary>
    public static bool IsNetworkError(UnityWebRequest www)
    {
        return www.result == UnityWebRequest.Result.ConnectionError
            || www.result == UnityWebRequest.Result.ProtocolError
            || www.result == UnityWebRequest.Result.DataProcessingError;
    }

    /// <summary>
    /// Loads the scene with that name in place of the current one.
    /// </summary>
    public static void LoadLevel(string scene)
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene(scene);
    }
}
