/*
 * Checks the weapon skin system: the skin database and saved choice, the applier on a player's
 * gun, the loadout selector's buttons, and the RPCs that carry an owner's pick to other players.
 * Picks are saved in PlayerPrefs per gun id and read back whenever an applier is enabled.
 * PlayerObject builds a player from the Resources prefab with its owner set before any component
 * wakes, and JoinRoomWith puts the local client in a room that already holds the named players, so
 * the RPCs sent and received can be checked. Dispose fails a test if the engine logged exceptions.
 */
using System.Linq;
using ArcticCombat.WeaponSkins;
using Photon.Pun;
using Photon.Realtime;
using StandIn;
using UnityEngine;
using Xunit;

namespace Game.Tests.Skins
{
    public class WeaponSkinTests : EngineTest
    {
        /// <summary>
        /// Gun ids as the skin database indexes them.
        /// </summary>
        const int AK47 = 0, M4A1 = 1;
        static bl_WeaponSkinDatabase Db { get { return bl_WeaponSkinDatabase.Instance; } }
        /// <summary>
        /// First-person material of a gun's skin, by position in that gun's list.
        /// </summary>
        static Material Camo(int gun, int index) { return Db.GetSkinsForGun(gun)[index].Camo; }

        public WeaponSkinTests() { Boot("Game"); }
        /// <summary>
        /// Teardown runs before any logged exception fails the test.
        /// </summary>
        public override void Dispose() { var thrown = EngineLoop.Exceptions.ToArray(); base.Dispose(); Assert.Empty(thrown); }

        /// <summary>A player from its prefab (Resources/Player): the root with its view, a first-person AK47 with its applier and the third-person copy.</summary>
        class PlayerObject
        {
            public GameObject Root;
            public PhotonView View;
            public bl_WeaponSkinApplier Applier;
            public MeshRenderer Fpv, Tpv;

            public PlayerObject(Player owner)
            {
                var prefab = Resources.Load<GameObject>("Player");
                // The prefab is turned off before copying so that the copy starts inactive and
                // none of its components run before the owner and gun visibility are set; it is
                // turned back on at once so the loaded asset stays as it was.
                prefab.SetActive(false);
                Root = Object.Instantiate(prefab);
                prefab.SetActive(true);
                View = Root.GetComponent<PhotonView>();
                // A null owner leaves the view unassigned, as a local-only player.
                if (owner != null) PhotonServer.GiveView(View, owner);
                Applier = Root.GetComponentInChildren<bl_WeaponSkinApplier>(true);
                Fpv = Applier.GetComponent<MeshRenderer>();
                Tpv = Root.GetComponentInChildren<bl_NetworkGun>(true).GetComponent<MeshRenderer>();
                // Another player's copy shows only the third-person gun.
                Applier.gameObject.SetActive(owner == null || owner.IsLocal);
                // Only now do the components wake, with ownership and gun visibility already in
                // place.
                Root.SetActive(true);
            }
        }

        static Room JoinRoomWith(params string[] others)
        {
            Frames(1); // bl_PhotonNetwork connects before the first scene
            // The room already holds the other players before the local client joins.
            PhotonServer.AddRoom("Match", new RoomOptions(), null, others);
            PhotonNetwork.JoinRoom("Match");
            Frames(1);
            Assert.True(PhotonNetwork.InRoom);
            return PhotonNetwork.CurrentRoom;
        }

        [Fact]
        public void SkinDataSavedChoiceAndMaterials()
        {
            Assert.Equal(new[] { "AK47_Default", "AK47_SH_Alien", "AK47_SH_Arctic" }, Db.GetSkinsForGun(AK47).Select(s => s.SkinName));
            Assert.Equal(3, Db.GetSkinCount(M4A1));
            Assert.False(bl_WeaponSkins.HasSkins(9));

            bl_WeaponSkins.SetEquippedIndex(AK47, 1);
            // The choice is saved per gun, under ac.weaponskin. followed by the gun id.
            Assert.Equal(1, PlayerPrefs.GetInt("ac.weaponskin.0"));
            Assert.Equal("Alien", bl_WeaponSkins.GetEquippedSkin(AK47).DisplayName);

            var gun = new GameObject("AK47").AddComponent<bl_Gun>();
            var mesh = gun.gameObject.AddComponent<MeshRenderer>();
            var barrel = new Material(Shader.Find("Standard"));
            // Two slots sharing one material: both are swapped.
            mesh.sharedMaterials = new[] { barrel, barrel };
            var smoke = gun.gameObject.AddComponent<ParticleSystemRenderer>();
            smoke.sharedMaterial = barrel;
            // The particle renderer keeps its material, and the null entry is passed over without
            // an exception.
            bl_WeaponSkins.ApplySelected(gun, new Renderer[] { mesh, smoke, null });
            Assert.Equal(new[] { Camo(AK47, 1), Camo(AK47, 1) }, mesh.sharedMaterials);
            Assert.Same(barrel, smoke.sharedMaterial);
        }

