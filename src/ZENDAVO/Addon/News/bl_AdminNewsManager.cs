/*
 * Switches between named admin news windows, showing exactly one at a time and disabling the
 * button that opens the shown one. Awake opens the first window, and other scripts switch windows
 * by name through the lazily found Instance.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ZENDAVO.Addon.News
{
    public class bl_AdminNewsManager : MonoBehaviour
    {
        [Header("Windows")]
        public string firstWindow = "list";
        public List<MenuWindow> windows;

        /// <summary>
        /// Starts at -1, so the first OpenWindow call never matches it and always runs.
        /// </summary>
        public int CurrentWindow { get; set; } = -1;

        private static bl_AdminNewsManager _Instance;

        private void Awake()
        {
            OpenWindow(firstWindow);
        }

        public void OpenWindow(string windowName)
        {
            int index = windows.FindIndex(x => x.Name == windowName);
            if (index == -1)
            {
                Debug.LogWarning("Pause window " + windowName + " doesn't exist.");
                return;
            }

            OpenWindow(index);
        }

        public void OpenWindow(int windowIndex)
        {
            // Opening the window already shown does nothing, so its onOpen does not run again.
            if (windowIndex == CurrentWindow)
                return;

            CurrentWindow = windowIndex;

            windows.ForEach(x => x.SetActive(false));
            windows[CurrentWindow].SetActive(true);
        }

        [System.Serializable]
        public class MenuWindow
        {
            public string Name;
            public GameObject Window;
            public Button OpenButton;
            [BelranixToogle] public bool Active = true;
            public bl_EventHandler.UEvent onOpen;

            public void SetActive(bool active)
            {
                if (Window != null)
                    Window.SetActive(active);

                if (OpenButton != null)
                    OpenButton.interactable = !active;

                // onOpen fires on every SetActive call, when hiding as well as showing, so each
                // window's event runs on every switch.
                onOpen?.Invoke();
            }
        }

        public static bl_AdminNewsManager Instance
        {
            get
            {
                if (_Instance == null) { _Instance = FindObjectOfType<bl_AdminNewsManager>(); }
                return _Instance;
            }
        }
    }
}
