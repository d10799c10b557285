using UnityEngine;
using ZENDAVO.Runtime.UI.Bindings;

/// <summary>
/// A short notice to the local player, shown by the HUD's left notifier for a few seconds as it is made.
/// </summary>
public class ZENDAVOLocalNotification
{
    public const float ShowTime = 4f;

    public ZENDAVOLocalNotification(string text)
    {
        bl_UILeftNotifier notifier = Object.FindObjectOfType<bl_UILeftNotifier>(true);
        if (notifier == null)
        {
            Debug.Log(text);
            return;
        }
        notifier.gameObject.SetActive(true);
        notifier.SetInfo(text, ShowTime);
    }
}