        [Fact]
        public void ApplierPutsTheSavedSkinOnTheWeaponAndSelectsByNameOrIndex()
        {
            bl_WeaponSkins.SetEquippedIndex(AK47, 2);
            var player = new PlayerObject(null);
            // A newly spawned weapon shows the saved index 2 at once.
            Assert.Same(Camo(AK47, 2), player.Fpv.sharedMaterial);

            // Lookup by skin name ignores case, and the pick is saved as well as applied.
            player.Applier.SelectSkin("ak47_sh_alien");
            Assert.Equal(1, bl_WeaponSkins.GetEquippedIndex(AK47));
            Assert.Same(Camo(AK47, 1), player.Fpv.sharedMaterial);

            player.Applier.SelectSkinByIndex(0);
            player.Applier.SelectSkin("M4A1_Default"); // another gun's skin: nothing changes
            Assert.Equal(0, bl_WeaponSkins.GetEquippedIndex(AK47));
            Assert.Same(Camo(AK47, 0), player.Fpv.sharedMaterial);

            // Switching weapons re-enables it with the saved choice.
            player.Fpv.sharedMaterials = new Material[1];
            // The material slot is emptied and the choice changed without the applier, so only
            // re-enabling can bring back index 2.
            bl_WeaponSkins.SetEquippedIndex(AK47, 2);
            player.Applier.gameObject.SetActive(false);
            player.Applier.gameObject.SetActive(true);
            Assert.Same(Camo(AK47, 2), player.Fpv.sharedMaterial);
        }

        [Fact]
        public void LoadoutButtonsCycleTheShownGunsSkinsAndShowTheSkinName()
        {
            var screen = Object.Instantiate(Resources.Load<GameObject>("Loadout/WeaponSkins")).transform;
            var selector = bl_WeaponSkinSelector.Instance;
            var shown = screen.Find("Gun/AK47").GetComponent<MeshRenderer>();
            // Waits one frame before reading the label, after a change.
            string Name() { Frames(1); return screen.Find("Skin Name").GetComponent<TMPro.TextMeshProUGUI>().text; }
            Assert.Same(selector, screen.GetComponent<bl_WeaponSkinSelector>());
            Assert.Equal(Db.GetSkinsForGun(AK47), selector.GetSkinsForCurrentGun());
            Assert.Equal("Padrão", Name());

            // Next saves the new index and repaints the shown gun.
            Assert.True(UiInput.Click(screen.Find("Next").gameObject));
            Assert.Equal(1, PlayerPrefs.GetInt("ac.weaponskin.0"));
            Assert.Same(Camo(AK47, 1), shown.sharedMaterial);
            Assert.Equal("Alien", Name());
            UiInput.Click(screen.Find("Previous").gameObject);
            // Two steps back from 1 wrap past 0 to the last skin, 2.
            UiInput.Click(screen.Find("Previous").gameObject);
            Assert.Equal(2, selector.GetCurrentSkinIndex(AK47));
            Assert.Same(Camo(AK47, 2), shown.sharedMaterial);
            Assert.Equal("Ártico", Name());

            // The M4A1 starts from its default skin (index 1) and wraps both ways.
            selector.CyclePrevSkin(M4A1);
            Assert.Equal(0, selector.GetCurrentSkinIndex(M4A1));
            selector.CyclePrevSkin(M4A1);
            Assert.Equal(2, selector.GetCurrentSkinIndex(M4A1));

            // A second selector removes itself.
            var second = new GameObject("Skins 2").AddComponent<bl_WeaponSkinSelector>();
            Frames(1);
            // Unity's == is true for a destroyed object, so this proves the duplicate destroyed
            // itself.
            Assert.True(second == null);
            Assert.Same(selector, bl_WeaponSkinSelector.Instance);
        }

        [Fact]
        public void OthersSeeTheOwnersSkinsAndLateJoinersGetThem()
        {
            var room = JoinRoomWith("Bob");
            // The one remote player already in the room.
            var bob = room.Players.Values.First(p => !p.IsLocal);
            bl_WeaponSkins.SetEquippedIndex(AK47, 1);
            var mine = new PlayerObject(PhotonNetwork.LocalPlayer);
            var bobs = new PlayerObject(bob);
            Frames(1);

            // At spawn the owner sends its saved skin to the others (and only the owner does).
            var sent = PhotonServer.SentRpcs.Single();
            // Sent from the local player's view only, with no single target; the remote player's
            // copy sends nothing.
            Assert.Equal(("RPCApplySkin", mine.View.ViewID, (Player)null), (sent.Method, sent.ViewID, sent.To));
            Assert.Equal(new object[] { AK47, 1 }, sent.Args);

            // Bob's pick reaches his copy here: the third-person gun takes the skin's TP material.
            PhotonServer.ReceiveRpc(bob, bobs.View, "RPCApplySkin", AK47, 1);
            var alien = Db.GetSkinsForGun(AK47)[1];
            Assert.NotSame(alien.Camo, alien.CamoThirdPerson);
            // The remote copy's third-person gun takes the skin's third-person material, which
            // differs from the first-person one.
            Assert.Same(alien.CamoThirdPerson, bobs.Tpv.sharedMaterial);
            Assert.Equal("AK47_Default", bobs.Fpv.sharedMaterial.name); // his hidden first-person gun is left alone
            PhotonServer.ReceiveRpc(bob, bobs.View, "RPCApplySkin", AK47, 99); // clamped to the last skin
            Assert.Same(Camo(AK47, 2), bobs.Tpv.sharedMaterial);

            // A pick mid-match goes to the others; a player who joins later gets the latest choice.
            mine.Applier.SelectSkinByIndex(2);
            var carl = PhotonServer.AddPlayer(room, "Carl");
            Frames(1);
            var replay = PhotonServer.SentRpcs.Last();
            // Three RPCs: the spawn send, the mid-match pick and the replay to the player who
            // joined.
            Assert.Equal(3, PhotonServer.SentRpcs.Count);
            Assert.Equal(("RPCApplySkin", mine.View.ViewID, carl), (replay.Method, replay.ViewID, replay.To));
            Assert.Equal(new object[] { AK47, 2 }, replay.Args);

            // A disabled player no longer answers joins.
            mine.Root.SetActive(false);
            PhotonServer.AddPlayer(room, "Dan");
            Frames(1);
            // Count unchanged: an inactive player sends nothing.
            Assert.Equal(3, PhotonServer.SentRpcs.Count);
        }
    }
}
