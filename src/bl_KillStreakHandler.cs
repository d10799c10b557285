/*
 * Tracks the local player's kill streak, unlocks abilities from bl_KillStreakData as kills add up,
 * and runs them when their input is pressed. Each kill event raises currentStreak, unlocked
 * abilities go into availableAbilities and the UI, and a keypress goes through ConsumeAbility.
 * Synced abilities go over the network, and OnNetworkEvent then starts the executer on every
 * client. The handler keeps game-wide and per-player lists of running ability IDs to enforce
 * stacking rules. It also keeps a map of enemy minimap items from spawn and death events.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ZENDAVO.Addon.KillStreak;
using ZENDAVO.Internal.Structures;
using Photon.Realtime;

public class bl_KillStreakHandler : bl_MonoBehaviour
{
    private static bl_KillStreakHandler m_Instance; 
    /// <summary>
    /// Keyed by the enemy's actor Transform; only non-teammates that carry a bl_MiniMapItem are
    /// added.
    /// </summary>
    public Dictionary<Transform, bl_MiniMapItem> enemysMiniMapItems = new Dictionary<Transform, bl_MiniMapItem>();
    private List<bl_KillstreakAbilityInfo> availableAbilities = new List<bl_KillstreakAbilityInfo>();
    private List<AbilityType> localActiveAbilities = new List<AbilityType>();
    /// <summary>
    /// IDs of abilities with a stacking rule that are running for any player, filled from network
    /// execution events and emptied on Finishing events.
    /// </summary>
    private List<AbilityType> gameActiveAbilities = new List<AbilityType>();
    public int currentStreak { get; private set; }
    public bool isExecutingAbility { get; set; }
    public int activeAUVs { get; set; }
    public bl_MissileGust currentMissileExecuter { get; set; }

    protected override void Awake()
    {
        base.Awake();
        m_Instance = this;
        // Starting the match with every ability locked and re-indexed, so a streak from an earlier
        // session cannot leave abilities unlocked.
        if (bl_KillStreakData.Instance != null) bl_KillStreakData.Instance.ResetAll();

        if (GetComponent<bl_CFKillMarks>() == null)
        {
            gameObject.AddComponent<bl_CFKillMarks>();
            gameObject.AddComponent<bl_CFKillMarksLoader>();
        }
    }

    protected override void OnEnable()
    {
        // Outside a room neither the events nor base.OnEnable are hooked, so the handler stays
        // inert. OnDisable still unsubscribes, which C# allows even if nothing was subscribed.
        if (bl_PhotonNetwork.IsConnectedInRoom == false)
            return;

        base.OnEnable();
        bl_EventHandler.onLocalKill += OnLocalKill;
        bl_EventHandler.onLocalPlayerDeath += OnLocalPlayerDeath;
        bl_EventHandler.onRemoteActorChange += OnRemotePlayerSpawn;
        bl_PhotonNetwork.Instance.AddCallback((byte)PhotonEventID.KillStrak, OnNetworkEvent);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        bl_EventHandler.onLocalKill -= OnLocalKill;
        bl_EventHandler.onLocalPlayerDeath -= OnLocalPlayerDeath;
        bl_EventHandler.onRemoteActorChange -= OnRemotePlayerSpawn;
        if(bl_PhotonNetwork.Instance != null)
        {
            bl_PhotonNetwork.Instance.RemoveCallback(OnNetworkEvent);
        }
    }

    public override void OnUpdate()
    {
        if(isExecutingAbility || !bl_ZENDAVO.LocalPlayer.IsAlive)//block other ability if already one in execution.
            return;

        // Input.anyKey is a cheap filter before each unlocked slot's button is polled. Only the
        // first pressed slot is consumed each frame: Index 0 maps to "KillStreak 1".
        if(Input.anyKey && availableAbilities.Count > 0)
        {
            for(int i = 0; i < availableAbilities.Count; i++)
            {
                if (bl_Input.isButtonDown($"KillStreak {availableAbilities[i].Index + 1}"))
                {
                    ConsumeAbility(availableAbilities[i]);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="ability"></param>
    public void ConsumeAbility(bl_KillstreakAbilityInfo ability)
    {
        // Checks run in order. The game-wide rule is tested before the per-player rule, and both
        // come before anything is consumed or sent.
        if (isExecutingAbility)
            return;

        if(ability.stackingRule == StackingRule.OnlyOneActiveInGame && gameActiveAbilities.Contains(ability.abilityID))
        {
            new ZENDAVOLocalNotification("Battlefield is overloaded, wait to execute command.");
            return;
        }

        if(ability.stackingRule == StackingRule.OnlyOneActivePerPlayer && localActiveAbilities.Contains(ability.abilityID))
        {
            new ZENDAVOLocalNotification("Wait for current order to finish.");
            return;
        }

        // Abilities that can be interrupted are not consumed here.
        if(!ability.CanBeInterrupted)
        {
            ability.Consume();
        }
        isExecutingAbility = true;
        // For synced abilities the local player is only added to localActiveAbilities when the
        // broadcast comes back to OnNetworkEvent with a matching viewID, so this path returns
        // before the add below.
        if(ability.syncExecuter)
        {
            var data = new ExitGames.Client.Photon.Hashtable()
            {
                {"cmd", KillStreakNetEvents.Execution },
                { "abilityID", ability.abilityID },
                { "actor", bl_PhotonNetwork.LocalPlayer },
                { "viewID", bl_ZENDAVO.LocalPlayer.ViewID }
            };
            bl_PhotonNetwork.Instance.SendDataOverNetwork((byte)PhotonEventID.KillStrak, data);
            return;
        }
        else
        {
            var ins = Instantiate(ability.abilityExecuter.gameObject);
            var executer = ins.GetComponent<bl_KillStreakAbilityBase>();
            executer.SendData(bl_PhotonNetwork.LocalPlayer, ability);
        }
        
        if(ability.stackingRule != StackingRule.None)
        {
            localActiveAbilities.Add(ability.abilityID);
        }
    }

    public void OnNetworkEvent(ExitGames.Client.Photon.Hashtable data)
    {
        KillStreakNetEvents cmd = KillStreakNetEvents.Execution;
        // Events without a "cmd" key are treated as Execution.
        if(data.ContainsKey("cmd")) cmd = (KillStreakNetEvents)data["cmd"];

        AbilityType abilityID = (AbilityType)data["abilityID"];

        switch(cmd)
        {
            case KillStreakNetEvents.Execution:
                var abi = bl_KillStreakData.Instance.GetAbility(abilityID);
                var execution = abi.abilityExecuter;
                if(execution == null)
                {
                    Debug.LogWarning("Ability: " + abilityID.ToString() + " doesn't have an executer logic.");
                    return;
                }

                // Every client records the ID here, so the OnlyOneActiveInGame check in
                // ConsumeAbility sees abilities started by other players.
                if(abi.stackingRule != StackingRule.None)//if ability has a stacking rule, then track active ability
                {
                    gameActiveAbilities.Add(abilityID);
                }
                execution.StartExecution(abilityID, data);
                // The missile strike event has no "viewID": its owner stored the ability as active when it consumed it.
                if (data["viewID"] is int viewID && viewID == bl_ZENDAVO.LocalPlayer.ViewID && abi.stackingRule != StackingRule.None)//if local player was the owner, the store as active
                {
                    localActiveAbilities.Add(abilityID);
                }
                // isExecutingAbility, set in ConsumeAbility, clears two seconds after the
                // execution event, which unblocks OnUpdate and ConsumeAbility again.
                this.InvokeAfter(2,()=> { isExecutingAbility = false; });
                break;
            case KillStreakNetEvents.Finishing:
                OnAbilityFinished(data, abilityID);
                break;
        }        
    }

    /// <summary>
    /// Removes one occurrence of the ID from the game-wide list for any owner, but from the local
    /// list only when "ownerId" equals the local actor number.
    /// </summary>
    private void OnAbilityFinished(ExitGames.Client.Photon.Hashtable data, AbilityType abilityID)
    {
        //check if ability is in active game abilities
        if (gameActiveAbilities.Contains(abilityID))
        {
            gameActiveAbilities.Remove(abilityID);
        }
        //check if local player was the owner then remove if is active ability
        int owner = (int)data["ownerId"];
        if (owner == bl_PhotonNetwork.LocalPlayer.ActorNumber && localActiveAbilities.Contains(abilityID))
        {
            localActiveAbilities.Remove(abilityID);
        }
    }

    /// <summary>
    /// Call this after successfully used an ability
    /// to properly remove it from localplayer ability list.
    /// </summary>
    /// <param name="ability"></param>
    public void RemoveAbilityFromAvailable(bl_KillstreakAbilityInfo ability)
    {
        if (!availableAbilities.Contains(ability))
            return;

        availableAbilities.Remove(ability);
    }

    void OnLocalKill(KillInfo info)
    {
        currentStreak++;
        OnNewKill(currentStreak);
    }

    /// <summary>
    /// Dying zeroes the streak and clears Used flags. Available flags are left set, so CheckKill
    /// will not unlock those abilities a second time.
    /// </summary>
    void OnLocalPlayerDeath()
    {
        currentStreak = 0;
        bl_KillStreakData.Instance.ResetUsage();
    }

    public void OnNewKill(int killCount)
    {
        bl_KillstreakAbilityInfo ability = null;
        if(bl_KillStreakData.Instance.CheckKill(killCount, out ability))
        {
            OnUnlockAbility(ability);
        }
    }

    public void OnUnlockAbility(bl_KillstreakAbilityInfo ability)
    {
        availableAbilities.Add(ability);
        if(bl_KillStreakAbilityUI.Instance != null)
        {
            bl_KillStreakAbilityUI.Instance.OnUnlock(ability);
        }
    }

    /// <summary>
    /// Matches by AbilityName, not by reference, so any info object with the same name counts as
    /// available.
    /// </summary>
    public bool IsAbilityAvailable(bl_KillstreakAbilityInfo ability)
    {
        return availableAbilities.Exists(x=>x.AbilityName == ability.AbilityName);
    }

    void OnRemotePlayerSpawn(bl_EventHandler.PlayerChangeData data)
    {
        var player = data.ZENDAVOActor;
        if (player == null || player.Actor == null)
            return;

        // A live actor is added once, and teammates are skipped using the component that matches
        // its type: bl_PlayerSettings for real players and bl_AIShooter for bots. A dead actor is
        // removed.
        if (data.IsAlive)
        {
            if (!enemysMiniMapItems.ContainsKey(player.Actor))
            {
                if(player.isRealPlayer)
                {
                    if (player.Actor.GetComponent<bl_PlayerSettings>().isTeamMate)
                        return;
                }
                else
                {
                    if (player.Actor.GetComponent<bl_AIShooter>().isTeamMate)
                        return;
                }              

                var mi = player.Actor.GetComponent<bl_MiniMapItem>();
                if (mi == null)
                    return;

                enemysMiniMapItems.Add(player.Actor, mi);
            }
        }
        else
        {
            if (enemysMiniMapItems.ContainsKey(player.Actor))
            {
                enemysMiniMapItems.Remove(player.Actor);
            }
        }
    }

    /// <summary>
    /// Falls back to a scene search when Awake has not yet stored the instance.
    /// </summary>
    public static bl_KillStreakHandler Instance
    {
        get
        {
            if (m_Instance == null)
            {
                m_Instance = FindObjectOfType(typeof(bl_KillStreakHandler)) as bl_KillStreakHandler;
            }
            return m_Instance;
        }
    }
}
