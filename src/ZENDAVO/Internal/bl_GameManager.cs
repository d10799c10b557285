using UnityEngine;

/// <summary>
/// The match of the current map scene: there is one only while a map is being played.
/// </summary>
public class bl_GameManager : MonoBehaviour
{
    private static bl_GameManager _instance;
    public static bl_GameManager Instance
    {
        get
        {
            if (_instance == null) { _instance = FindObjectOfType<bl_GameManager>(); }
            return _instance;
        }
    }

    public MatchState GameMatchState { get; set; } = MatchState.Waiting;

    /// <summary>The local player's character; null while it is not spawned (dead or before the first spawn).</summary>
    public GameObject LocalPlayer { get; set; }

    /// <summary>The local player as an actor of the match.</summary>
    public ZENDAVOPlayer LocalActor { get; set; }

    /// <summary>The other actors of the match, players and bots, as they spawn.</summary>
    public System.Collections.Generic.List<ZENDAVOPlayer> OthersActorsInScene = new System.Collections.Generic.List<ZENDAVOPlayer>();

    /// <summary>The view id of the local player's character; 0 when there is none.</summary>
    public static int LocalPlayerViewID
    {
        get
        {
            if (Instance == null || Instance.LocalPlayer == null) return 0;
            Photon.Pun.PhotonView view = Instance.LocalPlayer.GetComponent<Photon.Pun.PhotonView>();
            return view != null ? view.ViewID : 0;
        }
    }

    /// <summary>The other actors that are not on the local player's team; bots only with includeBots.</summary>
    public System.Collections.Generic.List<ZENDAVOPlayer> GetNonTeamMatePlayers(bool includeBots)
    {
        var list = new System.Collections.Generic.List<ZENDAVOPlayer>();
        foreach (ZENDAVOPlayer actor in OthersActorsInScene)
        {
            if (actor.Actor == null) continue;
            if (actor.isRealPlayer)
            {
                bl_PlayerSettings settings = actor.Actor.GetComponent<bl_PlayerSettings>();
                if (settings != null && settings.isTeamMate) continue;
            }
            else
            {
                if (!includeBots) continue;
                bl_AIShooter shooter = actor.Actor.GetComponent<bl_AIShooter>();
                if (shooter != null && shooter.isTeamMate) continue;
            }
            list.Add(actor);
        }
        return list;
    }
}
