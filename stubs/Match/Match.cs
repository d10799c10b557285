// Stand-in of the rest of the FPS game (players, weapons, damage, match flow), which is not in this repository: the
// match that the add-ons plug into, played plainly and driven by keys. It writes the Photon properties the game keeps
// (bl_Extensions keys) and raises the bl_EventHandler events: K the local player kills an enemy, J an enemy kills the
// local player (that team scores; respawns a few seconds later), B an enemy bot spawns (it dies on the next kill). Where
// the ranked round rules run, R, L and the round's time limit end a round (the next one starts a few seconds later) and
// the rules end the match; elsewhere L and the time limit end the match. Escape leaves the room.
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using ZENDAVO.Addons.Competitive;

namespace StandIn
{
    public class Match : MonoBehaviour
    {
        /// <summary>The mode of a room this match makes; a room the player is in keeps its own.</summary>
        public GameMode mode = GameMode.TDM;
        public Team team = Team.Team1;
        /// <summary>Seconds a match (a round where the round rules run) lasts.</summary>
        public float duration = 300;
        public int scorePerKill = 50;
        public float respawnTime = 3;

        bl_GameManager manager;
        bl_GameFinish finish;
        ZENDAVOPlayer bot;
        int kills, deaths, score, bots;
        float endTime;

        /// <summary>Before the scene's other parts wake: the room (made now when the player is in none, with the options the
        /// game's create-room gives, the server answering at once as the lobby's join did before the map loaded), the game
        /// manager and the bullet pool.</summary>
        void Awake()
        {
            if (!PhotonNetwork.InRoom)
            {
                if (!PhotonNetwork.IsConnected) PhotonNetwork.ConnectUsingSettings();
                EngineLoop.RunPosted();
                var options = new RoomOptions { MaxPlayers = 10, CustomRoomProperties = new Hashtable { { bl_Extensions.GameModeKey, (int)mode }, { "rLn", gameObject.scene.name } } };
                bl_CompetitiveRoomFilter.ApplyToRoomOptions(options);
                PhotonNetwork.CreateRoom(gameObject.scene.name + " " + Random.Range(1000, 10000), options);
                EngineLoop.RunPosted();
            }
            manager = bl_GameManager.Instance != null ? bl_GameManager.Instance : new GameObject("GameManager").AddComponent<bl_GameManager>();
            if (bl_ObjectPoolingBase.Instance == null)
                new GameObject("ObjectPooling").AddComponent<bl_ObjectPoolingBase>().pooledObjects.Add(new bl_ObjectPoolingBase.PooledObject { Name = "bullet", Prefab = Resources.Load<GameObject>("Bullet") });
        }

        /// <summary>Once every part is in: the scene's end screen (a bare one when it has none; kept active, as parts add theirs
        /// to it and it shows what it holds at the match end), then the match starts.</summary>
        void Start()
        {
            finish = FindObjectOfType<bl_GameFinish>();
            if (finish == null) finish = new GameObject("GameFinish").AddComponent<bl_GameFinish>();
            PhotonNetwork.LocalPlayer.SetCustomProperties(new Hashtable { { bl_Extensions.PlayerTeamKey, (int)team }, { "Kills", 0 }, { "Deaths", 0 }, { bl_Extensions.PlayerScoreKey, 0 } });
            endTime = Time.time + duration;
            manager.GameMatchState = MatchState.Playing;
            bl_EventHandler.DispatchMatchStartEvent();
            Spawn();
        }

        void OnEnable() { bl_EventHandler.onRoundEnd += OnRoundEnd; }

        void OnDisable() { bl_EventHandler.onRoundEnd -= OnRoundEnd; }

        /// <summary>The round end that ends the match (the ranked round rules raise theirs) finishes it.</summary>
        void OnRoundEnd()
        {
            if (manager != null && manager.GameMatchState == MatchState.Playing && bl_RankedGamemodeController.RoundEndEndsMatch) Finish(false);
        }

        void Spawn()
        {
            if (manager.GameMatchState != MatchState.Playing || !PhotonNetwork.InRoom) return;
            GameObject player = PhotonNetwork.Instantiate("Player", Vector3.zero, Quaternion.identity);
            player.GetComponent<bl_PlayerSettings>().PlayerTeam = team;
            manager.LocalPlayer = player;
            manager.LocalActor = new ZENDAVOPlayer { Actor = player.transform, AimPosition = player.transform, isAlive = true, isRealPlayer = true };
            bl_EventHandler.DispatchLocalPlayerSpawn();
        }

