/*
 * Plays kill streaks in a booted map scene. Keys make kills (K), a death with respawn (J) and a
 * bot (B); number keys fire abilities; PhotonServer adds other players and raises their network
 * events. The tests check when abilities unlock and how the HUD lists them and queues unlock
 * notices. They also cover the stacking rules between running abilities and what the UAV, missile
 * gust and helicopter do in the world. Dispose destroys every root object so that handlers left by
 * one test cannot fire in the next.
 */
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using ZENDAVO.Addon.KillStreak;

namespace Game.Tests.KillStreak
{
    /// <summary>Kill streaks in a match: the map scene holds the match (StandIn.Match, whose keys make the kills, deaths and
    /// bots) and the match HUD prefab (the kill-streak handler, its HUD and the minimap).</summary>
    public class KillStreakTests : EngineTest
    {
        readonly bl_KillStreakHandler handler;
        readonly Transform hud;

        public KillStreakTests()
        {
            Boot("Map", typeof(StandIn.Match), "Match/MatchHUD");
            hud = GameObject.Find("MatchHUD/KillStreakHUD").transform;
            // Two frames let the handler start and set its static Instance before it is read.
            Frames(2);
            handler = bl_KillStreakHandler.Instance;
        }

        public override void Dispose()
        {
            // Leaving the scene disables its objects, which drop their static event handlers.
            foreach (var s in new[] { SceneManager.GetActiveScene(), EngineLoop.DontDestroyScene })
                foreach (var go in s.GetRootGameObjects()) Object.DestroyImmediate(go);
            base.Dispose();
        }

        /// <summary>
        /// Each K tap is one kill; one frame after the last tap lets the handler update the streak.
        /// </summary>
        static void Kills(int n) { for (int i = 0; i < n; i++) InputFeed.Tap(KeyCode.K); Frames(1); }
        /// <summary>The local player dies and respawns.</summary>
        static void Death() { Press(KeyCode.J); Frames(180); }
        static bl_KillstreakAbilityInfo Ability(AbilityType id) { return bl_KillStreakData.Instance.GetAbility(id); }
        /// <summary>
        /// Returns null when the text's object is inactive in the hierarchy, so a hidden notice
        /// reads as null.
        /// </summary>
        string Text(string path) { var t = hud.Find(path); return t.gameObject.activeInHierarchy ? t.GetComponent<TextMeshProUGUI>().text : null; }
        string Banner { get { return Text("AbilityUI/ExecuterNotifier/Text"); } }
        string Notice { get { return Text("LeftNotifier/Text"); } }
        string Unlocked { get { return Text("AbilityUI/UnlockNotifier/Text"); } }
        bl_AbilityUIBinding Button(AbilityType id)
        {
            // A button is matched to its ability by the icon sprite; Single throws if no button,
            // or more than one, shows that icon.
            return hud.Find("AbilityUI/AbilityList").GetComponentsInChildren<bl_AbilityUIBinding>().Single(b => b.iconImage.sprite == Ability(id).Icon);
        }
        static void Press(KeyCode key) { InputFeed.Tap(key); Frames(2); }
        /// <summary>
        /// Raises a KillStrak event as if the given sender sent it, then waits two frames for it to
        /// be handled.
        /// </summary>
        static void Remote(Player sender, Hashtable data) { PhotonServer.RaiseEvent(sender, (byte)PhotonEventID.KillStrak, data); Frames(2); }

        [Fact]
        public void KillsUnlockTheFirstEligibleAbilityAndADeathResetsTheStreak()
        {
            // The streak thresholds traced here: UAV at 3 kills, Missile Gust at 5, Helicopter at
            // 7.
            Kills(2);
            Assert.Equal(2, handler.currentStreak);
            Assert.False(Ability(AbilityType.UAV).Available);
            Kills(1);
            Assert.True(Ability(AbilityType.UAV).Available);
            Assert.True(handler.IsAbilityAvailable(Ability(AbilityType.UAV)));
            Kills(1);
            Assert.False(Ability(AbilityType.MissileGust).Available);
            Kills(1);
            Assert.True(Ability(AbilityType.MissileGust).Available);

            // A death resets the streak and lets spent abilities be earned again; unspent ones stay.
            Press(KeyCode.Alpha4);
            Assert.True(Ability(AbilityType.UAV).Used);
            Death();
            Assert.Equal(0, handler.currentStreak);
            Assert.False(Ability(AbilityType.UAV).Used);
            Assert.False(Ability(AbilityType.UAV).Available);
            Assert.True(Ability(AbilityType.MissileGust).Available);
            Kills(3);
            Assert.True(Ability(AbilityType.UAV).Available);
            Kills(3);
            Assert.False(Ability(AbilityType.Helicopter).Available);
            Kills(1);
            Assert.True(Ability(AbilityType.Helicopter).Available);
        }

