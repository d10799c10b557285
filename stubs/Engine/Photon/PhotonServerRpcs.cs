// Stand-in for Photon PUN 2: the RPCs between this client and the other clients on the Photon server, for tests
// and the host. What the local player sends to others is kept in order; another client's object here gets its
// view from that client, and an RPC that client sends runs on it as PUN runs a received RPC.
using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;

namespace StandIn
{
    public static partial class PhotonServer
    {
        /// <summary>An RPC the local player sent: To is the one player it went to, or null for a target group.</summary>
        public class Rpc
        {
            public int ViewID;
            public string Method;
            public Player To;
            public object[] Args;
        }

        static readonly List<Rpc> rpcs = Cleared(new List<Rpc>());

        static List<Rpc> Cleared(List<Rpc> list)
        {
            EngineLoop.ResetHooks += () => list.Clear();
            return list;
        }

        /// <summary>The RPCs the local player sent to other players, oldest first (cleared by EngineLoop.Reset).</summary>
        public static IReadOnlyList<Rpc> SentRpcs { get { return rpcs; } }

        internal static void SentRpc(PhotonView view, string method, Player to, object[] args)
        {
            rpcs.Add(new Rpc { ViewID = view.ViewID, Method = method, To = to, Args = args });
        }

        /// <summary>The view becomes one that the other player created (as its PhotonNetwork.Instantiate does), with an id of that player.</summary>
        public static void GiveView(PhotonView view, Player owner)
        {
            view.OwnerActorNr = owner.ActorNumber;
            view.InstantiationId = view.ViewID = PhotonNetwork.AllocateViewId(owner.ActorNumber);
        }

        /// <summary>Another player's RPC reaches this client: the view's [PunRPC] method runs with that player as sender.</summary>
        public static void ReceiveRpc(Player sender, PhotonView view, string method, params object[] args)
        {
            PhotonNetwork.ExecuteRpc(view, method, args ?? new object[0], new PhotonMessageInfo(sender, view));
        }
    }
}
