using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace ZENDAVO.LobbyRedesign
{
    /// <summary>
    /// Troca para a janela de criar sala (host) ao ser clicado.
    /// 
    /// Se o nome da janela for diferente, altere o campo windowName no Inspector.
    /// O nome deve corresponder exatamente a um item da lista windows do bl_LobbyUI.
    /// </summary>
    [AddComponentMenu("ZENDAVO/Lobby/AC Window Button")]
    [RequireComponent(typeof(Button))]
    public class bl_ACCreateRoomButton : MonoBehaviour
    {
        [Tooltip("Window name to open. Must exist in bl_LobbyUI.windows (e.g. 'host').")]
        public string windowName = "host";

        private void Start()
        {
            Button btn = GetComponent<Button>();
            if (btn == null)
                return;

            // The listener is added in code. If Open is also wired in the Inspector, each click
            // opens the window twice.
            btn.onClick.AddListener(Open);
        }

        public void Open()
        {
            // The lobby is looked up on each click, so it may appear after this button starts.
            bl_LobbyUI lobby = bl_ACLobbyUI.Lobby;
            if (lobby == null)
            {
                Debug.LogWarning("[bl_ACCreateRoomButton] bl_LobbyUI nao encontrado na cena.");
                return;
            }
            lobby.ChangeWindow(windowName);
        }
    }
}
