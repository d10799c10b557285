/*
 * Drives a networked support helicopter. The owning client moves, banks and fires it every update,
 * while other clients interpolate toward the position and rotation streamed in
 * OnPhotonSerializeView. The owner calls SetupFor after spawning it, which records the start point
 * and the player to follow, subscribes to local respawns and starts a once-per-second target
 * search. Movement eases the helicopter toward a point altitudeFromTarget above the followed
 * player, or back to its start once drawBack is set. Fire only starts after it has come close
 * enough, then shoots at the chosen enemy at fireRate and repeats each shot on other clients by
 * RPC.
 */
using UnityEngine;
using Photon.Pun;

namespace ZENDAVO.Addon.KillStreak
{
    public class bl_HelicopterSupportAI : bl_MonoBehaviour, IPunObservable
    {
        /// <summary>
        /// Layers that count as blocking line of sight in isInSight.
        /// </summary>
        public LayerMask detectionLayers;
        [Header("References")]
        public Transform helixTransform;
        /// <summary>
        /// Holds an enemy's AimPosition while it is engaged; null means the helicopter is
        /// searching.
        /// </summary>
        public Transform enemyTarget;
        public Transform followTarget { get; set; }
        public Transform firePoint;
        public AudioClip fireAudio;
        [Header("Settings")]
        public int bulletDamage = 20;
        public float fireRate = 0.1f;
        public float altitudeFromTarget = 35;
        public float detectionRadius = 35;
        public Photon.Realtime.Player actorPlayer { get; set; }

        private Transform m_Transform;
        private AudioSource fireAudioSource;
        /// <summary>
        /// Vertical bob between 0 and 2 units, added to the hover height.
        /// </summary>
        private float floatOffset = 0;
        private Vector3 lastPosition;
        private Vector3 destinationPosition = Vector3.zero;
        private Vector3 correctPlayerPos = Vector3.zero;
        private Quaternion correctPlayerRot = Quaternion.identity;
        /// <summary>
        /// Per-frame world velocity from Movement; Rotation turns it into banking.
        /// </summary>
        private Vector3 velocity;
        private Vector3 lastTargetPosition = Vector3.zero;
        private Vector3 startPosition;
        private float lastFire = 0;
        private bool wasTargeting = false;
        /// <summary>
        /// Time the last target was dropped; TargetFinder waits 2 seconds after it before searching
        /// again.
        /// </summary>
        private float waitBeforeTargetAgain = 0;
        private ZENDAVOPlayer[] enemysInMap;
        /// <summary>
        /// Latched once in Rotation and never cleared.
        /// </summary>
        private bool haveArrive = false;
        public bool canFire { get; set; }
        public bool drawBack { get; set; }

        protected override void Awake()
        {
            base.Awake();
            m_Transform = transform;
            lastPosition = m_Transform.position;
            // firePoint must carry an AudioSource, because TargetFinder and Fire use it without a
            // null check.
            fireAudioSource = firePoint.GetComponent<AudioSource>();
        }

        public void SetupFor(Photon.Realtime.Player actor)
        {
            actorPlayer = actor;
            m_Transform = transform;
            startPosition = m_Transform.position;
            // With no local player (spawned at the origin) it follows the player from its next spawn.
            followTarget = bl_GameManager.Instance.LocalPlayer == null ? null : bl_GameManager.Instance.LocalPlayer.transform;
            //When local player respawn update target
            bl_EventHandler.onLocalPlayerSpawn += OnLocalSpawn;
            // The first search runs after 1 second and then repeats every second. Since only the
            // owner calls SetupFor, only the owner searches.
            InvokeRepeating("TargetFinder", 1, 1);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            // Unsubscribes only on the owner, which is the only side that subscribed in SetupFor.
            if (actorPlayer != null && actorPlayer.ActorNumber == bl_PhotonNetwork.LocalPlayer.ActorNumber)
            {
                bl_EventHandler.onLocalPlayerSpawn -= OnLocalSpawn;
            }
        }

        void OnLocalSpawn()
        {
            // After a respawn the helicopter follows the new player object instead of the
            // destroyed one.
            followTarget = bl_GameManager.Instance.LocalPlayer.transform;
        }

