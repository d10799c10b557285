// Stand-in for Photon PUN 2 (Photon.Realtime.Room, RoomInfo): a room on the server.
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Pun;

namespace Photon.Realtime
{
    public class RoomInfo
    {
        protected string name;
        protected byte maxPlayers;
        protected bool isOpen = true;
        protected bool isVisible = true;
        protected Hashtable customProperties = new Hashtable();

        internal RoomInfo(string roomName) { name = roomName; }

        public string Name { get { return name; } }
        public byte MaxPlayers { get { return maxPlayers; } }
        public bool IsOpen { get { return isOpen; } }
        public bool IsVisible { get { return isVisible; } }
        public Hashtable CustomProperties { get { return customProperties; } }
    }

    public class Room : RoomInfo
    {
        internal readonly TypedLobby Lobby;
        internal int nextActorNumber = 2;

        internal Room(string roomName, RoomOptions options, TypedLobby lobby) : base(roomName)
        {
            options = options ?? new RoomOptions();
            isOpen = options.IsOpen;
            isVisible = options.IsVisible;
            maxPlayers = options.MaxPlayers;
            PropertiesListedInLobby = options.CustomRoomPropertiesForLobby ?? new string[0];
            if (options.CustomRoomProperties != null) PhotonNetwork.Merge(customProperties, options.CustomRoomProperties);
            Lobby = lobby ?? TypedLobby.Default;
            Players = new Dictionary<int, Player>();
        }

        public int PlayerCount { get { return Players.Count; } }
        public new byte MaxPlayers { get { return maxPlayers; } set { maxPlayers = value; } }
        public new bool IsOpen { get { return isOpen; } set { isOpen = value; } }
        public new bool IsVisible { get { return isVisible; } set { isVisible = value; } }
        public Dictionary<int, Player> Players { get; private set; }
        public int MasterClientId { get; internal set; }
        public string[] PropertiesListedInLobby { get; private set; }

        /// <summary>New values (null removes a key) arrive with OnRoomPropertiesUpdate on every client in the room.</summary>
        public bool SetCustomProperties(Hashtable propertiesToSet)
        {
            return PhotonNetwork.SetRoomProperties(this, propertiesToSet);
        }

        internal bool IsFull { get { return maxPlayers > 0 && Players.Count >= maxPlayers; } }
    }
}