        [Fact]
        public void AbilityUiListsTheAbilitiesWithKeysAndShowsUnlocksOneAfterAnother()
        {
            var list = hud.Find("AbilityUI/AbilityList");
            var buttons = list.GetComponentsInChildren<bl_AbilityUIBinding>();
            // Buttons are listed helicopter first, with keys 6, 5 and 4, and locked ones are
            // dimmed to alpha 0.4.
            Assert.Equal(new[] { "6", "5", "4" }, buttons.Select(b => b.keyText.text));
            Assert.Equal(Ability(AbilityType.Helicopter).Icon, buttons[0].iconImage.sprite);
            Assert.All(buttons, b => Assert.Equal(0.4f, b.canvasGroup.alpha));
            // The kill feed gives the three abilities custom icon indices 1 to 3 in unlock order.
            Assert.Equal(new[] { 1, 2, 3 }, new[] { "UAV", "Missile Gust", "Helicopter" }.Select(bl_KillFeedBase.Instance.GetCustomIconIndex));
            Assert.Null(Unlocked);

            // Five kills unlock the UAV and Missile Gust together: the first notice shows, the
            // second is queued and only one unlock sound plays.
            Kills(5);
            Assert.Equal("UAV", Unlocked);
            Assert.Equal(1f, Button(AbilityType.UAV).canvasGroup.alpha);
            Assert.True(Button(AbilityType.UAV).keyUI.activeSelf);
            Assert.Equal(1f, Button(AbilityType.MissileGust).canvasGroup.alpha);
            var audio = hud.Find("AbilityUI").GetComponent<AudioSource>();
            Assert.Equal("Unlock", audio.played.Single().name);
            // Shown for 1 s plus the asset's 3.5 s, then the queued one.
            Frames(260);
            Assert.Equal("UAV", Unlocked);
            Frames(20);
            Assert.Equal("MISSILE GUST", Unlocked);
            Frames(60);
            // An unlock while the second notice shows waits its turn.
            Kills(2);
            Assert.Equal("MISSILE GUST", Unlocked);
            Frames(220);
            Assert.Equal("HELICOPTER", Unlocked);
            // One sound per unlock, three in all.
            Assert.Equal(3, audio.played.Count);
            // 280 more frames pass the 270-frame notice time and nothing is left queued.
            Frames(280);
            Assert.Null(Unlocked);
        }