        private void TargetFinder()
        {
            // A locked target is kept until Fire drops it.
            if (enemyTarget != null) return;

            // The first tick after a target is lost only starts the cooldown and silences the
            // looping gun audio.
            if (wasTargeting)
            {
                waitBeforeTargetAgain = Time.time;
                wasTargeting = false;
                fireAudioSource.Stop();
                return;
            }
            // Example: a loss recorded at t=10 skips every tick until t=12 or later.
            if (Time.time - waitBeforeTargetAgain < 2) return;

            enemysInMap = bl_GameManager.Instance.GetNonTeamMatePlayers(true).ToArray();
            for (int i = 0; i < enemysInMap.Length; i++)
            {
                if (enemysInMap[i].Actor == null) continue;

                if (enemysInMap[i].isAlive)
                {
                    float distance = bl_UtilityHelper.Distance(m_Transform.position, enemysInMap[i].AimPosition.position);
                    // The reach is altitudeFromTarget plus detectionRadius, which is 70 units with
                    // the defaults, to allow for the height the helicopter hovers above the
                    // players.
                    if (distance <= (altitudeFromTarget + detectionRadius))
                    {
                        // The first visible living enemy in list order wins, and the search stops
                        // there.
                        if (isInSight(enemysInMap[i].AimPosition))
                        {
                            enemyTarget = enemysInMap[i].AimPosition;
                            wasTargeting = true;
                            return;
                        }
                    }
                }
            }
        }

        public override void OnUpdate()
        {
            if (photonView.IsMine)
            {
                Movement();
                Rotation();
                Fire(false, Vector3.zero);
            }
            else
            {
                // Non-owners close about 5×deltaTime of the gap each frame, roughly 8% per frame
                // at 60 fps.
                m_Transform.position = Vector3.Lerp(transform.position, correctPlayerPos, Time.deltaTime * 5.0f);
                m_Transform.rotation = Quaternion.Lerp(transform.rotation, correctPlayerRot, Time.deltaTime * 5.0f);
            }

            // The rotor is not synced, so every client spins it locally.
            Helix();
        }

        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            if (stream.IsWriting)
            {
                // Write and read order must match: position first, then rotation.
                stream.SendNext(m_Transform.position);
                stream.SendNext(m_Transform.rotation);
            }
            else
            {
                correctPlayerPos = (Vector3)stream.ReceiveNext();
                correctPlayerRot = (Quaternion)stream.ReceiveNext();
            }
        }

        private void Movement()
        {
            if(drawBack)
            {
                // While drawing back, the helicopter closes only 0.1×deltaTime of the distance to
                // its start point each frame, so it leaves slowly.
                destinationPosition = Vector3.Lerp(m_Transform.position, startPosition, Time.deltaTime * 0.1f);
            }
            else
            {
                floatOffset = Mathf.PingPong(Time.time, 2);
                if (followTarget != null)
                {
                    lastTargetPosition = followTarget.position;
                    // With default settings the target point is 35 units plus the bob above the
                    // followed player.
                    lastTargetPosition.y += altitudeFromTarget + floatOffset;
                    destinationPosition = Vector3.Lerp(m_Transform.position, lastTargetPosition, Time.deltaTime * 0.22f);
                }
                else
                {
                    // With nothing to follow, it hovers over the last target point it knew, or
                    // over the origin if it never had one.
                    Vector3 floatingTarget = lastTargetPosition;
                    floatingTarget.y += floatOffset;
                    destinationPosition = Vector3.Lerp(m_Transform.position, floatingTarget, Time.deltaTime * 0.22f);
                }
            }

            m_Transform.position = destinationPosition;
            // Velocity is measured from the actual position change, so it works the same in both
            // branches.
            velocity = (m_Transform.position - lastPosition) / Time.deltaTime;
            lastPosition = m_Transform.position;
        }

        private void Rotation()
        {
            Quaternion targetRot;
            if (followTarget == null)
            {
                // Looking along its own forward keeps the current heading.
                targetRot = Quaternion.LookRotation(m_Transform.forward * 10);
            }
            else if (!haveArrive)
            {
                // Counts as arrived within altitudeFromTarget + 20 units (55 by default) of the
                // player; until then it faces the hover point above them.
                if (bl_UtilityHelper.Distance(m_Transform.position, followTarget.position) <= (altitudeFromTarget + 20))
                {
                    haveArrive = true;
                }

                targetRot = Quaternion.LookRotation((new Vector3(0, altitudeFromTarget, 0) + followTarget.position) - m_Transform.position);
            }
            else
            {
                if (!drawBack)
                {
                    if (enemyTarget != null)
                    {
                        Vector3 t = enemyTarget.position;
                        // Flattening the target height makes the body turn only around the
                        // vertical axis toward the enemy.
                        t.y = m_Transform.position.y;
                        targetRot = Quaternion.LookRotation(t - m_Transform.position);
                    }
                    else
                    {
                        // With no enemy, it matches the followed player's facing direction.
                        targetRot = Quaternion.Euler(new Vector3(0, followTarget.eulerAngles.y, 0));
                    }
                }
                else
                {
                    // While drawing back, it faces its start point.
                    targetRot = Quaternion.LookRotation(startPosition - m_Transform.position);
                }
            }

            Vector3 movement = Vector3.zero;
            // Forward speed becomes pitch and sideways speed becomes negated roll. Example:
            // velocity (40,0,10) gives (10,0,-40), which is clamped to (10,0,-26) degrees.
            movement.x = velocity.z;
            movement.z = -velocity.x;
            movement.x = Mathf.Clamp(movement.x, -30.0f, 30.0f);
            movement.z = Mathf.Clamp(movement.z, -26.0f, 26.0f);

            Quaternion finalRotation = Quaternion.Euler(movement) * targetRot;
            // The slerp factor of 0.5×deltaTime smooths out both the heading and the bank.
            m_Transform.rotation = Quaternion.Slerp(m_Transform.rotation, finalRotation, Time.deltaTime * 0.5f);
        }

