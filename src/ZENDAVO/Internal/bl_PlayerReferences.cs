using Photon.Pun;

/// <summary>
/// Sits on the player object's root; the player's parts find it in their parents to reach the player's
/// PhotonView (photonView, on this object).
/// </summary>
public class bl_PlayerReferences : MonoBehaviourPun
{
}
