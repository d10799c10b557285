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

    /// <summary>The body ready for a JSON parser: without a byte order mark or surrounding white space.</summary>
    public string RawTextReadable => RawText.Trim().TrimStart('\uFEFF');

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
