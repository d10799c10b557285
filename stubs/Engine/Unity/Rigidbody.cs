// Stand-in for the Unity engine: Rigidbody. Each frame, before the scripts' updates, a body that is not kinematic
// falls with gravity and moves by its velocity as a point (its transform's position); at the first collider in its
// way it stops there and OnCollisionEnter reaches the scripts of both objects, with the contact point.
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Simulate steps each active body that is not kinematic as a point along its velocity, with
    /// none of the mass, drag, bounce or rotation that Unity's solver has; a hit zeroes the
    /// velocity, and only a newly touched collider gets OnCollisionEnter.
    /// </summary>
    public struct ContactPoint
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
    }

    public class Rigidbody : Component
    {
        internal Collider touching;
        public Vector3 velocity { get; set; }
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
    }

    public static partial class Physics
    {
        internal static void Simulate(float dt)
        {
            foreach (var go in StandIn.EngineLoop.AllGameObjects())
            {
                if (!go.activeInHierarchy) continue;
                foreach (var body in go.GetComponents<Rigidbody>())
                {
                    if (body.isKinematic) continue;
                    if (body.useGravity) body.velocity += gravity * dt;
                    var move = body.velocity * dt;
                    var from = body.transform.position;
                    var own = go.GetComponentsInChildren<Collider>(true);
                    RaycastHit hit = default;
                    bool any = false;
                    foreach (var c in Solids(AllLayers))
                    {
                        if (own.Contains(c) || !RayBox(from, move.normalized, c.Box(), move.magnitude, out var dist, out var normal)) continue;
                        if (any && dist >= hit.distance) continue;
                        any = true;
                        hit = new RaycastHit { point = from + move.normalized * dist, normal = normal, distance = dist, collider = c };
                    }
                    if (!any || move.sqrMagnitude == 0f) { body.transform.position = from + move; body.touching = null; continue; }
                    body.transform.position = hit.point;
                    body.velocity = Vector3.zero;
                    // Unity also sends OnCollisionStay and OnCollisionExit, but this stub sends
                    // neither.
                    if (body.touching == hit.collider) continue;
                    body.touching = hit.collider;
                    var contact = new ContactPoint { point = hit.point, normal = hit.normal };
                    var hitOther = new Collision { collider = hit.collider, contacts = new[] { contact } };
                    var hitBody = new Collision { collider = own.FirstOrDefault(), contacts = new[] { contact } };
                    foreach (var mb in go.GetComponents<MonoBehaviour>()) if (mb.isActiveAndEnabled) StandIn.Messages.Call(mb, "OnCollisionEnter", hitOther);
                    foreach (var mb in hit.collider.GetComponents<MonoBehaviour>()) if (mb.isActiveAndEnabled) StandIn.Messages.Call(mb, "OnCollisionEnter", hitBody);
                }
            }
        }
    }
}
