/*
 * Runs a UAV killstreak on each client. For the owner's team, it shows enemy minimap items for the
 * duration and counts itself in the handler's activeAUVs. Every client shows a notifier. OnFinish
 * hides enemies only when no UAV is still counted, so overlapping UAVs keep enemies visible.
 */
using UnityEngine;

namespace ZENDAVO.Addon.KillStreak
{
    public class bl_UAV : bl_KillStreakAbilityBase
    {
        /// <summary>
        /// True only on clients of the owner's team, where this UAV has been counted.
        /// </summary>
        private bool isActiveForLocal = false;
        public override void Initialitate(float duration, Photon.Realtime.Player actor)
        {
            base.Initialitate(duration, actor);
            Invoke("OnFinish", duration);
            ShowEnemysInMiniMap(true);
            // This must run after ShowEnemysInMiniMap, which sets isActiveForLocal.
            string notifier = isActiveForLocal ? "FRIENDLY AUV IN AIR" : "ENEMY AUV IN AIR";
            bl_KillstreakAbilityInfo info = bl_KillStreakData.Instance.GetAbility(AbilityType.UAV);
            bl_KillStreakAbilityUI.Instance.ShowExecuterNotifier(notifier, isActiveForLocal, info);
        }

        public void ShowEnemysInMiniMap(bool show)
        {
            // Enemy-team clients neither count nor reveal anything.
            if (bl_Extensions.GetPlayerTeam(bl_PhotonNetwork.LocalPlayer) != bl_Extensions.GetPlayerTeam(playerActor)) return;

            if (show)
            {
                isActiveForLocal = true;
                bl_KillStreakHandler.Instance.activeAUVs++;
            }

            foreach (Transform t in bl_KillStreakHandler.Instance.enemysMiniMapItems.Keys)
            {
                if (show)
                {
                    bl_KillStreakHandler.Instance.enemysMiniMapItems[t].ShowItem();
                }
                else
                {
                    bl_KillStreakHandler.Instance.enemysMiniMapItems[t].HideItem();
                }
            }
        }

        public void OnFinish()
        {
            // The owner tells every client the UAV is over, so its stacking rule lets it run again.
            if (playerActor.ActorNumber == bl_PhotonNetwork.LocalPlayer.ActorNumber)
            {
                MarkAsFinished();
            }
            if (isActiveForLocal)
            {
                // Only a UAV that was counted decrements the count.
                bl_KillStreakHandler.Instance.activeAUVs--;
            }

            // Example: with two UAVs active, the first to end leaves the count at 1 and enemies
            // stay shown; the second brings it to 0 and hides them.
            if (bl_KillStreakHandler.Instance.activeAUVs <= 0)
            {
                ShowEnemysInMiniMap(false);
            }

            Destroy(this.gameObject);
        }
    }
}
