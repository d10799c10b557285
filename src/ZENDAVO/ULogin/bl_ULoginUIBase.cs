using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ZENDAVO.ULogin
{
    /// <summary>
    /// The login screen's UI: its windows and the play-as-guest button.
    /// </summary>
    public class bl_ULoginUIBase : MonoBehaviour
    {
        public Button playAsGuestButton;

        private static bl_ULoginUIBase _instance;
        public static bl_ULoginUIBase Instance
        {
            get
            {
                if (_instance == null) { _instance = FindObjectOfType<bl_ULoginUIBase>(); }
                return _instance;
            }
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
