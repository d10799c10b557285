/*
 * Manages the admin panel's windows, its loading overlay and its confirmation dialog. OpenWindow
 * shows the named window and hides every other listed one. The static SetLoading and
 * ShowConfirmationWindow reach the panel through Instance, which finds the scene's manager on
 * first use and caches it; both do nothing when no manager is in the scene.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ZENDAVO.ULogin
{
    /// <summary>
    /// The admin panel: its named windows (one shown at a time), the loading overlay and the
    /// confirmation window shared by the admin tools.
    /// </summary>
    public class bl_AdminWindowManager : MonoBehaviour
    {
        public List<AdminWindow> windows = new List<AdminWindow>();
        [SerializeField] private GameObject loadingUI = null;

        [Header("Confirmation")]
        [SerializeField] private GameObject confirmationWindow = null;
        [SerializeField] private TextMeshProUGUI confirmationText = null;
        [SerializeField] private Button confirmButton = null;
        [SerializeField] private Button cancelButton = null;

        private static bl_AdminWindowManager _instance;

        public void OpenWindow(string windowName)
        {
            // Names must match exactly, and the first match wins. An unknown name only logs a
            // warning and leaves the visible window unchanged.
            int index = windows.FindIndex(x => x.Name == windowName);
            if (index == -1)
            {
                Debug.LogWarning("Admin window " + windowName + " doesn't exist.");
                return;
            }

            for (int i = 0; i < windows.Count; i++)
            {
                // Entries with no Window are skipped. Later entries sharing the matched name are
                // hidden.
                if (windows[i].Window != null) windows[i].Window.SetActive(i == index);
            }
        }

        public static void SetLoading(bool active)
        {
            if (Instance == null || Instance.loadingUI == null) return;
            Instance.loadingUI.SetActive(active);
        }

        /// <summary>
        /// Asks the admin to confirm; onConfirm runs only if the confirm button is clicked.
        /// Either button closes the window.
        /// </summary>
        public static void ShowConfirmationWindow(string message, Action onConfirm)
        {
            var manager = Instance;
            if (manager == null) return;

            manager.confirmationText.text = message;
            // Old listeners are removed first, so a previous request's onConfirm cannot run on
            // this click.
            manager.confirmButton.onClick.RemoveAllListeners();
            manager.confirmButton.onClick.AddListener(() =>
            {
                // The window is hidden before onConfirm runs, so a callback that opens another
                // confirmation leaves that new one visible.
                manager.confirmationWindow.SetActive(false);
                onConfirm?.Invoke();
            });
            manager.cancelButton.onClick.RemoveAllListeners();
            manager.cancelButton.onClick.AddListener(() => manager.confirmationWindow.SetActive(false));
            manager.confirmationWindow.SetActive(true);
        }

        public static bl_AdminWindowManager Instance
        {
            get
            {
                // Unity's == null is also true for a destroyed manager, so a destroyed one is
                // looked up again instead of reused.
                if (_instance == null) { _instance = FindObjectOfType<bl_AdminWindowManager>(); }
                return _instance;
            }
        }

        [Serializable]
        public class AdminWindow
        {
            public string Name;
            public GameObject Window;
        }
    }
}
