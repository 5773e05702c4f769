// Stand-in for Unity's UnityEngine: 2D physics as axis-aligned boxes (bodies move by velocity, triggers, queries).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode2D { Force, Impulse }

    public sealed class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public bool isKinematic;
        /// <summary>Held only: no gravity or rotation is simulated.</summary>
        public float gravityScale = 1f;
        public bool freezeRotation;

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            velocity += mode == ForceMode2D.Impulse ? force : force * Time.fixedDeltaTime; // mass 1
        }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;
        public bool usedByComposite;

        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();
        public CompositeCollider2D composite => usedByComposite ? GetComponentInParent<CompositeCollider2D>() : null;
        internal virtual Vector2 LocalSize => Vector2.zero;

        /// <summary>World box around the collider (rotation ignored).</summary>
        public Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                Vector2 size = Vector2.Scale(LocalSize, new Vector2(Math.Abs(s.x), Math.Abs(s.y)));
                return new Bounds(transform.TransformPoint(offset), size);
            }
        }
        public virtual Vector2 ClosestPoint(Vector2 position)
        {
            Bounds b = bounds;
            return new Vector2(Mathf.Clamp(position.x, b.min.x, b.max.x), Mathf.Clamp(position.y, b.min.y, b.max.y));
        }
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);
        internal override Vector2 LocalSize => size;
    }

    public sealed class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
        /// <summary>
        /// A circle collider is handled as its enclosing square everywhere in this stub (bounds,
        /// ClosestPoint, raycasts, overlaps and triggers), unlike Unity, which tests the true
        /// circle.
        /// </summary>
        internal override Vector2 LocalSize => new Vector2(radius * 2f, radius * 2f);
    }

    /// <summary>Made of the colliders under it that are usedByComposite.</summary>
    public sealed class CompositeCollider2D : Collider2D
    {
        public override Vector2 ClosestPoint(Vector2 position)
        {
            Vector2 best = position;
            float bestDist = float.MaxValue;
            foreach (Collider2D c in GetComponentsInChildren<Collider2D>())
            {
                if (!c.usedByComposite) continue;
                Vector2 p = c.ClosestPoint(position);
                if ((p - position).sqrMagnitude < bestDist) { bestDist = (p - position).sqrMagnitude; best = p; }
            }
            return best;
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Vector2 point, normal;
        public float distance;
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = ~4;
        public const int AllLayers = ~0;
        static HashSet<(Collider2D, Collider2D)> s_Touching = new HashSet<(Collider2D, Collider2D)>();

        static List<Collider2D> Colliders(int mask)
        {
            List<Collider2D> list = new List<Collider2D>();
            foreach (GameObject go in PlayerLoop.SceneObjects())
                if ((mask & (1 << go.layer)) != 0 && go.activeInHierarchy)
                    foreach (Component c in go.m_Components)
                        if (c is Collider2D col && col.m_EnabledCalled && !(c is CompositeCollider2D)) list.Add(col);
            return list;
        }

        /// <summary>
        /// One physics step: non-kinematic bodies move by their velocity, then triggers that began touching are told.
        /// </summary>
        internal static void Step(float dt)
        {
            foreach (GameObject go in PlayerLoop.SceneObjects())
                if (go.activeInHierarchy && go.GetComponent<Rigidbody2D>() is Rigidbody2D body && !body.isKinematic && body.velocity != Vector2.zero)
                    go.transform.position += (Vector3)(body.velocity * dt);

            List<Collider2D> all = Colliders(AllLayers);
            Bounds[] boxes = all.ConvertAll(c => c.bounds).ToArray();
            Rigidbody2D[] bodies = all.ConvertAll(c => c.attachedRigidbody).ToArray();
            HashSet<(Collider2D, Collider2D)> now = new HashSet<(Collider2D, Collider2D)>();
            List<(Collider2D, Collider2D)> entered = new List<(Collider2D, Collider2D)>();
            for (int i = 0; i < all.Count; i++)
                for (int j = i + 1; j < all.Count; j++)
                {
                    Collider2D a = all[i], b = all[j];
                    // Only pairs with a trigger are looked at, so two solid colliders pass through
                    // each other with no separation and no OnCollisionEnter2D, unlike Unity, which
                    // resolves the contact and sends collision messages.
                    if (!a.isTrigger && !b.isTrigger) continue;
                    Rigidbody2D ra = bodies[i], rb = bodies[j];
                    if (ra == null && rb == null || ra == rb) continue;
                    if (!boxes[i].Intersects(boxes[j])) continue;
                    now.Add((a, b));
                    if (!s_Touching.Contains((a, b))) entered.Add((a, b));
                }
            s_Touching = now;
            // Only pairs that began touching this step are told, so OnTriggerStay2D and
            // OnTriggerExit2D are never sent here, unlike Unity, which sends both.
            foreach ((Collider2D a, Collider2D b) in entered)
            {
                Tell(a, b);
                Tell(b, a);
            }
        }
        static void Tell(Collider2D self, Collider2D other)
        {
            if (self.m_Destroyed || other.m_Destroyed) return;
            PlayerLoop.SendMessage(self.gameObject, "OnTriggerEnter2D", other);
            Rigidbody2D rb = self.attachedRigidbody;
            if (rb != null && rb.gameObject != self.gameObject) PlayerLoop.SendMessage(rb.gameObject, "OnTriggerEnter2D", other);
        }
        internal static void Remove(Collider2D c) => s_Touching.RemoveWhere(p => p.Item1 == (object)c || p.Item2 == (object)c);
        internal static void Clear() => s_Touching.Clear();

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit2D[] hits = RaycastAll(origin, direction, distance, layerMask);
            return hits.Length > 0 ? hits[0] : default;
        }

        /// <summary>Every collider the ray meets within distance, nearest first, with hit point and surface normal.</summary>
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            List<RaycastHit2D> hits = new List<RaycastHit2D>();
            Vector2 d = direction.normalized;
            foreach (Collider2D c in Colliders(layerMask))
            {
                Bounds b = c.bounds;
                float tmin = 0f, tmax = distance;
                Vector2 normal = -d;
                bool miss = false;
                for (int axis = 0; axis < 2 && !miss; axis++)
                {
                    float o = origin[axis], dir = d[axis], lo = b.min[axis], hi = b.max[axis];
                    if (Math.Abs(dir) < 1e-8f)
                    {
                        miss = o < lo || o > hi;
                        continue;
                    }
                    float t1 = (lo - o) / dir, t2 = (hi - o) / dir;
                    Vector2 n = Vector2.zero;
                    n[axis] = -Math.Sign(dir);
                    if (t1 > t2) (t1, t2) = (t2, t1);
                    if (t1 > tmin) { tmin = t1; normal = n; }
                    tmax = Math.Min(tmax, t2);
                    miss = tmin > tmax;
                }
                if (miss) continue;
                hits.Add(new RaycastHit2D
                {
                    collider = c, point = origin + d * tmin, normal = normal, distance = tmin
                });
            }
            hits.Sort((x, y) => x.distance.CompareTo(y.distance));
            return hits.ToArray();
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
        {
            List<Collider2D> list = new List<Collider2D>();
            foreach (Collider2D c in Colliders(layerMask))
                if ((c.ClosestPoint(point) - point).sqrMagnitude <= radius * radius) list.Add(c);
            return list.ToArray();
        }

        /// <summary>Colliders whose box overlaps the box of size around point (angle ignored).</summary>
        public static Collider2D[] OverlapBoxAll(Vector2 point, Vector2 size, float angle, int layerMask = DefaultRaycastLayers)
        {
            Bounds box = new Bounds(point, size);
            List<Collider2D> list = new List<Collider2D>();
            foreach (Collider2D c in Colliders(layerMask))
                if (c.bounds.Intersects(box)) list.Add(c);
            return list.ToArray();
        }
    }
}
