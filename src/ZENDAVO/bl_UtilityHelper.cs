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
    /// Locks and hides the cursor for playing, or frees and shows it.
    /// </summary>
    public static void LockCursor(bool mLock)
    {
        UnityEngine.Cursor.lockState = mLock ? UnityEngine.CursorLockMode.Locked : UnityEngine.CursorLockMode.None;
        UnityEngine.Cursor.visible = !mLock;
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
}
