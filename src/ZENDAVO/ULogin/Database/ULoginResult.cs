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

    /// <summary>
    /// How the body is turned into JSON before it is read: AddRoot wraps it as {"root": body},
    /// so a bare array can fill a class with one list field.
    /// </summary>
    public enum JsonConversion
    {
        AddRoot,
    }

    public T FromJson<T>(JsonConversion conversion, string root)
    {
        string json = RawText;
        if (conversion == JsonConversion.AddRoot) json = "{\"" + root + "\":" + json + "}";
        return JsonUtility.FromJson<T>(json);
    }

    /// <summary>
    /// Logs the answer's code and body, as an error or as a plain log.
    /// </summary>
    public void Print(bool asError)
    {
        string text = $"[{HTTPCode}] {RawText}";
        if (asError) Debug.LogError(text);
        else Debug.Log(text);
    }
}
