/*
 * Drives the Favela bomb-defuse scene with simulated keys, mouse axes and frame steps. It checks
 * the built map, the player's movement, the camera views and the round's plant and defuse flow.
 * The constructor boots a fresh scene for each test, finds the single FavelaBombDefuseMain and
 * lets ten frames pass so that the world, props and player exist before any assertion. Game
 * durations become frame counts at 60 frames per second, with two frames added so a timer has
 * surely passed its limit. Tests that change round settings call ResetRound so the new values take
 * effect.
 */
using System.Linq;
using FavelaBombDefuse;
using StandIn;
using UnityEngine;
using Xunit;

namespace Game.Tests.Favela
{
    public class FavelaTests : EngineTest
    {
        /// <summary>
        /// Root component of the booted scene; every test reaches the player, game, world, views
        /// and camera through it.
        /// </summary>
        readonly FavelaBombDefuseMain main;

        public FavelaTests()
        {
            Boot("Favela", typeof(FavelaBombDefuseMain));
            main = Object.FindObjectOfType<FavelaBombDefuseMain>();
            // Ten frames let the scene build the world and place the player before a test reads
            // either.
            Frames(10);
        }

        Transform Player { get { return main.player.transform; } }
        FavelaBombDefuseGame Game { get { return main.game; } }

        /// <summary>
        /// After the teleport, ten frames let physics and site detection settle at the new position
        /// before the caller checks anything.
        /// </summary>
        void PlaceAt(Vector3 p) { main.player.Teleport(p, 0); Frames(10); }

        [Fact]
        public void MapBuildsWorldTexturesPropsAndData()
        {
            var world = main.world;
            Assert.True(world.built);
            Assert.Equal("Becão da Laje", world.siteA.name);
            Assert.Equal("Barracão do Ponto", world.siteB.name);
            Assert.Equal(3, world.routes.Length);
            Assert.NotEmpty(world.roofs);
            Assert.True(world.colliderCount > 100);
            var renderers = world.builtRoot.GetComponentsInChildren<MeshRenderer>().Where(r => r.name.StartsWith("world-")).ToList();
            // Each renderer whose name starts with world- counts as one draw call, so the estimate
            // must equal their number exactly.
            Assert.Equal(world.drawCallEstimate, renderers.Count);
            // 32-bit indices let a merged world mesh address more than 65535 vertices.
            Assert.All(renderers, r => Assert.Equal(UnityEngine.Rendering.IndexFormat.UInt32, r.GetComponent<MeshFilter>().sharedMesh.indexFormat));
            var brick = world.Materials["brick"];
            Assert.Equal(256, brick.mainTexture.width);
            Assert.NotNull(brick.GetTexture("_BumpMap"));
            Assert.True(brick.IsKeywordEnabled("_NORMALMAP"));
            Assert.Equal(128, world.Materials["concrete"].mainTexture.width);
            Assert.True(RenderSettings.fog);
            // The sky's gradient is blue at the texture's top row and brown at its bottom one.
            var sky = ((Texture2D)RenderSettings.skybox.GetTexture("_Tex")).GetPixels();
            // GetPixels returns rows bottom first, so the last pixel lies in the top row and the
            // first pixel in the bottom row.
            Assert.True(sky[sky.Length - 1].b > sky[sky.Length - 1].r && sky[0].r > sky[0].b);
            Assert.Equal(LightType.Directional, world.sun.GetComponent<Light>().type);
            Assert.True(main.props.built);
            Assert.True(main.props.transform.Find("Props/PropMeshes").childCount > 3);
        }

        [Fact]
        public void WalkingMovesOnTheTerraceAndClimbsTheStairs()
        {
            float z0 = Player.position.z;
            InputFeed.Hold(KeyCode.W, 60);
            // Sixty frames of W, one second, must carry the player between 3.5 and 4.6 units
            // forward on the flat terrace, still grounded.
            Assert.InRange(Player.position.z - z0, 3.5f, 4.6f);
            Assert.InRange(Player.position.y, 0f, 0.1f);
            Assert.True(main.player.Grounded);

            // Sprinting covers more ground than walking.
            float z1 = Player.position.z;
            InputFeed.Press(KeyCode.LeftShift);
            InputFeed.Hold(KeyCode.W, 60);
            InputFeed.Release(KeyCode.LeftShift);
            // With shift held, the same sixty frames must cover more than 6 units.
            Assert.True(Player.position.z - z1 > 6f);

            // The middle flight leads from the y=0 terrace up to y=2.
            PlaceAt(new Vector3(0, 0.02f, -24f));
            // 150 frames of W climb the flight, and the extra ten frames let the player settle
            // before its height is read.
            InputFeed.Hold(KeyCode.W, 150);
            Frames(10);
            Assert.InRange(Player.position.y, 1.9f, 2.1f);
        }

