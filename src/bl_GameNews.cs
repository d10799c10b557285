/*
 * Sends news requests to the bl_News.php endpoint. FetchNews asks for up to maxCount items, and
 * DeleteNew removes one by id. Each posts the API token and passes every result to the caller's
 * callback before logging errors or unexpected status codes.
 */
using UnityEngine;
using ZENDAVO.ULogin;
using System;

public class bl_GameNews
{
    private static bl_ULoginWebRequest _webRequest;

    public static System.Action<string> onNewsEvent;

    public static bl_ULoginWebRequest WebRequest(MonoBehaviour reference)
    {
        // Creates a new request helper bound to the given MonoBehaviour on every call, replacing
        // the stored one.
        _webRequest = new bl_ULoginWebRequest(reference);
        return _webRequest;
    }

    /// <summary>
    /// Get game news from server
    /// </summary>
    /// <param name="reference"></param>
    /// <param name="maxCount"></param>
    public static void FetchNews(MonoBehaviour reference, int maxCount = 5, System.Action<ULoginResult> callback = null)
    {
        WWWForm postdata = new WWWForm();
        postdata.AddField("type", 2);
        postdata.AddField("hash", bl_LoginProDataBase.GetAPIToken());
        postdata.AddField("max", maxCount);

        string url = bl_LoginProDataBase.GetAPIEndpoint("bl_News.php");
        WebRequest(reference).POST(url, postdata, (r) =>
        {
            // The callback runs first, so callers also see failures.
            callback?.Invoke(r);
            if (r.isError)
            {
                r.PrintError(); return;
            }

            if (r.HTTPCode != 200)
            {
                // A 204 No Content reply is logged as having no news instead of printed as a
                // failure.
                if (r.HTTPCode == 204)
                {
                    Debug.Log("No game news available.");
                }
                else
                {
                    r.Print(true);
                }
            }
        });
    }

    public static void DeleteNew(MonoBehaviour reference, int newId, System.Action<ULoginResult> callback = null)
    {
        WWWForm postdata = new WWWForm();
        postdata.AddField("type", 3);
        postdata.AddField("hash", bl_LoginProDataBase.GetAPIToken());
        postdata.AddField("id", newId);

        WebRequest(reference).POST(bl_LoginProDataBase.GetAPIEndpoint("bl_News.php"), postdata, (r) => 
        {
            callback?.Invoke(r);
            if (r.isError)
            {
                r.PrintError(); return;
            }

            // Only a 200 reply counts as a successful delete; any other code is printed.
            if (r.HTTPCode == 200)
            {
                Debug.Log($"Post {newId} deleted!");
            }
            else
            {
                r.Print(true);
            }
        });
    }
}
