// Stand-in for Photon PUN 2 (Photon.Realtime.Player): a client in a room, with its custom properties.
using ExitGames.Client.Photon;
using Photon.Pun;

namespace Photon.Realtime
{
    public class Player
    {
        internal Room RoomReference;

        public readonly bool IsLocal;
        public int ActorNumber { get; private set; }
        public string UserId { get; internal set; }
        public Hashtable CustomProperties { get; private set; }

        internal Player(string nickName, int actorNumber, bool isLocal)
        {
            NickName = nickName;
            ActorNumber = actorNumber;
            IsLocal = isLocal;
            CustomProperties = new Hashtable();
        }

        public string NickName { get; set; }

        public bool IsMasterClient
        {
            get { return RoomReference != null && RoomReference.MasterClientId == ActorNumber; }
        }

        /// <summary>In a room the new values (null removes a key) arrive with OnPlayerPropertiesUpdate; outside one they are set at once.</summary>
        public bool SetCustomProperties(Hashtable propertiesToSet)
        {
            return PhotonNetwork.SetPlayerProperties(this, propertiesToSet);
        }

        public override string ToString() { return string.Format("#{0:00} '{1}'", ActorNumber, NickName); }
    }
}