        void Update()
        {
            if (!PhotonNetwork.InRoom) return;
            if (Input.GetKeyDown(KeyCode.Escape)) PhotonNetwork.LeaveRoom();
            if (manager == null || manager.GameMatchState != MatchState.Playing) return;
            bool end = Input.GetKeyDown(KeyCode.L) || Time.time >= endTime;
            // A round end that does not end the match is one of the round rules' rounds; elsewhere R does nothing.
            if (!bl_RankedGamemodeController.RoundEndEndsMatch) { if (end || Input.GetKeyDown(KeyCode.R)) EndRound(); }
            else if (end) { Finish(true); return; }
            if (Input.GetKeyDown(KeyCode.B) && bot == null) SpawnBot();
            if (manager.LocalPlayer == null) return;
            if (Input.GetKeyDown(KeyCode.K)) Kill();
            else if (Input.GetKeyDown(KeyCode.J)) Die();
        }

        /// <summary>One of the round rules' rounds ends; its time limit stops until the next round starts.</summary>
        void EndRound()
        {
            endTime = float.MaxValue;
            bl_EventHandler.DispatchRoundEndEvent();
            Invoke(nameof(NextRound), respawnTime);
        }

        /// <summary>The next round of the match starts (none once the player has left the room): the teams' round scores
        /// from 0, its own time limit and the local player spawned anew.</summary>
        void NextRound()
        {
            if (manager.GameMatchState != MatchState.Playing || !PhotonNetwork.InRoom) return;
            endTime = Time.time + duration;
            PhotonNetwork.CurrentRoom.SetCustomProperties(new Hashtable { { bl_Extensions.Team1ScoreKey, 0 }, { bl_Extensions.Team2ScoreKey, 0 } });
            CancelInvoke(nameof(Spawn));
            if (manager.LocalPlayer != null) PhotonNetwork.Destroy(manager.LocalPlayer);
            bl_EventHandler.DispatchMatchStartEvent();
            Spawn();
        }

        void Kill()
        {
            kills++;
            score += scorePerKill;
            PhotonNetwork.LocalPlayer.SetCustomProperties(new Hashtable { { "Kills", kills }, { bl_Extensions.PlayerScoreKey, score } });
            AddRoomScore(team);
            bl_EventHandler.DispatchLocalKillEvent(new KillInfo());
            if (bot == null) return;
            bot.isAlive = false;
            manager.OthersActorsInScene.Remove(bot);
            bl_EventHandler.DispatchRemoteActorChange(new bl_EventHandler.PlayerChangeData { ZENDAVOActor = bot, IsAlive = false });
            Destroy(bot.Actor.gameObject);
            bot = null;
        }

        void Die()
        {
            deaths++;
            PhotonNetwork.LocalPlayer.SetCustomProperties(new Hashtable { { "Deaths", deaths } });
            AddRoomScore(Enemy);
            bl_EventHandler.DispatchLocalPlayerDeath();
            PhotonNetwork.Destroy(manager.LocalPlayer);
            manager.LocalPlayer = null;
            manager.LocalActor.isAlive = false;
            Invoke(nameof(Spawn), respawnTime);
        }

        Team Enemy => team == Team.Team2 ? Team.Team1 : Team.Team2;

        /// <summary>The team's room score +1.</summary>
        static void AddRoomScore(Team scorer)
        {
            string key = scorer == Team.Team2 ? bl_Extensions.Team2ScoreKey : bl_Extensions.Team1ScoreKey;
            PhotonNetwork.CurrentRoom.SetCustomProperties(new Hashtable { { key, PhotonNetwork.CurrentRoom.GetRoomScore(scorer) + 1 } });
        }

        /// <summary>An enemy bot with its minimap marker, a little ahead of the spawn point.</summary>
        void SpawnBot()
        {
            var go = new GameObject("Bot " + ++bots);
            go.transform.position = new Vector3(10, 0, 10);
            go.AddComponent<bl_AIShooter>().AITeam = Enemy;
            go.AddComponent<bl_MiniMapItem>();
            bot = new ZENDAVOPlayer { Actor = go.transform, AimPosition = go.transform, isAlive = true, isRealPlayer = false };
            manager.OthersActorsInScene.Add(bot);
            bl_EventHandler.DispatchRemoteActorChange(new bl_EventHandler.PlayerChangeData { ZENDAVOActor = bot, IsAlive = true });
        }

        void Finish(bool raiseRoundEnd)
        {
            manager.GameMatchState = MatchState.Finished;
            if (raiseRoundEnd) bl_EventHandler.DispatchRoundEndEvent();
            foreach (Transform screen in finish.transform) screen.gameObject.SetActive(true);
        }
    }
}
