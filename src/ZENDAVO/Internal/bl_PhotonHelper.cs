using Photon.Pun;

/// <summary>
/// Base of components that read the state of the Photon room they are played in.
/// </summary>
public class bl_PhotonHelper : MonoBehaviourPun
{
    /// <summary>
    /// True when the room's game mode has no teams (every player for himself: DM, GUN).
    /// </summary>
    public bool isOneTeamMode
    {
        get
        {
            if (PhotonNetwork.CurrentRoom == null) return false;
            GameMode mode = PhotonNetwork.CurrentRoom.GetGameMode();
            return mode == GameMode.DM || mode == GameMode.GUN;
        }
    }
}
