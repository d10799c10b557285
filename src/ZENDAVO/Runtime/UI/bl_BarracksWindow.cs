using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The Barracks screen's window manager: its named windows, one open at a time. The open window's
/// button is made non-interactable, which is how the tabs tell the open one.
/// </summary>
public class bl_BarracksWindow : MonoBehaviour
{
    [Header("Windows")]
    public string firstWindow = "identity";
    public List<MenuWindow> windows = new List<MenuWindow>();

    public int CurrentWindow { get; set; } = -1;

    private void Start()
    {
        // Each window's button opens it, as the prefab wires them.
        for (int i = 0; i < windows.Count; i++)
        {
            int index = i;
            if (windows[i].OpenButton != null) windows[i].OpenButton.onClick.AddListener(() => OpenWindow(index));
        }
        OpenWindow(firstWindow);
    }

    public void OpenWindow(string windowName)
    {
        int index = windows.FindIndex(x => x.Name == windowName);
        if (index == -1)
        {
            Debug.LogWarning("Barracks window " + windowName + " doesn't exist.");
            return;
        }

        OpenWindow(index);
    }

    public void OpenWindow(int windowIndex)
    {
        // Reopening the current window is ignored.
        if (windowIndex == CurrentWindow || windowIndex < 0 || windowIndex >= windows.Count)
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

        public void SetActive(bool active)
        {
            if (Window != null)
                Window.SetActive(active);

            if (OpenButton != null)
                OpenButton.interactable = !active;
        }
    }
}