        [Fact]
        public void MouseLookTurnsAndSpaceJumps()
        {
            InputFeed.Axis("Mouse X", 500f);
            Frames(1);
            // One frame of Mouse X input at 500 must already turn the yaw to between 62 and 64
            // degrees.
            Assert.InRange(main.player.GetState().yaw, 62f, 64f);
            InputFeed.Tap(KeyCode.Space);
            Frames(10);
            // Ten frames after the tap the player is above half a unit; sixty frames later it is
            // back on the y=0 terrace.
            Assert.True(Player.position.y > 0.5f);
            Frames(60);
            Assert.InRange(Player.position.y, 0f, 0.1f);
        }

        [Fact]
        public void FallingOutOfTheMapRespawnsAtTheAttackSpawn()
        {
            PlaceAt(new Vector3(0, -30f, 0));
            // A position 30 units below the map triggers the respawn; the distance is compared to
            // zero at one decimal place.
            Assert.Equal(0f, Vector3.Distance(main.world.attackSpawn.pos, Player.position), 1);
            // A wall stops the player: walking back into the end wall never passes it.
            InputFeed.Hold(KeyCode.S, 120);
            Assert.True(Player.position.z > FavelaBombDefuseWorld.Z_MIN);
        }

        [Fact]
        public void AerialViewStaysUpAndWireframeToggles()
        {
            var cam = main.eye.transform;
            InputFeed.Tap(KeyCode.M);
            Frames(30);
            Assert.True(main.views.aerial);
            // Aerial mode puts the camera at a fixed position, shows the overlay and takes control
            // away from the player.
            Assert.Equal(FavelaBombDefuseViews.AerialPosition, cam.position);
            Assert.True(main.world.builtRoot.Find("Overlay").gameObject.activeSelf);
            // A site label faces the aerial camera, the right way up.
            var label = main.world.builtRoot.Find("Overlay").GetComponentInChildren<TextMesh>().transform;
            Assert.True(Vector3.Dot(label.forward, cam.forward) > 0 && Vector3.Dot(label.rotation * Vector3.up, cam.rotation * Vector3.up) > 0);
            Assert.False(main.player.ControlEnabled);
            InputFeed.Tap(KeyCode.M);
            Frames(2);
            Assert.False(main.world.builtRoot.Find("Overlay").gameObject.activeSelf);
            // Leaving aerial mode returns the camera to its local eye height of 1.62 and gives
            // control back.
            Assert.Equal(1.62f, cam.localPosition.y, 2);
            Assert.True(main.player.ControlEnabled);

            // Each F tap toggles wireframe and is checked right away, with no frame in between.
            InputFeed.Tap(KeyCode.F);
            Assert.True(main.views.wireframe);
            InputFeed.Tap(KeyCode.F);
            Assert.False(main.views.wireframe);
        }

        [Fact]
        public void PlantedBombIsDefusedAndTheRoundResets()
        {
            PlaceAt(main.world.siteA.center + new Vector3(0, 0.1f, 0));
            Assert.Same(main.world.siteA, Game.currentSite);
            // plantTime seconds at 60 frames per second, plus two spare frames, complete the plant
            // on site A.
            InputFeed.Hold(KeyCode.E, Mathf.CeilToInt(Game.plantTime * 60) + 2);
            Assert.Equal(FavelaBombDefuseGame.Phase.Planted, Game.phase);
            var bomb = main.world.builtRoot.Find("Bomb");
            Assert.NotNull(bomb);
            Assert.StartsWith("Bomba plantada no site A", Text("Estado"));

            InputFeed.Hold(KeyCode.E, Mathf.CeilToInt(Game.defuseTime * 60) + 2);
            Assert.Equal(FavelaBombDefuseGame.Phase.Defused, Game.phase);
            Assert.False(main.player.ControlEnabled);
            Assert.Equal("Bomba desarmada — defensores vencem", Text("Estado"));

            // After resetDelay the round counter moves to 2, the bomb object is removed and the
            // player stands on the attack spawn again.
            Frames(Mathf.CeilToInt(Game.resetDelay * 60) + 2);
            Assert.Equal(2, Game.round);
            Assert.Null(main.world.builtRoot.Find("Bomb"));
            Assert.Equal(0f, Vector3.Distance(main.world.attackSpawn.pos, Player.position), 1);
            Assert.True(main.player.ControlEnabled);
        }

