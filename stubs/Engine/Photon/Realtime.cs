// Stand-in for Photon PUN 2 (Photon.Realtime): client states, lobbies, room options, event options, error codes
// and the callback interfaces that PhotonNetwork raises.
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;

namespace Photon.Realtime
{
    public enum ClientState
    {
        PeerCreated, Authenticating, Authenticated, JoiningLobby, JoinedLobby, DisconnectingFromMasterServer,
        ConnectingToGameServer, ConnectedToGameServer, Joining, Joined, Leaving, DisconnectingFromGameServer,
        ConnectingToMasterServer, Disconnecting, Disconnected, ConnectedToMasterServer, ConnectingToNameServer,
        ConnectedToNameServer, DisconnectingFromNameServer, ConnectWithFallbackProtocol
    }

    public enum DisconnectCause
    {
        None, ExceptionOnConnect, DnsExceptionOnConnect, ServerAddressInvalid, Exception, ServerTimeout, ClientTimeout,
        DisconnectByServerLogic, DisconnectByServerReasonUnknown, InvalidAuthentication, CustomAuthenticationFailed,
        AuthenticationTicketExpired, MaxCcuReached, InvalidRegion, OperationNotAllowedInCurrentState, DisconnectByClientLogic,
        DisconnectByOperationLimit, DisconnectByDisconnectMessage, ApplicationQuit
    }

    public enum LobbyType : byte { Default = 0, SqlLobby = 2, AsyncRandomLobby = 3 }

    public enum MatchmakingMode : byte { FillRoom = 0, SerialMatching = 1, RandomMatching = 2 }

    public enum ReceiverGroup : byte { Others = 0, All = 1, MasterClient = 2 }

    /// <summary>A lobby by name and type; an empty name is the default lobby, whatever the type.</summary>
    public class TypedLobby
    {
        public static readonly TypedLobby Default = new TypedLobby();
        public string Name;
        public LobbyType Type;

        public TypedLobby() { Name = string.Empty; Type = LobbyType.Default; }
        public TypedLobby(string name, LobbyType type) { Name = name; Type = type; }

        public bool IsDefault { get { return string.IsNullOrEmpty(Name); } }
        internal string Key { get { return IsDefault ? "" : (int)Type + ":" + Name; } }
    }

    public class RoomOptions
    {
        public bool IsVisible = true;
        public bool IsOpen = true;
        public byte MaxPlayers;
        public bool PublishUserId;
        public Hashtable CustomRoomProperties;
        public string[] CustomRoomPropertiesForLobby = new string[0];
    }

    public class RaiseEventOptions
    {
        public static readonly RaiseEventOptions Default = new RaiseEventOptions();
        public int[] TargetActors;
        public ReceiverGroup Receivers;
    }

    /// <summary>The Photon server's return codes used by the failure callbacks.</summary>
    public class ErrorCode
    {
        public const int InvalidOperation = -2;
        public const int GameIdAlreadyExists = 32766;
        public const int GameFull = 32765;
        public const int GameClosed = 32764;
        public const int NoRandomMatchFound = 32760;
        public const int GameDoesNotExist = 32758;
    }

    /// <summary>
    /// Photon's interface also declares OnRegionListReceived, OnCustomAuthenticationResponse and
    /// OnCustomAuthenticationFailed, but this stub has only these three.
    /// </summary>
    public interface IConnectionCallbacks
    {
        void OnConnected();
        void OnConnectedToMaster();
        void OnDisconnected(DisconnectCause cause);
    }

    /// <summary>
    /// Photon's interface also declares OnFriendListUpdate, which this stub leaves out.
    /// </summary>
    public interface IMatchmakingCallbacks
    {
        void OnCreatedRoom();
        void OnCreateRoomFailed(short returnCode, string message);
        void OnJoinedRoom();
        void OnJoinRoomFailed(short returnCode, string message);
        void OnJoinRandomFailed(short returnCode, string message);
        void OnLeftRoom();
    }

    public interface IInRoomCallbacks
    {
        void OnPlayerEnteredRoom(Player newPlayer);
        void OnPlayerLeftRoom(Player otherPlayer);
        void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged);
        void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps);
        void OnMasterClientSwitched(Player newMasterClient);
    }

    public interface IOnEventCallback
    {
        void OnEvent(EventData photonEvent);
    }

    /// <summary>The client behind PhotonNetwork; here it only hands received events to its subscribers.</summary>
    public class LoadBalancingClient
    {
        public event Action<EventData> EventReceived;

        internal void OnEvent(EventData photonEvent)
        {
            var handlers = EventReceived;
            if (handlers == null) return;
            // Each handler is called on its own, and an exception it throws is reported, so later
            // handlers still get the event; Photon's client invokes the delegate as a whole, so
            // there a throwing handler stops the rest.
            foreach (Action<EventData> h in handlers.GetInvocationList())
                try { h(photonEvent); } catch (Exception ex) { StandIn.EngineLoop.Report(ex); }
        }
    }
}
