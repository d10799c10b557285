/*
 * Base behaviour for the object that carries out a kill-streak ability. StartExecution looks up
 * the ability's executer prefab, instantiates it and hands it the network data. SendData resolves
 * the ability and the actor, then calls Initialitate with the ability's working time; subclasses
 * can override Initialitate. When the local invoker is done, MarkAsFinished broadcasts a Finishing
 * command on the kill-streak event.
 */
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;

namespace ZENDAVO.Addon.KillStreak
{
    public class bl_KillStreakAbilityBase : MonoBehaviour
    {
        public float aliveTime { get; set; }
        public Player playerActor;
        public Hashtable Data;
        public bl_KillstreakAbilityInfo AbilityInfo { get; set; }

        public void SendData(Hashtable data)
        {
            Data = data;
            // The table needs an "abilityID" holding an AbilityType and an "actor" holding a
            // Player; the casts throw if the values are of another type.
            AbilityType abilityID = (AbilityType)data["abilityID"];
            playerActor = (Player)data["actor"];
            AbilityInfo = bl_KillStreakData.Instance.GetAbility(abilityID);
            Initialitate(AbilityInfo.WorkingTime, playerActor);
        }

        public void SendData(Player actor, bl_KillstreakAbilityInfo info)
        {
            playerActor = actor;
            AbilityInfo = info;
            Initialitate(AbilityInfo.WorkingTime, playerActor);
        }

        public virtual void Initialitate(float duration, Player Actor)
        {
            aliveTime = duration;
            playerActor = Actor;
        }

        public virtual void StartExecution(AbilityType abilityID, Hashtable data)
        {
            var executer = bl_KillStreakData.Instance.GetAbility(abilityID).abilityExecuter;
            if (executer == null)
			{
                Debug.LogWarning("Ability: " + abilityID.ToString() + " doesn't have an executer logic.");
                return;
			}
            // The executer prefab's root is expected to carry a bl_KillStreakAbilityBase, which
            // receives the same table.
            var instance = Instantiate(executer.gameObject).GetComponent<bl_KillStreakAbilityBase>();
            instance.SendData(data);
        }

        public virtual void MarkAsFinished()
        {
            // Copies owned by other players only log a warning, so the finish event comes from the
            // invoker alone.
            if(playerActor != bl_PhotonNetwork.LocalPlayer)
			{
                Debug.LogWarning("Only the invoker of this ability should finish it.");
                return;
			}
            var data = bl_UtilityHelper.CreatePhotonHashTable();
            data.Add("cmd", KillStreakNetEvents.Finishing);
            data.Add("abilityID", AbilityInfo.abilityID);
            data.Add("ownerId", bl_PhotonNetwork.LocalPlayer.ActorNumber);
            bl_PhotonNetwork.Instance.SendDataOverNetwork((byte)PhotonEventID.KillStrak, data);
        }

        public virtual bool CancelOperation()
		{
            return true;
		}
    }
}
