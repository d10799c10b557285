/*
 * Runs the missile strike killstreak. The owner picks a point on a full-screen minimap, then the
 * ability scatters gustOf drop points around it and sends them in a KillStrak network event.
 * StartExecution reads a table with the same "positions" and "player" keys and drops the missiles.
 * On the owner, Initialitate shows a custom unlocked cursor and restores the normal one when a
 * point is chosen, when the map has no minimap, or when the local player dies. The drop coroutine
 * runs on the handler, so it keeps going after this object is destroyed.
 */
using System.Collections;
using UnityEngine;
using ZENDAVO.Runtime.UI;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace ZENDAVO.Addon.KillStreak
{
    public class bl_MissileGust : bl_KillStreakAbilityBase
    {
        public Texture2D cursorIcon;
        public bl_ClampIcon clampIcon;
        public GameObject singleMissile;

        /// <summary>
        /// A fixed world height for the drops, not a height relative to the chosen point.
        /// </summary>
        public float instanceAltitude = 100;
        public int gustOf = 3;
        /// <summary>
        /// Horizontal scatter radius around the chosen point.
        /// </summary>
        public float impactArea = 7;

        private void OnEnable()
        {
            bl_EventHandler.onLocalPlayerDeath += OnLocalDeath;
            // The target icon stays hidden until a point is chosen.
            clampIcon.enabled = false;
        }

        private void OnDisable()
        {
            bl_EventHandler.onLocalPlayerDeath -= OnLocalDeath;
        }

        public override void StartExecution(AbilityType abilityID, Hashtable data)
        {
            // The casts rely on the types SetMissilesTo puts under these keys.
            var positions = (Vector3[])data["positions"];
            var player = (Photon.Realtime.Player)data["player"];
            InstanceMissiles(singleMissile, positions, player);
        }

        public override void Initialitate(float duration, Photon.Realtime.Player actor)
        {
            base.Initialitate(duration, actor);

            // Ownership is checked by UserId here.
            if (actor.UserId == bl_PhotonNetwork.LocalPlayer.UserId)
            {
                bl_UtilityHelper.LockCursor(false);
                bl_UtilityHelper.BlockCursorForUser = true;
                // The custom cursor's hotspot is 10 pixels in from its top-left corner.
                Cursor.SetCursor(cursorIcon, new Vector2(10, 10), CursorMode.Auto);
                var miniMap = bl_MiniMapUtils.GetMiniMap();
                // Without a minimap the cursor is restored, the ability stays unconsumed and the others free.
                if(miniMap == null)
                {
                    Debug.LogWarning("Minimap is not integrated in this map, you can't use this ability.");
                    bl_UtilityHelper.BlockCursorForUser = false;
                    bl_UtilityHelper.LockCursor(true);
                    Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
                    bl_KillStreakHandler.Instance.isExecutingAbility = false;
                    OnFinish();
                    return;
                }
                // The ability is consumed only in this callback, so dying before picking a point
                // leaves it unused.
                miniMap.OpenFullScreenAndWaitForIndication(new System.Action<Vector3>((position) =>
                {
                    bl_UtilityHelper.BlockCursorForUser = false;
                    bl_UtilityHelper.LockCursor(true);
                    Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);

                    AbilityInfo.Consume();
                    bl_KillStreakHandler.Instance.isExecutingAbility = false;
                    // Moving this object to the picked point lets the clamp icon mark the strike
                    // on screen.
                    transform.position = position;
                    SetMissilesTo(position);
                    clampIcon.enabled = true;
                    MarkAsFinished();
                }));
            }
            else
            {
                // Non-owners never show the target icon.
                clampIcon.enabled = false;
            }
        }

        void SetMissilesTo(Vector3 point)
        {
            Vector3[] positions = new Vector3[gustOf];
            for (int i = 0; i < positions.Length; i++)
            {
                positions[i] = point;
                // The scatter is within impactArea, and the sphere's vertical part is overwritten.
                // Example: a point at (100,3,50) can give (104,100,47).
                positions[i] += Random.insideUnitSphere * impactArea;
                positions[i].y = instanceAltitude;
            }

            Hashtable hash = bl_UtilityHelper.CreatePhotonHashTable();
            hash.Add("cmd", 0);
            hash.Add("abilityID", AbilityType.MissileGust);
            hash.Add("player", bl_PhotonNetwork.LocalPlayer);
            hash.Add("positions", positions);
            // Registers this object so the launcher's missile can hide the icon when it explodes.
            bl_KillStreakHandler.Instance.currentMissileExecuter = this;
            bl_PhotonNetwork.Instance.SendDataOverNetwork((byte)PhotonEventID.KillStrak, hash);
        }

        void OnLocalDeath()
        {
            // Cancels a pending pick. The null-conditional covers maps without a minimap.
            bl_MiniMapUtils.GetMiniMap()?.CancelWaiterForIndication();
            bl_UtilityHelper.LockCursor(true);
            bl_UtilityHelper.BlockCursorForUser = false;
            Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
            bl_KillStreakHandler.Instance.isExecutingAbility = false;
            // Destroying the object triggers OnDisable, which unsubscribes this handler.
            OnFinish();
        }

        void OnFinish()
        {
            Destroy(gameObject);
        }

        public void DisableIcon()
        {
            // Guards against an unassigned clamp icon.
            if (clampIcon != null)
                clampIcon.enabled = false;
        }

        public static void InstanceMissiles(GameObject prefab, Vector3[] positions, Photon.Realtime.Player actor)
        {
            bool team = bl_Extensions.GetPlayerTeam(actor) == bl_Extensions.GetPlayerTeam(bl_PhotonNetwork.LocalPlayer);
            string notifier = team ? "FRIENDLY AIRSTREAK INCOMING" : "ENEMY AIRSTREAK INCOMING";
            bl_KillstreakAbilityInfo info = bl_KillStreakData.Instance.GetAbility(AbilityType.MissileGust);
            bl_KillStreakAbilityUI.Instance.ShowExecuterNotifier(notifier, team, info);

            // Started on the handler so the drops continue if this object is gone.
            bl_KillStreakHandler.Instance.StartCoroutine(DoInstanceMissils(prefab, positions, actor));
        }

        static IEnumerator DoInstanceMissils(GameObject prefab, Vector3[] positions, Photon.Realtime.Player actor)
        {
            for (int i = 0; i < positions.Length; i++)
            {
                var obj = Instantiate(prefab, positions[i], Quaternion.identity);
                // Missiles are marked as network copies on every client except the one whose
                // player launched the strike.
                obj.GetComponent<bl_Missile>().SetInfo(actor.ActorNumber != bl_PhotonNetwork.LocalPlayer.ActorNumber);
                // Drops are spaced 0.2 to 0.5 seconds apart, so three missiles take 0.4 to 1.0
                // seconds to all appear.
                yield return new WaitForSeconds(Random.Range(0.2f, 0.5f));
            }
        }

        private void OnDrawGizmos()
        {
            // In the editor, shows the drop height above this object.
            Gizmos.DrawLine(transform.position, transform.position + new Vector3(0, instanceAltitude, 0));
        }
    }
}
