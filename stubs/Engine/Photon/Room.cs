// Stand-in for Photon PUN 2 (Photon.Realtime.Room, RoomInfo): a room on the server.
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Pun;

namespace Photon.Realtime
{
    public class RoomInfo
    {
        protected string name;
        protected Hashtable customProperties = new Hashtable();

        internal RoomInfo(string roomName) { name = roomName; }

        public string Name { get { return name; } }
        public Hashtable CustomProperties { get { return customProperties; } }
    }

    public class Room : RoomInfo
    {
        internal readonly TypedLobby Lobby;
        internal int nextActorNumber = 2;

        internal Room(string roomName, RoomOptions options, TypedLobby lobby) : base(roomName)
        {
            options = options ?? new RoomOptions();
            IsOpen = options.IsOpen;
            IsVisible = options.IsVisible;
            MaxPlayers = options.MaxPlayers;
            PropertiesListedInLobby = options.CustomRoomPropertiesForLobby ?? new string[0];
            if (options.CustomRoomProperties != null) PhotonNetwork.Merge(customProperties, options.CustomRoomProperties);
            Lobby = lobby ?? TypedLobby.Default;
            Players = new Dictionary<int, Player>();
        }

        public int PlayerCount { get { return Players.Count; } }
        public byte MaxPlayers { get; set; }
        public bool IsOpen { get; set; }
        public bool IsVisible { get; set; }
        public Dictionary<int, Player> Players { get; private set; }
        public int MasterClientId { get; internal set; }
        public string[] PropertiesListedInLobby { get; private set; }

        /// <summary>New values (null removes a key) arrive with OnRoomPropertiesUpdate on every client in the room.</summary>
        public bool SetCustomProperties(Hashtable propertiesToSet)
        {
            // Photon's method also takes expectedProperties, for a compare-and-set, and webFlags;
            // this stub accepts neither.
            return PhotonNetwork.SetRoomProperties(this, propertiesToSet);
        }

        internal bool IsFull { get { return MaxPlayers > 0 && Players.Count >= MaxPlayers; } }
    }
}