        /// <summary>
        /// Reads one HUD line by its child name under the camera's HUD object.
        /// </summary>
        string Text(string line) { return main.eye.transform.Find("HUD/" + line).GetComponent<TextMesh>().text; }

        [Fact]
        public void SitesAreFlatCirclesWithAHeightBand()
        {
            var a = main.world.siteA;
            // Sites are circles in the horizontal plane. A point 0.1 inside the radius counts and
            // 0.1 outside does not; 6 units straight above the centre is out of the height band.
            Assert.Same(a, Game.SiteAt(a.center + new Vector3(a.radius - 0.1f, 0, 0)));
            Assert.Null(Game.SiteAt(a.center + new Vector3(a.radius + 0.1f, 0, 0)));
            Assert.Null(Game.SiteAt(a.center + new Vector3(0, 6f, 0)));
            Assert.Same(main.world.siteB, Game.SiteAt(main.world.siteB.center));
            Assert.Null(Game.SiteAt(main.world.attackSpawn.pos));
            PlaceAt(main.world.attackSpawn.pos);
            // 240 frames of E on the attack spawn, which lies in no site, leave the phase Live.
            InputFeed.Hold(KeyCode.E, 240);
            Assert.Equal(FavelaBombDefuseGame.Phase.Live, Game.phase);
        }

        [Fact]
        public void ReleasingOrLeavingInterruptsPlantAndDefuse()
        {
            PlaceAt(main.world.siteB.center + new Vector3(0, 0.1f, 0));
            // Sixty frames is shorter than the plant time here, so the release resets progress to
            // zero and no bomb appears.
            InputFeed.Hold(KeyCode.E, 60);
            Frames(1);
            Assert.Equal(FavelaBombDefuseGame.Phase.Live, Game.phase);
            Assert.Equal(0f, Game.progress);
            Assert.Null(main.world.builtRoot.Find("Bomb"));

            InputFeed.Hold(KeyCode.E, Mathf.CeilToInt(Game.plantTime * 60) + 2);
            Assert.Equal(FavelaBombDefuseGame.Phase.Planted, Game.phase);
            // Holding E on the planted bomb for sixty frames moves the phase to Defusing.
            InputFeed.Press(KeyCode.E);
            Frames(60);
            Assert.Equal(FavelaBombDefuseGame.Phase.Defusing, Game.phase);
            // Walking away from the bomb while holding E drops the defuse.
            main.player.Teleport(main.world.siteB.center + new Vector3(4f, 0.1f, 0));
            Frames(2);
            InputFeed.Release(KeyCode.E);
            Frames(1);
            Assert.Equal(FavelaBombDefuseGame.Phase.Planted, Game.phase);
            Assert.Equal(0f, Game.progress);
        }

        [Fact]
        public void FuseAndRoundClockEndTheRound()
        {
            // A one-second round clock is past its limit after 70 frames, so the round ends in
            // TimeUp and control is removed.
            Game.roundTime = 1f;
            Game.ResetRound();
            Frames(70);
            Assert.Equal(FavelaBombDefuseGame.Phase.TimeUp, Game.phase);
            Assert.False(main.player.ControlEnabled);

            // The fuse is cut to one second and the round clock raised to 100 so that only the
            // fuse can end this round.
            Game.fuseTime = 1f;
            Game.roundTime = 100f;
            Game.ResetRound();
            PlaceAt(main.world.siteA.center + new Vector3(0, 0.1f, 0));
            InputFeed.Hold(KeyCode.E, Mathf.CeilToInt(Game.plantTime * 60) + 2);
            Frames(70);
            Assert.Equal(FavelaBombDefuseGame.Phase.Exploded, Game.phase);
            Assert.StartsWith("A bomba explodiu no site A", Game.lastResult);
        }
    }
}
