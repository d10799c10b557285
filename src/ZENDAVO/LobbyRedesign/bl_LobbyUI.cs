using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The lobby's menu: its named windows, one shown at a time.
/// </summary>
public partial class bl_LobbyUI : MonoBehaviour
{
    public List<WindowUI> windows = new List<WindowUI>();

    private static bl_LobbyUI _instance;
    public static bl_LobbyUI Instance
    {
        get
        {
            if (_instance == null) { _instance = FindObjectOfType<bl_LobbyUI>(); }
            return _instance;
        }
    }

    /// <summary>
    /// Shows the window with that name and hides the others; an unknown name changes nothing.
    /// </summary>
    public void ChangeWindow(string windowName)
    {
        int index = windows.FindIndex(x => x.Name == windowName);
        if (index == -1)
        {
            Debug.LogWarning("Lobby window " + windowName + " doesn't exist.");
            return;
        }

        for (int i = 0; i < windows.Count; i++)
        {
            if (windows[i].UIRoot != null) windows[i].UIRoot.SetActive(i == index);
        }
    }

    [Serializable]
    public class WindowUI
    {
        public string Name;
        public GameObject UIRoot;
    }
}
