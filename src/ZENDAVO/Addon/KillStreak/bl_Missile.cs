/*
 * A dropped missile that explodes at its first collision point. It spawns the explosion prefab,
 * initializes it with data labelled as Missile Gust, and then destroys itself. SetInfo marks
 * missiles that were not launched by the local player.
 */
using UnityEngine;

namespace ZENDAVO.Addon.KillStreak
{
    public class bl_Missile : MonoBehaviour
    {
        private bool IsNetwork;

        public GameObject explosionPrefab = null;

        public void SetInfo(bool isNetwork)
        {
            IsNetwork = isNetwork;
        }

        private void OnCollisionEnter(Collision collision)
        {
            // Uses the first contact point of the collision.
            Explote(collision.contacts[0].point);
        }

        private void Explote(Vector3 position)
        {
            var explotion = Instantiate(explosionPrefab, position, Quaternion.identity);
            var data = new BulletData
            {
                isNetwork = IsNetwork,
                WeaponID = -bl_KillFeedBase.Instance.GetCustomIconIndex("Missile Gust"),
                WeaponName = "Missile Gust",
            };
            explotion.GetComponent<bl_ExplosionBase>().InitExplosion(data, bl_ZENDAVO.LocalPlayer.ZENDAVOActor);
            // Only the launcher's own missiles hide the target icon on its executer.
            if(!IsNetwork)
            {
                bl_KillStreakHandler.Instance.currentMissileExecuter?.DisableIcon();
            }
            Destroy(gameObject);
        }
    }
}
