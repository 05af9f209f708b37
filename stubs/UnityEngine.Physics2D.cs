// Stand-in for Unity's 2D physics (UnityEngine.Physics2D module): small and real. Bodies integrate
// gravity and forces, box colliders are axis-aligned, dynamic bodies are pushed out of solid
// colliders, triggers send OnTriggerEnter2D/OnTriggerExit2D, and Raycast honours a layer mask.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic, Kinematic, Static }
    public enum RigidbodyInterpolation2D { None, Interpolate, Extrapolate }
    public enum ForceMode2D { Force, Impulse }

    [Serializable]
    public struct LayerMask
    {
        /// <summary>
        /// Only these eight layer names exist here, while Unity reads up to 32 names from the
        /// project's layer settings.
        /// </summary>
        static readonly string[] layers = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "Colliders", "Structure" };

        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
        public static int NameToLayer(string layerName) => Array.IndexOf(layers, layerName);

        public static int GetMask(params string[] layerNames)
        {
            return layerNames.Select(NameToLayer).Where(l => l >= 0).Aggregate(0, (mask, layer) => mask | (1 << layer));
        }
    }

    public struct ContactFilter2D
    {
        public bool useLayerMask;
        public LayerMask layerMask;
        public bool useTriggers;

        public void SetLayerMask(LayerMask mask)
        {
            layerMask = mask;
            useLayerMask = true;
        }
    }

    /// <summary>
    /// Only collider and distance are filled, while Unity's RaycastHit2D also gives point, normal
    /// and fraction.
    /// </summary>
    public struct RaycastHit2D
    {
        public Collider2D collider;
        public float distance;
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        /// <summary>
        /// angularVelocity and interpolation are stored, but Simulate neither rotates nor
        /// interpolates the body, unlike Unity's Rigidbody2D.
        /// </summary>
        public float angularVelocity;
        public float mass = 1f;
        public float gravityScale = 1f;
        public RigidbodyInterpolation2D interpolation;
        RigidbodyType2D type;
        internal Vector2 force;

        public RigidbodyType2D bodyType
        {
            get => type;
            set
            {
                type = value;
                if (value == RigidbodyType2D.Static)
                {
                    velocity = Vector2.zero;
                    angularVelocity = 0;
                }
            }
        }

        public bool isKinematic
        {
            get => type == RigidbodyType2D.Kinematic;
            set => bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic;
        }

        public void AddForce(Vector2 amount, ForceMode2D mode = ForceMode2D.Force)
        {
            if (type != RigidbodyType2D.Dynamic) return;
            if (mode == ForceMode2D.Impulse) velocity += amount / mass;
            else force += amount;
        }

        public void AddTorque(float torque, ForceMode2D mode = ForceMode2D.Force)
        {
            // Torque is divided by mass here, while Unity divides it by the body's rotational
            // inertia.
            if (type == RigidbodyType2D.Dynamic) angularVelocity += mode == ForceMode2D.Impulse ? torque / mass : torque / mass * Time.fixedDeltaTime;
        }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;

        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();

        internal virtual Vector2 HalfSize => Vector2.zero;

        internal Vector2 Center
        {
            get
            {
                Vector3 scale = transform.lossyScale;
                return (Vector2)transform.position + new Vector2(offset.x * scale.x, offset.y * scale.y);
            }
        }

        internal Vector2 Min => Center - HalfSize;
        internal Vector2 Max => Center + HalfSize;

        public Vector2 ClosestPoint(Vector2 position)
        {
            return new Vector2(Mathf.Clamp(position.x, Min.x, Max.x), Mathf.Clamp(position.y, Min.y, Max.y));
        }

        /// <summary>
        /// Boxes ignore the transform's rotation here, while Unity's BoxCollider2D turns with it.
        /// </summary>
        internal bool Overlaps(Collider2D other)
        {
            return Min.x < other.Max.x && Max.x > other.Min.x && Min.y < other.Max.y && Max.y > other.Min.y;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        internal override Vector2 HalfSize
        {
            get
            {
                Vector3 scale = transform.lossyScale;
                return new Vector2(Math.Abs(size.x * scale.x), Math.Abs(size.y * scale.y)) / 2f;
            }
        }
    }

    public static class Physics2D
    {
        public static Vector2 gravity = new Vector2(0, -9.81f);
        internal static readonly HashSet<(Collider2D, Collider2D)> contacts = new HashSet<(Collider2D, Collider2D)>();
        static readonly HashSet<(int, int)> ignoredLayers = new HashSet<(int, int)>();

        static List<Collider2D> ActiveColliders() => Engine.Live<Collider2D>().Where(c => c.isActiveAndEnabled).ToList();

        /// <summary>Hits on solid colliders of the filter's layers along the ray, nearest first; a ray that starts inside a collider hits it at 0.</summary>
        public static int Raycast(Vector2 origin, Vector2 direction, ContactFilter2D contactFilter, RaycastHit2D[] results, float distance)
        {
            Vector2 dir = direction.normalized;
            var hits = new List<RaycastHit2D>();
            foreach (var collider in ActiveColliders())
            {
                if (collider.isTrigger && !contactFilter.useTriggers) continue;
                if (contactFilter.useLayerMask && (contactFilter.layerMask.value & (1 << collider.gameObject.layer)) == 0) continue;
                float near = 0f, far = distance;
                if (!Slab(origin.x, dir.x, collider.Min.x, collider.Max.x, ref near, ref far)) continue;
                if (!Slab(origin.y, dir.y, collider.Min.y, collider.Max.y, ref near, ref far)) continue;
                hits.Add(new RaycastHit2D { collider = collider, distance = near });
            }

            int count = 0;
            foreach (var hit in hits.OrderBy(h => h.distance).Take(results.Length)) results[count++] = hit;
            return count;
        }

        static bool Slab(float origin, float dir, float min, float max, ref float near, ref float far)
        {
            if (Math.Abs(dir) < 1e-6f) return origin >= min && origin <= max;
            float t1 = (min - origin) / dir, t2 = (max - origin) / dir;
            near = Math.Max(near, Math.Min(t1, t2));
            far = Math.Min(far, Math.Max(t1, t2));
            return near <= far;
        }

        /// <summary>One physics step: integrate, push dynamic bodies out of solid colliders, then report trigger changes.</summary>
        internal static void Simulate(float step)
        {
            var bodies = Engine.Live<Rigidbody2D>().Where(b => b.gameObject.activeInHierarchy).ToList();
            foreach (var body in bodies)
            {
                if (body.bodyType == RigidbodyType2D.Static) continue;
                if (body.bodyType == RigidbodyType2D.Dynamic) body.velocity += (gravity * body.gravityScale + body.force / body.mass) * step;
                body.force = Vector2.zero;
                body.transform.position += (Vector3)(body.velocity * step);
            }

            var colliders = ActiveColliders();
            var bodyOf = colliders.ToDictionary(c => c, c => c.attachedRigidbody);
            Rigidbody2D Dynamic(Collider2D collider) => bodyOf[collider] != null && bodyOf[collider].bodyType == RigidbodyType2D.Dynamic ? bodyOf[collider] : null;
            // Solid contacts are only separated and send no OnCollisionEnter2D or
            // OnCollisionExit2D messages, unlike Unity.
            var solids = colliders.Where(c => !c.isTrigger).ToList();
            for (int i = 0; i < solids.Count; i++)
            {
                for (int j = i + 1; j < solids.Count; j++)
                {
                    Collider2D a = solids[i], b = solids[j];
                    Rigidbody2D bodyA = Dynamic(a), bodyB = Dynamic(b);
                    if ((bodyA == null && bodyB == null) || bodyOf[a] == bodyOf[b] || !Collides(a, b) || !a.Overlaps(b)) continue;
                    PushOut(a, b, bodyA, bodyB);
                }
            }

            var touching = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider2D a = colliders[i], b = colliders[j];
                    // Ignored layer pairs still raise trigger messages here, though Unity's
                    // IgnoreLayerCollision suppresses triggers as well.
                    if (!(a.isTrigger || b.isTrigger) || (bodyOf[a] == null && bodyOf[b] == null)) continue;
                    if (bodyOf[a] == bodyOf[b] || !a.Overlaps(b)) continue;
                    touching.Add((a, b));
                }
            }

            foreach (var pair in touching.Where(p => !contacts.Contains(p)).ToList()) Report(pair, "OnTriggerEnter2D");
            foreach (var pair in contacts.Where(p => !touching.Contains(p)).ToList()) Report(pair, "OnTriggerExit2D");
            contacts.Clear();
            contacts.UnionWith(touching);
        }

        static void Report((Collider2D a, Collider2D b) pair, string message)
        {
            if (!pair.a.destroyed) Engine.SendToObject(pair.a.gameObject, message, pair.b);
            if (!pair.b.destroyed) Engine.SendToObject(pair.b.gameObject, message, pair.a);
        }

        static bool Collides(Collider2D a, Collider2D b) => !ignoredLayers.Contains((a.gameObject.layer, b.gameObject.layer));

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (ignore) ignoredLayers.UnionWith(new[] { (layer1, layer2), (layer2, layer1) });
            else ignoredLayers.ExceptWith(new[] { (layer1, layer2), (layer2, layer1) });
        }

        /// <summary>Separates the pair along its shallower axis; two dynamic bodies share the push by mass.</summary>
        static void PushOut(Collider2D a, Collider2D b, Rigidbody2D bodyA, Rigidbody2D bodyB)
        {
            float left = a.Max.x - b.Min.x, right = b.Max.x - a.Min.x;
            float down = a.Max.y - b.Min.y, up = b.Max.y - a.Min.y;
            float pushX = left < right ? -left : right, pushY = down < up ? -down : up;
            Vector2 push = Math.Abs(pushX) < Math.Abs(pushY) ? new Vector2(pushX, 0) : new Vector2(0, pushY);
            float shareA = bodyB == null ? 1f : bodyA == null ? 0f : bodyB.mass / (bodyA.mass + bodyB.mass);
            if (bodyA != null) Separate(bodyA, push * shareA);
            if (bodyB != null) Separate(bodyB, -push * (1f - shareA));
        }

        static void Separate(Rigidbody2D body, Vector2 push)
        {
            body.transform.position += (Vector3)push;
            // Only the velocity into the contact is zeroed, with no friction or bounce of the kind
            // Unity's physics materials give.
            if (body.velocity.x * push.x < 0) body.velocity.x = 0;
            if (body.velocity.y * push.y < 0) body.velocity.y = 0;
        }
    }
}