        [Fact]
        public void KeyAndButtonFireAnAbilityOverTheNetworkAndConsumeIt()
        {
            // A HUD without the unlock pop-up still lights the button.
            Object.DestroyImmediate(hud.Find("AbilityUI/UnlockNotifier").gameObject);
            Kills(3);
            Assert.Equal(1f, Button(AbilityType.UAV).canvasGroup.alpha);
            // With only 3 kills Alpha5 does nothing, because the missile gust is still locked.
            Press(KeyCode.Alpha5);
            Assert.Empty(Object.FindObjectsOfType<bl_UAV>());
            Press(KeyCode.Alpha4);
            Assert.Single(Object.FindObjectsOfType<bl_UAV>());
            Assert.Equal("FRIENDLY AUV IN AIR", Banner);
            Assert.True(hud.Find("AbilityUI/ExecuterNotifier/Friendly").gameObject.activeSelf);
            Assert.Equal(0.4f, Button(AbilityType.UAV).canvasGroup.alpha);
            Assert.False(handler.IsAbilityAvailable(Ability(AbilityType.UAV)));
            Assert.True(handler.isExecutingAbility);
            // 121 frames end the executing state even though the UAV itself flies longer.
            Frames(121);
            Assert.False(handler.isExecutingAbility);

            // Four more kills reach 7; clicking the helicopter button fires it just as its key
            // would.
            Kills(4);
            Assert.True(UiInput.Click(Button(AbilityType.Helicopter).gameObject));
            Frames(2);
            Assert.Single(Object.FindObjectsOfType<bl_HelicopterSupportAI>());
            Assert.False(Ability(AbilityType.Helicopter).Available);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void StackingRulesWaitForTheRunningAbilityToFinish()
        {
            var enemy = PhotonServer.AddPlayer(PhotonNetwork.CurrentRoom, "enemy");
            // The enemy is put on Team2, and two frames let the property change arrive.
            enemy.SetCustomProperties(new Hashtable { { "Team", (int)Team.Team2 } });
            Frames(2);
            var heli = new Hashtable { { "cmd", KillStreakNetEvents.Execution }, { "abilityID", AbilityType.Helicopter }, { "actor", enemy }, { "viewID", 2001 } };
            // An Execution event from the enemy starts its helicopter and shows the enemy banner.
            Remote(enemy, heli);
            Assert.Equal("ENEMY HELICOPTER SUPPORT IN COMING", Banner);
            Assert.True(hud.Find("AbilityUI/ExecuterNotifier/Enemy").gameObject.activeSelf);
            Frames(121);

            Kills(7);
            // While the enemy helicopter runs, the local one is refused with a notice and stays
            // available; the enemy's Finishing event clears the way.
            Press(KeyCode.Alpha6);
            Assert.Equal("Battlefield is overloaded, wait to execute command.", Notice);
            Assert.True(handler.IsAbilityAvailable(Ability(AbilityType.Helicopter)));
            Remote(enemy, new Hashtable { { "cmd", KillStreakNetEvents.Finishing }, { "abilityID", AbilityType.Helicopter }, { "ownerId", enemy.ActorNumber } });
            Press(KeyCode.Alpha6);
            Assert.False(handler.IsAbilityAvailable(Ability(AbilityType.Helicopter)));

            // One UAV per player: a UAV earned again while the first flies waits until it ends.
            Frames(121);
            // The first UAV is fired, then a death and three kills earn a second one while the
            // first still flies.
            Press(KeyCode.Alpha4);
            Death();
            Kills(3);
            Frames(121);
            Press(KeyCode.Alpha4);
            Assert.Equal("Wait for current order to finish.", Notice);
            Assert.True(handler.IsAbilityAvailable(Ability(AbilityType.UAV)));
            // Thirty seconds at 60 frames end the first UAV, after which the second can launch.
            Frames(30 * 60);
            Assert.Empty(Object.FindObjectsOfType<bl_UAV>());
            Press(KeyCode.Alpha4);
            Assert.Single(Object.FindObjectsOfType<bl_UAV>());
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void UavShowsEnemiesOnTheMinimapForItsTime()
        {
            var mate = new GameObject("Mate");
            mate.AddComponent<bl_PlayerSettings>().PlayerTeam = Team.Team1;
            var mateMarker = mate.AddComponent<bl_MiniMapItem>();
            // Announces the mate as a living real player, so its minimap marker belongs to the
            // local team.
            bl_EventHandler.DispatchRemoteActorChange(new bl_EventHandler.PlayerChangeData { ZENDAVOActor = new ZENDAVOPlayer { Actor = mate.transform, isAlive = true, isRealPlayer = true }, IsAlive = true });
            Press(KeyCode.B);
            // B adds one enemy bot, tracked among the handler's enemy markers.
            Assert.Single(handler.enemysMiniMapItems);
            Kills(3); // the bot dies at the first
            Assert.Empty(handler.enemysMiniMapItems);
            Press(KeyCode.B);
            var marker = handler.enemysMiniMapItems.Values.Single();

            Press(KeyCode.Alpha4);
            Assert.True(marker.IsVisible);
            Assert.False(mateMarker.IsVisible);
            // activeAUVs counts running UAVs; the enemy marker shows only while one flies and the
            // mate's never does.
            Assert.Equal(1, handler.activeAUVs);
            Frames(30 * 60);
            Assert.False(marker.IsVisible);
            Assert.Equal(0, handler.activeAUVs);
            Assert.Empty(Object.FindObjectsOfType<bl_UAV>());
        }

        [Fact]
        public void MissileGustFallsOnThePointPickedOnTheMinimap()
        {
            var map = Object.FindObjectOfType<bl_MiniMap>();
            Kills(5);
            Press(KeyCode.Alpha5);
            // Firing the missile gust opens the full-screen map and frees the cursor; the ability
            // stays available until a point is picked.
            Assert.True(map.isFullScreen);
            Assert.Equal(CursorLockMode.None, Cursor.lockState);
            Assert.True(Ability(AbilityType.MissileGust).Available);

            // The full-screen map spans 200 world units over the screen's 1080 px: 54 px right of the centre is 10 units east.
            InputFeed.MoveMouse(new Vector3(Screen.width / 2f + 54, Screen.height / 2f, 0));
            Frames(1);
            Assert.True(UiInput.Click(map.gameObject));
            Frames(2);
            Assert.False(map.isFullScreen);
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
            Assert.False(Ability(AbilityType.MissileGust).Available);
            Assert.Equal("FRIENDLY AIRSTREAK INCOMING", Banner);
            // 240 frames, four seconds, let all three missiles land and be removed.
            Frames(240);
            var explosions = Object.FindObjectsOfType<bl_ExplosionBase>();
            Assert.Equal(3, explosions.Length);
            Assert.All(explosions, e =>
            {
                Assert.Equal("Missile Gust", e.Data.WeaponName);
                // Missile-gust explosions carry weapon ID -2, and helicopter shots carry -3.
                Assert.Equal(-2, e.Data.WeaponID);
                Assert.False(e.Data.isNetwork);
                Assert.InRange(e.transform.position.y, -0.1f, 0.1f); // on the minimap's ground
                Assert.InRange(Vector3.Distance(e.transform.position, new Vector3(10, 0, 0)), 0f, 7.1f);
            });
            Assert.Empty(Object.FindObjectsOfType<bl_Missile>());
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void MissileGustWithoutAMinimapLeavesTheOtherAbilitiesFree()
        {
            // Without a minimap no point can be picked, so the gust never starts, stays available
            // and does not block the UAV.
            Object.DestroyImmediate(Object.FindObjectOfType<bl_MiniMap>().gameObject);
            Kills(5);
            Press(KeyCode.Alpha5);
            Assert.False(handler.isExecutingAbility);
            Assert.Empty(Object.FindObjectsOfType<bl_MissileGust>());
            Assert.True(Ability(AbilityType.MissileGust).Available);
            Press(KeyCode.Alpha4);
            Assert.Single(Object.FindObjectsOfType<bl_UAV>());
        }

        [Fact]
        public void HelicopterComesToThePlayerFiresAtTheEnemyAndFliesBack()
        {
            Kills(7);
            Press(KeyCode.B);
            Press(KeyCode.Alpha6);
            Assert.Equal("FRIENDLY HELICOPTER SUPPORT IN COMING", Banner);
            var heli = Object.FindObjectOfType<bl_HelicopterSupportAI>();
            // The helicopter appears within 6 units of (0, 75, 650) and its view belongs to the
            // local player.
            Assert.InRange(Vector3.Distance(heli.transform.position, new Vector3(0, 75, 650)), 0f, 6f);
            Assert.True(heli.photonView.IsMine);
            Frames(16 * 60);
            Assert.InRange(Vector3.Distance(heli.transform.position, new Vector3(0, 35, 0)), 0f, 45f);
            // The pool is searched including inactive children; projectiles with Data set are the
            // helicopter's shots.
            var shots = bl_ObjectPoolingBase.Instance.GetComponentsInChildren<bl_ProjectileBase>(true).Where(p => p.Data != null).ToList();
            Assert.NotEmpty(shots);
            Assert.All(shots, s => { Assert.Equal("Helicopter", s.Data.WeaponName); Assert.Equal(-3, s.Data.WeaponID); Assert.Equal(20, s.Data.Damage); });

            // After its working time it heads back to where it came from, and is removed 15 s later.
            Frames(48 * 60);
            Assert.True(heli.drawBack);
            Frames(6 * 60);
            var back = new Vector3(0, 75, 650) - heli.transform.position;
            Assert.InRange(Vector3.Angle(new Vector3(heli.transform.forward.x, 0, heli.transform.forward.z), new Vector3(back.x, 0, back.z)), 0f, 10f);
            Frames(10 * 60);
            // Unity's overloaded == reports a destroyed object as null.
            Assert.True(heli == null);
            Assert.Empty(Object.FindObjectsOfType<bl_HelicopterSupport>());
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void AHelicopterCalledWhileThePlayerIsDeadComesOnceItRespawns()
        {
            Kills(7);
            Press(KeyCode.B);
            // J kills the player without waiting for the respawn, so the click happens while the
            // player is dead.
            Press(KeyCode.J);
            Assert.True(UiInput.Click(Button(AbilityType.Helicopter).gameObject));
            Frames(2);
            Assert.Empty(EngineLoop.Exceptions);
            var heli = Object.FindObjectOfType<bl_HelicopterSupportAI>();
            Frames(16 * 60);
            Assert.InRange(Vector3.Distance(heli.transform.position, new Vector3(0, 35, 0)), 0f, 45f);
            Assert.Contains(bl_ObjectPoolingBase.Instance.GetComponentsInChildren<bl_ProjectileBase>(true), p => p.Data != null && p.Data.WeaponName == "Helicopter");
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void AnotherPlayersHelicopterPlaysItsGunOnlyWhileItsShotsArrive()
        {
            var enemy = PhotonServer.AddPlayer(PhotonNetwork.CurrentRoom, "enemy");
            var prefab = Resources.Load<GameObject>("KillStreakHelicopter");
            // A copy of an inactive prefab starts inactive, so its view is given to the enemy
            // before Awake and OnEnable run; the prefab is reactivated at once.
            prefab.SetActive(false);
            var copy = Object.Instantiate(prefab);
            prefab.SetActive(true);
            var heli = copy.GetComponent<bl_HelicopterSupportAI>();
            PhotonServer.GiveView(heli.photonView, enemy);
            copy.SetActive(true);
            var gun = heli.firePoint.GetComponent<AudioSource>();
            // Five RPCs six frames apart keep the gun sound playing; sixty frames without one let
            // it stop.
            for (int i = 0; i < 5; i++) { PhotonServer.ReceiveRpc(enemy, heli.photonView, "RPCHeliFire", new Vector3(0, 0, 10)); Frames(6); }
            Assert.True(gun.isPlaying);
            Frames(60);
            Assert.False(gun.isPlaying);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void KillNotifierHelpersAndPatternScroller()
        {
            // Numbers from 11 to 13 take th, and 0 gets no suffix.
            Assert.Equal(new[] { "1st", "2nd", "3rd", "4th", "11th", "12th", "21st", "102nd", "0" }, new[] { 1, 2, 3, 4, 11, 12, 21, 102, 0 }.Select(bl_KillNotifierUtils.AddOrdinal));
            // GetManager is null until a bl_KillStreakManager exists, then returns that instance.
            Assert.Null(bl_KillNotifierUtils.GetManager);
            var announcer = new GameObject("Announcer").AddComponent<bl_KillStreakManager>();
            Assert.Same(announcer, bl_KillNotifierUtils.GetManager);
            Assert.NotNull(handler.GetComponent<bl_CFKillMarks>());

            // The banner's pattern scrolls while it shows.
            var image = hud.Find("AbilityUI/ExecuterNotifier/Pattern").GetComponent<UnityEngine.UI.RawImage>();
            Kills(3);
            Press(KeyCode.Alpha4);
            float x = image.uvRect.x;
            Frames(60);
            // Over sixty frames the uvRect x moves by about 5, so the pattern scrolls at roughly 5
            // units per second.
            Assert.InRange(image.uvRect.x - x, 4.9f, 5.1f);
        }
    }
}
