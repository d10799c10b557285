using System;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;

/// <summary>
/// Photon's room callbacks as static events, so a component can listen without being a callback target.
/// The relay registers itself with PhotonNetwork when a listener subscribes.
/// </summary>
public static class bl_PhotonCallbacks
{
    private static Action<Player> playerEnteredRoom;
    private static readonly Relay relay = new Relay();

    /// <summary>Another player entered the room the local player is in.</summary>
    public static event Action<Player> PlayerEnteredRoom
    {
        add { PhotonNetwork.AddCallbackTarget(relay); playerEnteredRoom += value; }
        remove { playerEnteredRoom -= value; }
    }

    private class Relay : IInRoomCallbacks
    {
        public void OnPlayerEnteredRoom(Player newPlayer)
        {
            if (playerEnteredRoom == null) return;
            foreach (Action<Player> listener in playerEnteredRoom.GetInvocationList())
            {
                // A listener whose object is gone without unsubscribing is dropped.
                if (listener.Target is UnityEngine.Object o && o == null) { playerEnteredRoom -= listener; continue; }
                listener(newPlayer);
            }
        }

        public void OnPlayerLeftRoom(Player otherPlayer) { }
        public void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged) { }
        public void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps) { }
        public void OnMasterClientSwitched(Player newMasterClient) { }
    }
}
