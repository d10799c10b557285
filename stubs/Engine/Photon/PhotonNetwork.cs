// Stand-in for Photon PUN 2 (Photon.Pun.PhotonNetwork): the client and the Photon server in one process. One
// local player (actor 1), master client of every room it creates or joins. Answers come on the next frame through
// StandIn.EngineLoop.Post, as PUN dispatches them.
using System;
using System.Collections;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Photon.Pun
{
    public static class PhotonNetwork
    {
        const int MaxViewIds = 1000;

        static ClientState state;
        static int session;
        static Room currentRoom;
        internal static int ping;
        internal static readonly List<Room> rooms = new List<Room>();
        static readonly List<object> targets = new List<object>();
        static readonly Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();
        static readonly List<GameObject> instantiated = new List<GameObject>();
        static readonly Dictionary<(Type, string), MethodInfo[]> rpcMethods = new Dictionary<(Type, string), MethodInfo[]>();
        static int lastViewSubId;

        static PhotonNetwork()
        {
            StandIn.EngineLoop.ResetHooks += Reset;
            Reset();
        }

        /// <summary>Forgets the connection, rooms, views and callback targets (run by EngineLoop.Reset).</summary>
        static void Reset()
        {
            session++;
            state = ClientState.PeerCreated;
            currentRoom = null;
            ping = 30;
            rooms.Clear(); targets.Clear(); views.Clear(); instantiated.Clear();
            lastViewSubId = 0;
            NetworkingClient = new LoadBalancingClient();
            // The local player's actor number is fixed at 1 from the start in this stub, whereas
            // PUN gives it -1 until a server assigns one on joining a room.
            LocalPlayer = new Player(string.Empty, 1, true);
            PrefabPool = new DefaultPool();
            SendRate = 30;
            SerializationRate = 10;
            AutomaticallySyncScene = false;
        }

        public static LoadBalancingClient NetworkingClient { get; private set; }
        public static Player LocalPlayer { get; private set; }
        public static IPunPrefabPool PrefabPool { get; set; }
        public static int SendRate { get; set; }
        public static int SerializationRate { get; set; }
        public static bool AutomaticallySyncScene { get; set; }

        public static string NickName { get { return LocalPlayer.NickName; } set { LocalPlayer.NickName = value; } }
        public static string CloudRegion { get; private set; }

        public static ClientState NetworkClientState { get { return state; } }

        public static bool IsConnected { get { return state != ClientState.PeerCreated && state != ClientState.Disconnected; } }

        public static bool IsConnectedAndReady
        {
            get
            {
                switch (state)
                {
                    case ClientState.ConnectedToMasterServer: case ClientState.Joined: return true;
                    default: return false;
                }
            }
        }

        public static bool InRoom { get { return NetworkClientState == ClientState.Joined; } }
        public static Room CurrentRoom { get { return currentRoom; } }
        public static bool IsMasterClient { get { return currentRoom != null && currentRoom.MasterClientId == LocalPlayer.ActorNumber; } }
        public static Player MasterClient { get { return currentRoom == null ? null : FindPlayer(currentRoom.MasterClientId); } }

        public static Player[] PlayerList
        {
            get { return currentRoom == null ? new Player[0] : currentRoom.Players.Values.OrderBy(p => p.ActorNumber).ToArray(); }
        }

        /// <summary>No network here: a fixed round-trip time (StandIn.PhotonServer.Ping sets it).</summary>
        public static int GetPing() { return ping; }

        // ---------------------------------------------------------------- callbacks
        public static void AddCallbackTarget(object target)
        {
            if (target == null || target is PhotonView || targets.Any(t => ReferenceEquals(t, target))) return;
            targets.Add(target);
            if (target is IOnEventCallback e) NetworkingClient.EventReceived += e.OnEvent;
        }

        public static void RemoveCallbackTarget(object target)
        {
            int i = targets.FindIndex(t => ReferenceEquals(t, target));
            if (i < 0) return;
            targets.RemoveAt(i);
            if (target is IOnEventCallback e) NetworkingClient.EventReceived -= e.OnEvent;
        }

        /// <summary>Calls every registered target of that kind; one target's exception is logged and the others still run.</summary>
        static void Raise<T>(Action<T> call)
        {
            foreach (var t in targets.OfType<T>().ToList())
                try { call(t); } catch (Exception ex) { StandIn.EngineLoop.Report(ex); }
        }

        /// <summary>The server's answer: on the next frame, dropped if the client disconnected or was reset meanwhile.</summary>
        static void Answer(Action a)
        {
            int s = session;
            StandIn.EngineLoop.Post(() => { if (s == session) a(); });
        }

        // ---------------------------------------------------------------- connection
        public static bool ConnectUsingSettings() { return Connect("eu"); }
        public static bool ConnectToRegion(string region) { return Connect(region); }

        /// <summary>
        /// This stub ignores the PhotonServerSettings asset, so ConnectUsingSettings always ends up
        /// in region "eu"; PUN takes the AppId and region from those settings, or pings for the
        /// best region.
        /// </summary>
        static bool Connect(string region)
        {
            if (IsConnected) { Debug.LogWarning("ConnectUsingSettings() failed. Can only connect while in state 'Disconnected'. Current state: " + state); return false; }
            state = ClientState.ConnectingToMasterServer;
            if (LocalPlayer.UserId == null) LocalPlayer.UserId = Guid.NewGuid().ToString();
            Answer(() =>
            {
                state = ClientState.ConnectedToMasterServer;
                CloudRegion = region;
                Raise<IConnectionCallbacks>(t => t.OnConnected());
                Raise<IConnectionCallbacks>(t => t.OnConnectedToMaster());
            });
            return true;
        }

        public static void Disconnect()
        {
            if (!IsConnected || state == ClientState.Disconnecting) return;
            state = ClientState.Disconnecting;
            session++;
            Answer(() =>
            {
                bool wasInRoom = LeaveCurrentRoom();
                state = ClientState.Disconnected;
                CloudRegion = null;
                if (wasInRoom) Raise<IMatchmakingCallbacks>(t => t.OnLeftRoom());
                Raise<IConnectionCallbacks>(t => t.OnDisconnected(DisconnectCause.DisconnectByClientLogic));
            });
        }

        static bool OnMaster(string operation)
        {
            if (state == ClientState.ConnectedToMasterServer) return true;
            Debug.LogError(operation + " failed. Client is not on Master Server or not yet ready to call operations (State: " + NetworkClientState + "). Wait for callback: OnConnectedToMaster.");
            return false;
        }

        // ---------------------------------------------------------------- rooms
        public static bool CreateRoom(string roomName, RoomOptions roomOptions = null, TypedLobby typedLobby = null)
        {
            if (!OnMaster("CreateRoom")) return false;
            var lobby = typedLobby ?? TypedLobby.Default;
            Answer(() =>
            {
                if (!string.IsNullOrEmpty(roomName) && FindRoom(roomName) != null)
                {
                    Raise<IMatchmakingCallbacks>(t => t.OnCreateRoomFailed(ErrorCode.GameIdAlreadyExists, "A game with the specified id already exist."));
                    return;
                }
                var room = new Room(string.IsNullOrEmpty(roomName) ? Guid.NewGuid().ToString() : roomName, roomOptions, lobby);
                rooms.Add(room);
                Enter(room);
                Raise<IMatchmakingCallbacks>(t => t.OnCreatedRoom());
                Raise<IMatchmakingCallbacks>(t => t.OnJoinedRoom());
            });
            return true;
        }

        public static bool JoinRoom(string roomName)
        {
            if (!OnMaster("JoinRoom")) return false;
            if (string.IsNullOrEmpty(roomName)) { Debug.LogError("JoinRoom failed. A roomname is required. If you don't know one, how will you join?"); return false; }
            Answer(() => JoinExisting(FindRoom(roomName)));
            return true;
        }

        static void JoinExisting(Room room)
        {
            short code = 0;
            string message = null;
            if (room == null) { code = ErrorCode.GameDoesNotExist; message = "Game does not exist"; }
            else if (!room.IsOpen) { code = ErrorCode.GameClosed; message = "Game closed"; }
            else if (room.IsFull) { code = ErrorCode.GameFull; message = "Game full"; }
            if (code != 0) { Raise<IMatchmakingCallbacks>(t => t.OnJoinRoomFailed(code, message)); return; }
            Enter(room);
            Raise<IMatchmakingCallbacks>(t => t.OnJoinedRoom());
        }

        /// <summary>Joins an open, visible, not full room of the lobby whose lobby-listed properties match; in an SQL lobby the filter
        /// (e.g. "C0 = 1 AND C1 >= 900") is evaluated over them. None: OnJoinRandomFailed(32760).</summary>
        public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers, MatchmakingMode matchingType, TypedLobby typedLobby, string sqlLobbyFilter)
        {
            if (!OnMaster("JoinRandomRoom")) return false;
            var lobby = typedLobby ?? TypedLobby.Default;
            var expected = expectedCustomRoomProperties == null ? null : (Hashtable)Transfer(expectedCustomRoomProperties);
            Answer(() =>
            {
                List<Room> found;
                try
                {
                    found = rooms.Where(r => r.Lobby.Key == lobby.Key && r.IsOpen && r.IsVisible && !r.IsFull
                        && (expectedMaxPlayers == 0 || r.MaxPlayers == expectedMaxPlayers)
                        && (expected == null || expected.All(e => r.PropertiesListedInLobby.Contains(e.Key as string) && Equals(r.CustomProperties[e.Key], e.Value)))
                        && (lobby.Type != LobbyType.SqlLobby || string.IsNullOrEmpty(sqlLobbyFilter) || StandIn.SqlLobbyFilter.Matches(sqlLobbyFilter, r))).ToList();
                }
                catch (FormatException ex)
                {
                    Raise<IMatchmakingCallbacks>(t => t.OnJoinRandomFailed(ErrorCode.InvalidOperation, ex.Message));
                    return;
                }
                if (found.Count == 0) { Raise<IMatchmakingCallbacks>(t => t.OnJoinRandomFailed(ErrorCode.NoRandomMatchFound, "No match found")); return; }
                Enter(matchingType == MatchmakingMode.RandomMatching ? found[UnityEngine.Random.Range(0, found.Count)] : found[0]);
                Raise<IMatchmakingCallbacks>(t => t.OnJoinedRoom());
            });
            return true;
        }

        /// <summary>
        /// The becomeInactive argument is ignored here and the local player is always removed from
        /// the room; PUN instead keeps the player as inactive when the room has a PlayerTtl.
        /// </summary>
        public static bool LeaveRoom(bool becomeInactive = true)
        {
            if (currentRoom == null || state != ClientState.Joined)
            {
                Debug.LogWarning("PhotonNetwork.CurrentRoom is null. You don't have to call LeaveRoom() when you're not in one. State: " + NetworkClientState);
                return false;
            }
            state = ClientState.Leaving;
            Answer(() =>
            {
                LeaveCurrentRoom();
                state = ClientState.ConnectingToMasterServer;
                Raise<IMatchmakingCallbacks>(t => t.OnLeftRoom());
                Answer(() =>
                {
                    state = ClientState.ConnectedToMasterServer;
                    Raise<IConnectionCallbacks>(t => t.OnConnectedToMaster());
                });
            });
            return true;
        }

        static void Enter(Room room)
        {
            state = ClientState.Joined;
            currentRoom = room;
            room.Players[LocalPlayer.ActorNumber] = LocalPlayer;
            // The local player always becomes master client on entering, even a room that already
            // has players; in PUN the existing master client keeps that role.
            room.MasterClientId = LocalPlayer.ActorNumber;
            LocalPlayer.RoomReference = room;
        }

        /// <summary>Takes the local player out of its room, destroys what it instantiated there, and drops the room once empty.</summary>
        static bool LeaveCurrentRoom()
        {
            var room = currentRoom;
            if (room == null) return false;
            room.Players.Remove(LocalPlayer.ActorNumber);
            LocalPlayer.RoomReference = null;
            currentRoom = null;
            room.MasterClientId = room.Players.Count == 0 ? 0 : room.Players.Keys.Min();
            if (room.Players.Count == 0) rooms.Remove(room);
            foreach (var go in instantiated.ToList()) if (go != null) PrefabPool.Destroy(go);
            instantiated.Clear();
            return true;
        }

        internal static Room FindRoom(string name) { return rooms.FirstOrDefault(r => r.Name == name); }

        internal static Player FindPlayer(int actorNumber)
        {
            Player p;
            if (currentRoom != null && currentRoom.Players.TryGetValue(actorNumber, out p)) return p;
            return actorNumber == LocalPlayer.ActorNumber ? LocalPlayer : null;
        }

        // ---------------------------------------------------------------- properties
        internal static bool SetRoomProperties(Room room, Hashtable propertiesToSet)
        {
            if (propertiesToSet == null || propertiesToSet.Count == 0) return false;
            var changed = StringKeys(propertiesToSet);
            if (room != currentRoom) { Merge(room.CustomProperties, changed); return true; }
            Answer(() =>
            {
                if (room != currentRoom) return;
                Merge(room.CustomProperties, changed);
                Raise<IInRoomCallbacks>(t => t.OnRoomPropertiesUpdate(changed));
            });
            return true;
        }

        internal static bool SetPlayerProperties(Player player, Hashtable propertiesToSet)
        {
            if (propertiesToSet == null || propertiesToSet.Count == 0) return false;
            var changed = StringKeys(propertiesToSet);
            var room = player.RoomReference;
            if (room == null || room != currentRoom) { Merge(player.CustomProperties, changed); return true; }
            Answer(() =>
            {
                if (player.RoomReference != room || room != currentRoom) return;
                Merge(player.CustomProperties, changed);
                Raise<IInRoomCallbacks>(t => t.OnPlayerPropertiesUpdate(player, changed));
            });
            return true;
        }

        /// <summary>Sets the given values into the target; a null value removes its key, as Photon does.</summary>
        internal static void Merge(Hashtable target, Hashtable values)
        {
            foreach (DictionaryEntry e in values)
            {
                if (e.Value == null) target.Remove(e.Key);
                else target[e.Key] = Transfer(e.Value);
            }
        }

        /// <summary>Custom properties keep only string keys, as PUN sends them.</summary>
        static Hashtable StringKeys(Hashtable values)
        {
            var copy = new Hashtable();
            foreach (DictionaryEntry e in values) if (e.Key is string) copy[e.Key] = Transfer(e.Value);
            return copy;
        }

        /// <summary>A value as it arrives after Photon serialized it: enums as their number, hashtables and arrays copied.</summary>
        internal static object Transfer(object value)
        {
            switch (value)
            {
                case Hashtable h:
                    var copy = new Hashtable(h.Count);
                    foreach (DictionaryEntry e in h) copy[Transfer(e.Key)] = Transfer(e.Value);
                    return copy;
                case Enum e:
                    return Convert.ChangeType(e, Enum.GetUnderlyingType(e.GetType()));
                case object[] a:
                    return a.Select(Transfer).ToArray();
                case Array a:
                    return a.Clone();
                default:
                    return value;
            }
        }

        // ---------------------------------------------------------------- events
        public static bool RaiseEvent(byte eventCode, object eventContent, RaiseEventOptions raiseEventOptions, SendOptions sendOptions)
        {
            var options = raiseEventOptions ?? RaiseEventOptions.Default;
            if (!InRoom || eventCode >= 200)
            {
                Debug.LogWarning("RaiseEvent(" + eventCode + ") failed. Your event is not being sent! Check if your are in a Room and the eventCode must be less than 200 (0..199).");
                return false;
            }
            bool toLocal = options.TargetActors != null
                ? Array.IndexOf(options.TargetActors, LocalPlayer.ActorNumber) >= 0
                : options.Receivers == ReceiverGroup.All || (options.Receivers == ReceiverGroup.MasterClient && IsMasterClient);
            if (toLocal)
            {
                var data = new EventData { Code = eventCode, Sender = LocalPlayer.ActorNumber, CustomData = Transfer(eventContent) };
                var client = NetworkingClient;
                Answer(() => client.OnEvent(data));
            }
            return true;
        }

        /// <summary>An event another client in the current room sent to all (StandIn.PhotonServer).</summary>
        internal static void RemoteEvent(Player sender, byte eventCode, object eventContent)
        {
            if (currentRoom == null || sender.RoomReference != currentRoom) return;
            var data = new EventData { Code = eventCode, Sender = sender.ActorNumber, CustomData = Transfer(eventContent) };
            var client = NetworkingClient;
            Answer(() => client.OnEvent(data));
        }

        // ---------------------------------------------------------------- views and RPCs
        public static PhotonView GetPhotonView(int viewID)
        {
            PhotonView view;
            return views.TryGetValue(viewID, out view) && view != null ? view : null;
        }

        internal static void ChangeViewId(PhotonView view, int oldId)
        {
            PhotonView listed;
            if (oldId != 0 && views.TryGetValue(oldId, out listed) && ReferenceEquals(listed, view)) views.Remove(oldId);
            if (view.ViewID == 0) return;
            if (views.TryGetValue(view.ViewID, out listed) && listed != null && !ReferenceEquals(listed, view))
                Debug.LogError("PhotonView ID duplicate found: " + view.ViewID + ". New: " + view + " old: " + listed + ". Maybe one wasn't destroyed on scene load?! Check for 'DontDestroyOnLoad'. Destroying old entry, adding new.");
            views[view.ViewID] = view;
        }

        internal static void UnregisterView(PhotonView view)
        {
            PhotonView listed;
            if (views.TryGetValue(view.ViewID, out listed) && ReferenceEquals(listed, view)) views.Remove(view.ViewID);
        }

        internal static int AllocateViewId(int ownerId)
        {
            for (int i = 0; i < MaxViewIds - 1; i++)
            {
                lastViewSubId = lastViewSubId % (MaxViewIds - 1) + 1;
                int id = ownerId * MaxViewIds + lastViewSubId;
                if (GetPhotonView(id) == null) return id;
            }
            throw new Exception(string.Format("AllocateViewID() failed. The client has no more ViewIDs for actor {0}.", ownerId));
        }

        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null)
        {
            if (currentRoom == null) { Debug.LogError("PhotonNetwork.Instantiate() can only instantiate objects when connected to a Game Server/in a room. State: " + NetworkClientState); return null; }
            var go = PrefabPool.Instantiate(prefabName, position, rotation);
            if (go == null) { Debug.LogError("PhotonNetwork.Instantiate() cannot instantiate \"" + prefabName + "\"."); return null; }
            var photonViews = go.GetComponentsInChildren<PhotonView>(true);
            if (photonViews.Length == 0)
            {
                Debug.LogError("PhotonNetwork.Instantiate() can only instantiate objects with a PhotonView component. This prefab does not have one: " + prefabName);
                Object.Destroy(go);
                return null;
            }
            int first = 0;
            // The group argument is never applied to the views in this stub, whereas PUN sets each
            // instantiated PhotonView's Group to it.
            foreach (var view in photonViews)
            {
                int id = AllocateViewId(LocalPlayer.ActorNumber);
                if (first == 0) first = id;
                view.OwnerActorNr = LocalPlayer.ActorNumber;
                view.InstantiationId = first;
                view.InstantiationData = data;
                view.ViewID = id;
            }
            instantiated.Add(go);
            go.SetActive(true);
            return go;
        }

        public static void Destroy(GameObject targetGo)
        {
            var view = targetGo == null ? null : targetGo.GetComponent<PhotonView>();
            if (view == null) { Debug.LogError("Failed to 'network-remove' GameObject because has no PhotonView components: " + targetGo); return; }
            if (view.InstantiationId < 1) { Debug.LogError("Failed to 'network-remove' GameObject because it is missing a valid InstantiationId on view: " + view + ". Not Destroying GameObject or PhotonViews!"); return; }
            foreach (var v in targetGo.GetComponentsInChildren<PhotonView>(true)) UnregisterView(v);
            instantiated.Remove(targetGo);
            PrefabPool.Destroy(targetGo);
        }

        /// <summary>Runs the RPC here when its targets include the local player: at once, or on the next frame when it goes via the server.</summary>
        internal static void RPC(PhotonView view, string methodName, RpcTarget target, Player player, object[] parameters)
        {
            if (string.IsNullOrEmpty(methodName)) { Debug.LogError("RPC method name cannot be null or empty."); return; }
            if (!IsConnected) { Debug.LogError("Cannot send messages when not connected."); return; }
            if (currentRoom == null) { Debug.LogWarning("RPCs can only be sent in rooms. Call of \"" + methodName + "\" gets executed locally only, if at all."); return; }
            if (view.ViewID < 1) { Debug.LogError("Illegal view ID:" + view.ViewID + " method: " + methodName + " GO:" + view.gameObject.name); return; }
            bool toLocal, viaServer = false;
            if (player != null) toLocal = player.IsLocal;
            else switch (target)
                {
                    case RpcTarget.All: case RpcTarget.AllBuffered: toLocal = true; break;
                    case RpcTarget.AllViaServer: case RpcTarget.AllBufferedViaServer: toLocal = viaServer = true; break;
                    case RpcTarget.MasterClient: toLocal = IsMasterClient; break;
                    default: toLocal = false; break;
                }
            if (player != null ? !player.IsLocal : target != RpcTarget.MasterClient) StandIn.PhotonServer.SentRpc(view, methodName, player, parameters ?? new object[0]);
            if (!toLocal) return;
            var args = parameters ?? new object[0];
            var info = new PhotonMessageInfo(LocalPlayer, view);
            if (viaServer) Answer(() => ExecuteRpc(view, methodName, args, info));
            else ExecuteRpc(view, methodName, args, info);
        }

        internal static void ExecuteRpc(PhotonView view, string methodName, object[] args, PhotonMessageInfo info)
        {
            if (view == null) { Debug.LogWarning("Received RPC \"" + methodName + "\" for a PhotonView that does not exist!"); return; }
            int found = 0, called = 0;
            foreach (var mb in view.gameObject.GetComponents<MonoBehaviour>())
            {
                foreach (var m in RpcMethods(mb.GetType(), methodName))
                {
                    found++;
                    var callArgs = Arguments(m.GetParameters(), args, info);
                    if (callArgs == null) continue;
                    called++;
                    object result = null;
                    try { result = m.Invoke(mb, callArgs); }
                    catch (TargetInvocationException ex) { ExceptionDispatchInfo.Capture(ex.InnerException ?? ex).Throw(); }
                    if (result is IEnumerator routine) mb.StartCoroutine(routine);
                }
            }
            string types = string.Join(", ", args.Select(a => a == null ? "null" : a.GetType().Name));
            if (found == 0) Debug.LogError("PhotonView with ID " + view.ViewID + " has no (non-static) method \"" + methodName + "\" marked with the [PunRPC](C#) or @PunRPC(JS) property! Args: " + types);
            else if (called == 0) Debug.LogError("PhotonView with ID " + view.ViewID + " has no (non-static) method \"" + methodName + "\" that takes " + args.Length + " argument(s): " + types);
        }

        static MethodInfo[] RpcMethods(Type type, string name)
        {
            MethodInfo[] list;
            if (!rpcMethods.TryGetValue((type, name), out list))
            {
                list = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(m => m.Name == name && m.IsDefined(typeof(PunRPC), true)).ToArray();
                rpcMethods[(type, name)] = list;
            }
            return list;
        }

        /// <summary>The call's arguments when they fit the method's parameters (with an optional trailing PhotonMessageInfo), else null.</summary>
        static object[] Arguments(ParameterInfo[] ps, object[] args, PhotonMessageInfo info)
        {
            bool withInfo = ps.Length == args.Length + 1 && ps[ps.Length - 1].ParameterType == typeof(PhotonMessageInfo);
            if (ps.Length != args.Length && !withInfo) return null;
            var call = new object[ps.Length];
            for (int i = 0; i < args.Length; i++)
            {
                var pt = ps[i].ParameterType;
                var a = args[i];
                if (a == null) { if (pt.IsValueType && Nullable.GetUnderlyingType(pt) == null) return null; }
                else if (pt.IsEnum && Enum.GetUnderlyingType(pt) == a.GetType()) a = Enum.ToObject(pt, a);
                else if (!pt.IsInstanceOfType(a)) return null;
                call[i] = a;
            }
            if (withInfo) call[ps.Length - 1] = info;
            return call;
        }

        // ---------------------------------------------------------------- stand-in hooks (StandIn.PhotonServer)
        internal static Player AddRemotePlayer(Room room, string nickName)
        {
            var player = NewRemotePlayer(room, nickName);
            if (room == currentRoom) Answer(() => Raise<IInRoomCallbacks>(t => t.OnPlayerEnteredRoom(player)));
            return player;
        }

        static Player NewRemotePlayer(Room room, string nickName)
        {
            var player = new Player(nickName, room.nextActorNumber++, false) { RoomReference = room, UserId = Guid.NewGuid().ToString() };
            room.Players[player.ActorNumber] = player;
            if (room.MasterClientId == 0) room.MasterClientId = player.ActorNumber;
            return player;
        }

        internal static Room AddRemoteRoom(string name, RoomOptions options, TypedLobby lobby, string[] playerNickNames)
        {
            var room = new Room(name, options, lobby);
            rooms.Add(room);
            foreach (var nick in playerNickNames) NewRemotePlayer(room, nick);
            return room;
        }
    }
}
