/*
 * After the first scene loads, subscribes to bl_GameNews.onNewsEvent and answers "openhost" by
 * opening the lobby's host window when a lobby exists.
 */
using UnityEngine;

namespace ZENDAVO.Addon.News
{
    public class bl_NewsDemoEvent : MonoBehaviour
    {
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void InitializeOnLoadMethod()
        {
            // Removing before adding keeps a single subscription even if this runs again.
            bl_GameNews.onNewsEvent -= OnNewsEvent;
            bl_GameNews.onNewsEvent += OnNewsEvent;
        }

        static void OnNewsEvent(string param)
        {
            if(param == "openhost")
            {
                OpenHost();
            }
        }

        static void OpenHost()
        {
            if (bl_LobbyUI.Instance == null) return;

            bl_LobbyUI.Instance.ChangeWindow("host");

        }
    }
}
