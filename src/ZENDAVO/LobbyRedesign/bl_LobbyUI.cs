using System;
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The lobby's menu: its named windows, one shown at a time.
/// </summary>
public partial class bl_LobbyUI : MonoBehaviour
{
    public List<WindowUI> windows = new List<WindowUI>();

    /// <summary>Full-screen loading overlay, shown while a lobby request is on its way.</summary>
    public GameObject overAllEmptyLoading;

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
    /// Shows the window with that name and hides the others; an unknown name changes nothing. The open
    /// window's button is made non-interactable, which is how the top bar tells the open one.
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
            if (windows[i].OpenButton != null) windows[i].OpenButton.interactable = i != index;
        }
    }

    /// <summary>
    /// Photon region codes of the server clouds, in the order of the lobby's region buttons.
    /// </summary>
    public List<string> serverRegions = new List<string> { "eu", "us", "usw", "sa", "asia", "jp", "au", "in", "kr", "ru", "za" };

    /// <summary>
    /// Moves the connection to the server cloud at that index: disconnects from the current one
    /// and connects to the region once the disconnection is done. The region already connected to
    /// and an index outside the list change nothing.
    /// </summary>
    public void ChangeServerCloud(int id)
    {
        if (id < 0 || id >= serverRegions.Count) return;
        string region = serverRegions[id];
        if (PhotonNetwork.IsConnected && PhotonNetwork.CloudRegion == region) return;

        StopCoroutine(nameof(DoChangeServerCloud));
        StartCoroutine(nameof(DoChangeServerCloud), region);
    }

    IEnumerator DoChangeServerCloud(string region)
    {
        if (PhotonNetwork.IsConnected)
        {
            PhotonNetwork.Disconnect();
            yield return new WaitWhile(() => PhotonNetwork.IsConnected);
        }
        PhotonNetwork.ConnectToRegion(region);
    }

    /// <summary>
    /// Closes the game.
    /// </summary>
    public void Quit()
    {
        Application.Quit();
    }

    [Serializable]
    public class WindowUI
    {
        public string Name;
        public GameObject UIRoot;
        public Button OpenButton;
    }
}
