// Stand-in for Photon PUN 2: the other clients on the Photon server, for tests and the host. They hold rooms and
// sit in rooms, and send only what a test makes them send (events here, RPCs in PhotonServerRpcs.cs); the local
// player stays the master client of any room it is in.
using Photon.Pun;
using Photon.Realtime;

namespace StandIn
{
    public static partial class PhotonServer
    {
        /// <summary>The round-trip time PhotonNetwork.GetPing reports (30 ms after a reset).</summary>
        public static int Ping { get { return PhotonNetwork.ping; } set { PhotonNetwork.ping = value; } }

        /// <summary>A room that other clients created in that lobby, holding one player per nickname (it is removed when the last leaves).</summary>
        public static Room AddRoom(string name, RoomOptions options, TypedLobby lobby, params string[] playerNickNames)
        {
            return PhotonNetwork.AddRemoteRoom(name, options, lobby, playerNickNames ?? new string[0]);
        }

        /// <summary>Another client enters the room; OnPlayerEnteredRoom follows when the local player is in it.</summary>
        public static Player AddPlayer(Room room, string nickName) { return PhotonNetwork.AddRemotePlayer(room, nickName); }

        /// <summary>Another client in the local player's room raises an event to all; it arrives on the next frame.</summary>
        public static void RaiseEvent(Player sender, byte eventCode, object eventContent) { PhotonNetwork.RemoteEvent(sender, eventCode, eventContent); }
    }
}