        /// <summary>
        /// isNetwork is false for the owner's own call from OnUpdate and true for a replayed shot,
        /// which then uses the received targetPosition.
        /// </summary>
        void Fire(bool isNetwork, Vector3 targetPosition)
        {
            if (!isNetwork)
            {
                if (!canFire)
                {
                    // canFire latches once the helicopter is within altitudeFromTarget + 10 units
                    // (45 by default) of the followed player, and it is never reset.
                    if(followTarget != null && bl_UtilityHelper.Distance(m_Transform.position, followTarget.position) <= (altitudeFromTarget + 10))
                    {
                        canFire = true;
                    }
                    return;
                }

                if (enemyTarget == null) return;

                //if target already die, stop fire
                if (enemyTarget.name.Contains("(die)"))
                { enemyTarget = null; return; }

                // With fireRate 0.1 it fires at most 10 shots a second, and at most one per frame.
                if (Time.time - lastFire < fireRate) return;
                lastFire = Time.time;

                targetPosition = enemyTarget.position;
                // Line of sight is rechecked only every 15th frame, which limits the number of
                // linecasts.
                if (Time.frameCount % 15 == 0)
                {
                    if (!isInSight(enemyTarget))
                    {
                        enemyTarget = null;
                        fireAudioSource.Stop();
                        return;
                    }
                }
            }

            //Calculate the direction of the projectile
            Quaternion lookDirection = Quaternion.LookRotation(targetPosition - firePoint.position);
            //Instantiate the bullet in the position
            GameObject bulletInstance = bl_ObjectPoolingBase.Instance.Instantiate("bullet", firePoint.position, lookDirection);
            //Init the initial data of the bullet.
            BulletData data = new BulletData();
            data.Damage = bulletDamage;//dammage given per projectileso
            data.ImpactForce = 10;//hit force given per projectile
            data.SetInaccuracity(0.6f, 3);
            data.Speed = 425;
            data.WeaponName = "Helicopter";
            data.Position = transform.position;
            // The kill-feed custom icon index is stored negated as the weapon ID.
            data.WeaponID = -bl_KillFeedBase.Instance.GetCustomIconIndex("Helicopter");
            data.isNetwork = isNetwork;
            data.Range = 600;
            data.ActorViewID = bl_GameManager.LocalPlayerViewID;
            data.ZENDAVOActor = bl_GameManager.Instance.LocalActor;
            //Initialize the projectile and his values
            bulletInstance.GetComponent<bl_ProjectileBase>().InitProjectile(data);

            // The looping gun sound starts on the first shot and is stopped by TargetFinder or
            // when sight is lost; remote copies, which run neither, play it once per replayed shot.
            if (!fireAudioSource.isPlaying)
            {
                fireAudioSource.clip = fireAudio;
                fireAudioSource.loop = !isNetwork;
                fireAudioSource.Play();
            }

            if (!isNetwork)
            {
                // Other clients receive only the aim point and replay the shot with isNetwork
                // true, so they skip targeting and don't send it again.
                photonView.RPC("RPCHeliFire", RpcTarget.Others, targetPosition);
            }
        }

        [PunRPC]
        void RPCHeliFire(Vector3 targetPosition)
        {
            Fire(true, targetPosition);
        }

        bool isInSight(Transform focusTransform)
        {
            // Any collider on detectionLayers between firePoint and the target blocks sight.
            return !Physics.Linecast(firePoint.position, focusTransform.position, detectionLayers);
        }

        void Helix()
        {
            if (helixTransform != null)
            {
                Vector3 angle = helixTransform.eulerAngles;
                // Adds 19 degrees per frame, so the rotor's spin speed depends on frame rate.
                angle.z = angle.z + 19f;
                helixTransform.eulerAngles = angle;
            }
        }

        private void OnDrawGizmos()
        {
            if(enemyTarget != null)
            {
                // In the editor, draws a line from the gun to the current target.
                Gizmos.DrawLine(firePoint.position, enemyTarget.position);
            }
        }
    }
}
