using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Sends a form to the login server and calls back once with the result, also on errors.
/// The reference behaviour runs the request's coroutine.
/// </summary>
public class bl_ULoginWebRequest
{
    private readonly MonoBehaviour reference;

    public bl_ULoginWebRequest(MonoBehaviour reference)
    {
        this.reference = reference;
    }

    public void POST(string url, WWWForm form, Action<ULoginResult> callback)
    {
        reference.StartCoroutine(DoPost(url, form, callback));
    }

    IEnumerator DoPost(string url, WWWForm form, Action<ULoginResult> callback)
    {
        using (UnityWebRequest www = UnityWebRequest.Post(url, form))
        {
            yield return www.SendWebRequest();
            var result = new ULoginResult(www);
            if (bl_LoginProDataBase.Instance != null && bl_LoginProDataBase.Instance.FullLogs)
            {
                Debug.Log($"POST {url}: {result.HTTPCode} {result.RawText}");
            }
            callback?.Invoke(result);
        }
    }
}
