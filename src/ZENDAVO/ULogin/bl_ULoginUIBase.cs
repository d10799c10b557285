using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using ZENDAVO.ULogin.UI;

namespace ZENDAVO.ULogin
{
    /// <summary>
    /// The login screen's UI: its windows and the play-as-guest button.
    /// </summary>
    public class bl_ULoginUIBase : MonoBehaviour
    {
        public List<MenuWindow> windows = new List<MenuWindow>();
        public string firstWindow = "login";
        public bl_HeaderUI header;
        public Button playAsGuestButton;

        private int currentWindow = -1;
        /// <summary>The windows shown before the current one, last on top.</summary>
        private List<int> history = new List<int>();

        private static bl_ULoginUIBase _instance;
        public static bl_ULoginUIBase Instance
        {
            get
            {
                if (_instance == null) { _instance = FindObjectOfType<bl_ULoginUIBase>(); }
                return _instance;
            }
        }

        private void Awake()
        {
            ChangeWindow(firstWindow);
        }

        /// <summary>
        /// Shows the window with that name, hides the others and sets the header up for it; GoBack
        /// returns to the window left.
        /// </summary>
        public void ChangeWindow(string windowName)
        {
            int index = windows.FindIndex(x => x.Name == windowName);
            if (index == -1)
            {
                Debug.LogWarning("Login window " + windowName + " doesn't exist.");
                return;
            }
            if (index == currentWindow) return;

            if (currentWindow != -1) history.Add(currentWindow);
            Open(index);
        }

        /// <summary>
        /// Returns to the window shown before the current one.
        /// </summary>
        public void GoBack()
        {
            if (history.Count == 0) return;

            int previous = history[history.Count - 1];
            history.RemoveAt(history.Count - 1);
            Open(previous);
        }

        void Open(int index)
        {
            currentWindow = index;
            for (int i = 0; i < windows.Count; i++)
            {
                if (windows[i].Window != null) windows[i].Window.SetActive(i == index);
            }
            if (header != null) header.SetupFor(windows[index]);
        }

        public void SetPlayAsGuestButtonActive(bool active)
        {
            if (playAsGuestButton == null) return;
            playAsGuestButton.gameObject.SetActive(active);
        }

        /// <summary>
        /// A window of the login screen and what the header shows with it.
        /// </summary>
        [Serializable]
        public class MenuWindow
        {
            public string Name;
            public GameObject Window;
            public string DisplayName;
            public HeaderParts HeaderToShow;
            public UnityEvent onBack = new UnityEvent();

            [Flags]
            public enum HeaderParts
            {
                Empty = 1,
                Title = 2,
                GameTitle = 4,
            }
        }
    }
}
