/*
 * Runs a helicopter killstreak on each client. Initialization schedules its own end after the
 * given duration and then calls in support. Only the client whose local player owns the ability
 * spawns the networked helicopter and sets it up, while every client shows a friendly or enemy
 * notifier. When time runs out, the owner marks the ability finished, sends the helicopter back to
 * where it started and destroys both objects 15 seconds later. Other clients just destroy this
 * object.
 */
using Photon.Pun;
using UnityEngine;

namespace ZENDAVO.Addon.KillStreak
{
    public class bl_HelicopterSupport : bl_KillStreakAbilityBase
    {
        public bl_HelicopterSupportAI helicopterPrefab;

        private bl_HelicopterSupportAI instancedHelicopter = null;

        public override void Initialitate(float duration, Photon.Realtime.Player actor)
        {
            base.Initialitate(duration, actor);
            // Invoke finds OnFinish by its name string, so renaming that method would silently
            // stop the timer.
            Invoke("OnFinish", duration);
            CallSupport();
        }

        private void CallSupport()
        {
            if (playerActor.ActorNumber == bl_PhotonNetwork.LocalPlayer.ActorNumber)
            {
                Vector3 spawnPlace = bl_GameManager.Instance.LocalPlayer == null ? Vector3.zero : bl_GameManager.Instance.LocalPlayer.transform.position;
                // The spawn point sits 75 units above the local player, or above the origin when
                // there is none.
                spawnPlace.y += 75;
                // Subtracting a negated forward vector adds it, so a player at (10,0,20) gives a
                // spawn point of (10,75,670). The prefab is instantiated through Photon by its
                // GameObject name.
                GameObject inst = PhotonNetwork.Instantiate(helicopterPrefab.gameObject.name, spawnPlace - -Vector3.forward * 650, Quaternion.identity);
                instancedHelicopter = inst.GetComponent<bl_HelicopterSupportAI>();
                instancedHelicopter.SetupFor(playerActor);
            }

            bool team = bl_Extensions.isTeamMate(playerActor);
            string notifier = team ? "FRIENDLY HELICOPTER SUPPORT IN COMING" : "ENEMY HELICOPTER SUPPORT IN COMING";
            bl_KillstreakAbilityInfo info = bl_KillStreakData.Instance.GetAbility(AbilityType.Helicopter);
            bl_KillStreakAbilityUI.Instance.ShowExecuterNotifier(notifier, team, info);
        }

        public void OnFinish()
        {
            if (playerActor.ActorNumber == bl_PhotonNetwork.LocalPlayer.ActorNumber)
            {
                MarkAsFinished();
                // drawBack makes the AI ease back toward its start position, and the 15-second
                // delay lets it fly off before it is removed on all clients.
                instancedHelicopter.drawBack = true;
                this.InvokeAfter(15,() =>
                {
                    PhotonNetwork.Destroy(instancedHelicopter.gameObject);
                    Destroy(this.gameObject);
                });
            }
            else
            {
                Destroy(this.gameObject);
            }
        }
    }
}
