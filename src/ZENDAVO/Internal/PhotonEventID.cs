/// <summary>
/// The Photon event codes the game sends through bl_PhotonNetwork.
/// </summary>
public enum PhotonEventID : byte
{
    KillStrak = 109,
}
