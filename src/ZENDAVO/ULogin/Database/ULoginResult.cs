using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// The outcome of a request to the login server.
/// </summary>
public class ULoginResult
{
    public long HTTPCode;
    public bool isError;
    public string RawText;
    public string Error;

    public ULoginResult(UnityWebRequest www)
    {
        HTTPCode = www.responseCode;
        isError = bl_UtilityHelper.IsNetworkError(www);
        RawText = www.downloadHandler != null ? www.downloadHandler.text : string.Empty;
        Error = www.error;
    }

    public void PrintError()
    {
        Debug.LogWarning($"Request failed: {Error} {RawText}");
    }
}
