using UnityEngine;
using UnityEngine.Networking;

public static class bl_UtilityHelper
{
    /// <summary>
    /// While true, the player's own controls leave the cursor free (a full-screen pick is waiting for a click).
    /// </summary>
    public static bool BlockCursorForUser { get; set; }

    public static float Distance(UnityEngine.Vector3 from, UnityEngine.Vector3 to)
    {
        return UnityEngine.Vector3.Distance(from, to);
    }

    public static ExitGames.Client.Photon.Hashtable CreatePhotonHashTable()
    {
        return new ExitGames.Client.Photon.Hashtable();
    }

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
    /// Locks and hides the mouse cursor for play (true), or frees and shows it for the UI (false).
    /// </summary>
    public static void LockCursor(bool lockCursor)
    {
        Cursor.lockState = lockCursor ? CursorLockMode.Locked : CursorLockMode.None;
        Cursor.visible = !lockCursor;
    }

    /// <summary>
    /// Loads the scene with that name in place of the current one.
    /// </summary>
    public static void LoadLevel(string scene)
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene(scene);
    }
}
