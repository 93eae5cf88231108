// Stand-in for the engine's 2D physics: bodies fall under gravity and are pushed out of solid
// colliders one axis at a time; colliders are taken as world boxes. Contacts and trigger overlaps
// send OnCollisionEnter2D / OnTriggerEnter2D once to both sides.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Flags]
    public enum RigidbodyConstraints2D { None = 0, FreezePositionX = 1, FreezePositionY = 2, FreezeRotation = 4 }

    public class PhysicsMaterial2D : Object { }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask m) { return m.value; }
        public static implicit operator LayerMask(int v) { LayerMask m = new LayerMask(); m.value = v; return m; }
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float gravityScale = 1;
        public float angularVelocity;
        public RigidbodyConstraints2D constraints;
    }

    public struct ContactPoint2D
    {
        public Vector2 point;
        public Collider2D collider;
        public Collider2D otherCollider;
    }

    public class Collision2D
    {
        public GameObject gameObject;
        public Collider2D collider;
        public ContactPoint2D[] contacts;
    }

    public abstract class Collider2D : Behaviour
    {
        public Vector2 offset;
        public bool isTrigger;
        /// <summary>
        /// Friction and bounciness have no effect in this stub, since the material is never read;
        /// in Unity a PhysicsMaterial2D sets both, while here a body that hits something just stops
        /// on that axis.
        /// </summary>
        public PhysicsMaterial2D sharedMaterial;

        internal bool Solid { get { return !isTrigger && Active; } }
        internal bool Active { get { return !destroyed && enabled && gameObject.activeInHierarchy; } }

        internal Rigidbody2D Body()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                Rigidbody2D b = t.GetComponent<Rigidbody2D>();
                if (b != null) return b;
            }
            return null;
        }

        public Bounds bounds
        {
            get
            {
                Vector2 min, max;
                Box(out min, out max);
                Bounds b = new Bounds();
                b.center = (min + max) / 2;
                b.size = max - min;
                return b;
            }
        }

        /// <summary>
        /// Tests the world box, so for a circle or a rotated shape a point just outside the outline
        /// can count as inside, whereas Unity tests the collider's true shape.
        /// </summary>
        public bool OverlapPoint(Vector2 point)
        {
            Vector2 min, max;
            Box(out min, out max);
            return point.x >= min.x && point.x <= max.x && point.y >= min.y && point.y <= max.y;
        }

        /// <summary>The collider's world box: min and max corners.</summary>
        internal abstract void Box(out Vector2 min, out Vector2 max);

        protected void BoxOf(Vector2[] localPoints, out Vector2 min, out Vector2 max)
        {
            min = new Vector2(float.MaxValue, float.MaxValue);
            max = new Vector2(float.MinValue, float.MinValue);
            foreach (Vector2 p in localPoints)
            {
                Vector3 w = transform.TransformPoint(new Vector3(p.x + offset.x, p.y + offset.y, 0));
                min = new Vector2(Math.Min(min.x, w.x), Math.Min(min.y, w.y));
                max = new Vector2(Math.Max(max.x, w.x), Math.Max(max.y, w.y));
            }
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);

        internal override void Box(out Vector2 min, out Vector2 max)
        {
            float hx = size.x / 2, hy = size.y / 2;
            BoxOf(new Vector2[] { new Vector2(-hx, -hy), new Vector2(hx, -hy), new Vector2(hx, hy), new Vector2(-hx, hy) }, out min, out max);
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal override void Box(out Vector2 min, out Vector2 max)
        {
            Vector3 c = transform.TransformPoint(new Vector3(offset.x, offset.y, 0));
            Vector3 s = transform.lossyScale;
            float r = radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y));
            min = new Vector2(c.x - r, c.y - r);
            max = new Vector2(c.x + r, c.y + r);
        }
    }

    public class PolygonCollider2D : Collider2D
    {
        public Vector2[] points = new Vector2[0];

        internal override void Box(out Vector2 min, out Vector2 max) { BoxOf(points, out min, out max); }
    }

    public static class Physics2D
    {
        public static Vector2 gravity = new Vector2(0, -9.81f);
        const float skin = 0.001f;
        /// <summary>Collider pairs touching or overlapping at the last step.</summary>
        internal static readonly HashSet<KeyValuePair<Collider2D, Collider2D>> contacts = new HashSet<KeyValuePair<Collider2D, Collider2D>>();

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask)
        {
            foreach (Collider2D c in EngineLoop.colliders)
            {
                // Triggers are skipped here, while Unity's OverlapCircle also returns trigger
                // colliders whenever Physics2D.queriesHitTriggers is on, which is its default.
                if (!c.Solid || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                Vector2 min, max;
                c.Box(out min, out max);
                float dx = Math.Max(min.x - point.x, Math.Max(0, point.x - max.x));
                float dy = Math.Max(min.y - point.y, Math.Max(0, point.y - max.y));
                if (dx * dx + dy * dy <= radius * radius) return c;
            }
            return null;
        }

        static bool Overlap(Vector2 amin, Vector2 amax, Vector2 bmin, Vector2 bmax, float margin)
        {
            return amin.x < bmax.x + margin && bmin.x < amax.x + margin && amin.y < bmax.y + margin && bmin.y < amax.y + margin;
        }

        internal static void Step(float dt)
        {
            HashSet<KeyValuePair<Collider2D, Collider2D>> now = new HashSet<KeyValuePair<Collider2D, Collider2D>>();
            List<KeyValuePair<Collider2D, Collider2D>> entered = new List<KeyValuePair<Collider2D, Collider2D>>();
            List<Collider2D> all = EngineLoop.colliders.FindAll(c => c.Active);
            foreach (Rigidbody2D body in EngineLoop.bodies.ToArray())
            {
                if (body.destroyed || !body.gameObject.activeInHierarchy) continue;
                List<Collider2D> own = all.FindAll(c => c.Body() == body);
                List<Collider2D> others = all.FindAll(c => c.Body() != body);
                body.velocity += gravity * body.gravityScale * dt;
                // The body turns at angularVelocity degrees per second as in Unity, but collisions
                // never change that speed here, where in Unity contacts can set a body spinning.
                if ((body.constraints & RigidbodyConstraints2D.FreezeRotation) == 0 && body.angularVelocity != 0)
                    body.transform.Rotate(new Vector3(0, 0, body.angularVelocity * dt));
                if ((body.constraints & RigidbodyConstraints2D.FreezePositionX) != 0) body.velocity.x = 0;
                if ((body.constraints & RigidbodyConstraints2D.FreezePositionY) != 0) body.velocity.y = 0;
                MoveAxis(body, own, others, 0, body.velocity.x * dt, now);
                MoveAxis(body, own, others, 1, body.velocity.y * dt, now);
                foreach (Collider2D a in own)
                {
                    Vector2 amin, amax;
                    a.Box(out amin, out amax);
                    foreach (Collider2D b in others)
                    {
                        if (!a.isTrigger && !b.isTrigger) continue;
                        Vector2 bmin, bmax;
                        b.Box(out bmin, out bmax);
                        if (Overlap(amin, amax, bmin, bmax, 0)) now.Add(new KeyValuePair<Collider2D, Collider2D>(a, b));
                    }
                }
            }
            // Only pairs new since the last step are reported; OnCollisionStay2D,
            // OnCollisionExit2D, OnTriggerStay2D and OnTriggerExit2D, which Unity sends, never
            // come from this stub.
            foreach (var pair in now) if (!contacts.Contains(pair)) entered.Add(pair);
            contacts.Clear();
            contacts.UnionWith(now);
            foreach (var pair in entered) Notify(pair.Key, pair.Value);
        }

        static void MoveAxis(Rigidbody2D body, List<Collider2D> own, List<Collider2D> others, int axis, float delta, HashSet<KeyValuePair<Collider2D, Collider2D>> now)
        {
            Transform t = body.transform;
            t.position = t.position + (axis == 0 ? new Vector3(delta, 0, 0) : new Vector3(0, delta, 0));
            float push = 0;
            foreach (Collider2D a in own)
            {
                if (a.isTrigger) continue;
                Vector2 amin, amax;
                a.Box(out amin, out amax);
                foreach (Collider2D b in others)
                {
                    if (b.isTrigger) continue;
                    Vector2 bmin, bmax;
                    b.Box(out bmin, out bmax);
                    if (!Overlap(amin, amax, bmin, bmax, skin)) continue;
                    float amin1 = axis == 0 ? amin.x : amin.y, amax1 = axis == 0 ? amax.x : amax.y;
                    float bmin1 = axis == 0 ? bmin.x : bmin.y, bmax1 = axis == 0 ? bmax.x : bmax.y;
                    float up = bmax1 - amin1, down = bmin1 - amax1;
                    // A body moving on this axis is pushed back against its motion; a still one
                    // leaves by the shorter way. A touch on the other axis is a contact only.
                    bool crossing = Overlap(amin, amax, bmin, bmax, -skin);
                    float p = 0;
                    if (crossing)
                    {
                        float otherAxis = axis == 0 ? Math.Min(amax.y - bmin.y, bmax.y - amin.y) : Math.Min(amax.x - bmin.x, bmax.x - amin.x);
                        float thisAxis = Math.Min(up, -down);
                        if (otherAxis < thisAxis && delta == 0) continue;
                        p = delta > 0 ? down : (delta < 0 ? up : (up < -down ? up : down));
                        if (Math.Abs(p) > Math.Abs(delta) + skin && delta != 0 && otherAxis < thisAxis) continue;
                    }
                    else if (axis == 0 ? !(amax.y > bmin.y && amin.y < bmax.y) : !(amax.x > bmin.x && amin.x < bmax.x)) continue;
                    now.Add(new KeyValuePair<Collider2D, Collider2D>(a, b));
                    if (Math.Abs(p) > Math.Abs(push)) push = p;
                }
            }
            if (push != 0)
            {
                t.position = t.position + (axis == 0 ? new Vector3(push, 0, 0) : new Vector3(0, push, 0));
                if (axis == 0) body.velocity.x = 0; else body.velocity.y = 0;
            }
        }

        static void Notify(Collider2D a, Collider2D b)
        {
            if (a.isTrigger || b.isTrigger)
            {
                SendTo(a, "OnTriggerEnter2D", b);
                SendTo(b, "OnTriggerEnter2D", a);
                return;
            }
            Vector2 amin, amax, bmin, bmax;
            a.Box(out amin, out amax);
            b.Box(out bmin, out bmax);
            Vector2 point = new Vector2((Math.Max(amin.x, bmin.x) + Math.Min(amax.x, bmax.x)) / 2, (Math.Max(amin.y, bmin.y) + Math.Min(amax.y, bmax.y)) / 2);
            SendTo(a, "OnCollisionEnter2D", Collision(b, a, point));
            SendTo(b, "OnCollisionEnter2D", Collision(a, b, point));
        }

        static Collision2D Collision(Collider2D other, Collider2D receiver, Vector2 point)
        {
            Collision2D c = new Collision2D();
            Rigidbody2D body = other.Body();
            c.gameObject = body != null ? body.gameObject : other.gameObject;
            c.collider = other;
            ContactPoint2D contact = new ContactPoint2D();
            contact.point = point;
            contact.collider = other;
            contact.otherCollider = receiver;
            c.contacts = new ContactPoint2D[] { contact };
            return c;
        }

        static void SendTo(Collider2D receiver, string message, object arg)
        {
            if (receiver.destroyed) return;
            Rigidbody2D body = receiver.Body();
            GameObject target = body != null ? body.gameObject : receiver.gameObject;
            target.SendMessage(message, arg);
            if (target != receiver.gameObject) receiver.gameObject.SendMessage(message, arg);
        }
    }
}
