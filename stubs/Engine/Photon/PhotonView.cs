// Stand-in for Photon PUN 2 (Photon.Pun): PhotonView with its RPCs, the PunRPC attribute, RpcTarget,
// PhotonMessageInfo, and IPunObservable with its PhotonStream.
using System;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
    public enum RpcTarget { All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer, AllBufferedViaServer }

    /// <summary>Marks a method that PhotonView.RPC may call.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute { }

    public struct PhotonMessageInfo
    {
        public readonly Player Sender;
        public readonly PhotonView photonView;

        public PhotonMessageInfo(Player player, PhotonView view)
        {
            Sender = player;
            photonView = view;
        }
    }

    public interface IPunObservable
    {
        void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
    }

    /// <summary>The values an observed component writes or reads. With no other client in the room, PUN serializes nothing,
    /// so no stream is made here.</summary>
    public class PhotonStream
    {
        public bool IsWriting { get; private set; }
        public void SendNext(object obj) { }
        public object ReceiveNext() { return null; }
    }

    public class PhotonView : MonoBehaviour
    {
        int viewIdField;

        /// <summary>Setting an id registers the view under it (scene views get theirs this way, a prefab's view only in its
        /// instances; PhotonNetwork.Instantiate allocates them).</summary>
        public int ViewID
        {
            get { return viewIdField; }
            set { int old = viewIdField; viewIdField = value; if (!gameObject.isAsset) PhotonNetwork.ChangeViewId(this, old); }
        }

        public int OwnerActorNr { get; internal set; }
        public int InstantiationId { get; internal set; }
        public object[] InstantiationData { get; set; }

        /// <summary>Room views (owner 0) are controlled by the master client, which the local player always is.</summary>
        public bool IsMine
        {
            get { return OwnerActorNr == 0 || OwnerActorNr == PhotonNetwork.LocalPlayer.ActorNumber; }
        }

        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            PhotonNetwork.RPC(this, methodName, target, null, parameters);
        }

        public void RPC(string methodName, Player targetPlayer, params object[] parameters)
        {
            PhotonNetwork.RPC(this, methodName, RpcTarget.Others, targetPlayer, parameters);
        }

        public static PhotonView Get(Component component)
        {
            var view = component.GetComponent<PhotonView>();
            return view != null ? view : component.GetComponentInParent<PhotonView>();
        }

        void OnDestroy() { PhotonNetwork.UnregisterView(this); }

        internal override void ResetForClone()
        {
            base.ResetForClone();
            // The id of a prefab's view is the scene view id that a scene holding an instance of it gives.
            PhotonNetwork.ChangeViewId(this, 0);
            OwnerActorNr = 0;
            InstantiationId = 0;
            InstantiationData = null;
        }

        public override string ToString()
        {
            return string.Format("View {0} on {1} {2}", ViewID, gameObject != null ? gameObject.name : "GO==null", IsMine ? "(mine)" : "");
        }
    }
}
