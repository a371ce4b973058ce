// A plain stand-in for part of the Unity engine (2D colliders and queries, no simulation), not the engine.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic, Kinematic, Static }

    public sealed class Rigidbody2D : Component
    {
        internal Vector2 force;

        public RigidbodyType2D bodyType { get; set; }
        public bool freezeRotation { get; set; }
        public float rotation { get; set; }

        /// <summary>
        /// The force is only summed and never moves anything, unlike Unity, which applies it in the
        /// physics step.
        /// </summary>
        public void AddForce(Vector2 f) => force += f;
        public void MoveRotation(float angle) => rotation = angle;
    }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }

        public Rigidbody2D attachedRigidbody
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                {
                    var body = t.GetComponent<Rigidbody2D>();
                    if (body) return body;
                }
                return null;
            }
        }

        [NonSerialized] internal int id;
        internal abstract float halfWidth { get; }
        internal Vector2 center => (Vector2)transform.position + offset;
        internal bool live => Alive(this) && enabled && gameObject.activeInHierarchy;
    }

    public sealed class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;
        internal override float halfWidth => Math.Abs(radius);
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
        internal override float halfWidth => Math.Abs(size.x) / 2;
    }

    public class Collision2D
    {
        public GameObject gameObject { get; internal set; }
        public Collider2D collider { get; internal set; }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public static implicit operator bool(RaycastHit2D hit) => hit.collider;
    }

    public static class Physics2D
    {
        /// <summary>
        /// The default mask of -1 takes every layer, where Unity's default leaves out the Ignore
        /// Raycast layer.
        /// </summary>
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = -1) =>
            Colliders(layerMask).Where(c => Overlap(c, point, radius)).ToArray();

        // A point query: the collider that holds origin (the nearest centre if several).
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = -1) =>
            new RaycastHit2D
            {
                collider = Colliders(layerMask).Where(c => Overlap(c, origin, 0))
                    .OrderBy(c => Vector2.Distance(c.center, origin)).FirstOrDefault()
            };

        internal static IEnumerable<Collider2D> Colliders(int layerMask) =>
            Engine.colliders.Where(c => (layerMask & (1 << c.gameObject.layer)) != 0 && c.live);

        // Does the collider overlap the circle (point, radius)? A point on the edge counts as inside.
        internal static bool Overlap(Collider2D c, Vector2 p, float r)
        {
            var d = p - c.center;
            if (c is CircleCollider2D circle) return d.magnitude <= circle.radius + r;
            // Sizes, radii and offsets are used as set, with no transform scale or rotation,
            // unlike Unity, which scales and rotates colliders with their transform.
            var half = ((BoxCollider2D)c).size * 0.5f;
            float dx = Math.Max(Math.Abs(d.x) - half.x, 0), dy = Math.Max(Math.Abs(d.y) - half.y, 0);
            return dx * dx + dy * dy <= r * r;
        }

        // Do two colliders (with these centres) overlap? Touching does not count.
        internal static bool Overlap(Collider2D a, Vector2 ca, Collider2D b, Vector2 cb)
        {
            if (a is BoxCollider2D ba && b is BoxCollider2D bb)
            {
                var d = ca - cb;
                return Math.Abs(d.x) < (ba.size.x + bb.size.x) / 2 && Math.Abs(d.y) < (ba.size.y + bb.size.y) / 2;
            }
            if (a is BoxCollider2D) (a, ca, b, cb) = (b, cb, a, ca);
            var r = ((CircleCollider2D)a).radius;
            if (b is CircleCollider2D circle) return Vector2.Distance(ca, cb) < r + circle.radius;
            var half = ((BoxCollider2D)b).size * 0.5f;
            var p = ca - cb;
            float dx = Math.Max(Math.Abs(p.x) - half.x, 0), dy = Math.Max(Math.Abs(p.y) - half.y, 0);
            return dx * dx + dy * dy < r * r || (dx == 0 && dy == 0);
        }
    }
}
