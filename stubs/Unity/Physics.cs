// Stands in for Unity: a plain stand-in of the engine, not the engine. Layers, colliders and a plain
// physics pass: no bodies move. Once a frame, two enabled colliders on active objects whose world
// bounds have just begun to overlap send OnTriggerEnter (when either is a trigger) or
// OnCollisionEnter to the scripts on each collider's object. Colliders on one object, or on one
// Rigidbody, are never paired. Raycasts meet boxes by their bounds and mesh colliders by their
// triangles (front faces).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct LayerMask
    {
        internal static readonly string[] s_Names = new[] { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" }.Concat(new string[26]).ToArray();

        public int value { get; private set; }
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
        public static int NameToLayer(string layerName) => Array.IndexOf(s_Names, layerName);

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string name in layerNames)
            {
                // An unknown name gives -1 from NameToLayer. C# keeps only the low five bits of a
                // shift count, so 1 << -1 sets bit 31 here. Unity's GetMask skips names it does
                // not know.
                mask |= 1 << NameToLayer(name);
            }
            return mask;
        }
    }

    public class Collider : Component
    {
        [field: SerializeField]
        public bool enabled { get; set; } = true;
        [field: SerializeField]
        public bool isTrigger { get; set; }

        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        // A ray that starts inside a box does not meet it.
        internal virtual bool Cast(Ray ray, out float distance, out int triangle)
        {
            triangle = -1;
            // For a BoxCollider this tests the axis-aligned world bounds, so a rotated box is met
            // anywhere inside its enclosing box. Unity tests the rotated box itself.
            return bounds.IntersectRay(ray, out distance) && distance > 0;
        }

        internal static Bounds WorldBounds(Transform t, Bounds local)
        {
            Vector3 c = local.center, e = local.extents;
            var b = new Bounds(t.TransformPoint(c), Vector3.zero);
            for (int i = 0; i < 8; i++)
            {
                b.Encapsulate(t.TransformPoint(c + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
            }
            return b;
        }
    }

    public class BoxCollider : Collider
    {
        [field: SerializeField]
        public Vector3 center { get; set; }
        [field: SerializeField]
        public Vector3 size { get; set; } = Vector3.one;
        public override Bounds bounds => WorldBounds(transform, new Bounds(center, size));
    }

    public class MeshCollider : Collider
    {
        [field: SerializeField]
        public Mesh sharedMesh { get; set; }
        public override Bounds bounds => sharedMesh == null ? base.bounds : WorldBounds(transform, sharedMesh.bounds);

        // Added to an object with a mesh, the collider takes it.
        internal override void OnAdded()
        {
            sharedMesh = GetComponent<MeshFilter>()?.sharedMesh;
        }

        // The nearest front face that the ray meets.
        internal override bool Cast(Ray ray, out float distance, out int triangle)
        {
            distance = float.PositiveInfinity;
            triangle = -1;
            if (sharedMesh == null || !bounds.IntersectRay(ray, out _))
            {
                return false;
            }
            Vector3[] v = sharedMesh.m_Vertices.Select(transform.TransformPoint).ToArray();
            int[] tris = sharedMesh.m_Triangles;
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                Vector3 a = v[tris[i]], e1 = v[tris[i + 1]] - a, e2 = v[tris[i + 2]] - a;
                Vector3 n = Vector3.Cross(e1, e2);
                if (Vector3.Dot(n, ray.direction) >= 0)
                {
                    continue;
                }
                Vector3 p = Vector3.Cross(ray.direction, e2);
                float det = Vector3.Dot(e1, p);
                Vector3 s = ray.origin - a;
                float u = Vector3.Dot(s, p) / det;
                Vector3 q = Vector3.Cross(s, e1);
                float w = Vector3.Dot(ray.direction, q) / det, d = Vector3.Dot(e2, q) / det;
                if (u >= 0 && w >= 0 && u + w <= 1 && d > 0 && d < distance)
                {
                    (distance, triangle) = (d, i / 3);
                }
            }
            return triangle >= 0;
        }
    }

    public class Rigidbody : Component
    {
        /// <summary>
        /// Does nothing here; in Unity this pushes the body away from the explosion point.
        /// </summary>
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius)
        {
        }
    }

    public class Collision
    {
        internal Collision(GameObject gameObject)
        {
            this.gameObject = gameObject;
        }

        public GameObject gameObject { get; }
    }

    public struct RaycastHit
    {
        public int triangleIndex { get; internal set; }
        public Transform transform { get; internal set; }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        static HashSet<(int, int)> s_Overlaps = new HashSet<(int, int)>();

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default;
            float nearest = maxDistance;
            bool found = false;
            foreach (Collider c in Colliders())
            {
                if ((layerMask & (1 << c.gameObject.layer)) != 0 && c.Cast(ray, out float d, out int triangle) && (found ? d < nearest : d <= nearest))
                {
                    (found, nearest) = (true, d);
                    hitInfo = new RaycastHit { triangleIndex = triangle, transform = c.transform };
                }
            }
            return found;
        }

        static IEnumerable<Collider> Colliders()
        {
            foreach (GameObject go in Engine.s_Objects.ToArray())
            {
                if (!go.m_Destroyed && go.activeInHierarchy)
                {
                    foreach (Component c in go.m_Components)
                    {
                        if (c is Collider col && col.enabled)
                        {
                            yield return col;
                        }
                    }
                }
            }
        }

        internal static void Reset() => s_Overlaps.Clear();

        /// <summary>
        /// Here neither collider needs a Rigidbody for messages to be sent, unlike Unity, which
        /// sends trigger and collision messages only when one of the two has a Rigidbody. Only
        /// enter messages are sent here, never Stay or Exit.
        /// </summary>
        internal static void Simulate()
        {
            var all = Colliders().Select(c => (c, c.bounds, c.attachedRigidbody)).ToArray();
            var now = new HashSet<(int, int)>();
            var enters = new List<(Collider, Collider)>();
            for (int i = 0; i < all.Length; i++)
            {
                for (int j = i + 1; j < all.Length; j++)
                {
                    (Collider a, Bounds ab, Rigidbody ar) = all[i];
                    (Collider b, Bounds bb, Rigidbody br) = all[j];
                    if (a.m_GameObject == b.m_GameObject || (ar != null && ar == br) || !ab.Intersects(bb))
                    {
                        continue;
                    }
                    var key = a.GetInstanceID() < b.GetInstanceID() ? (a.GetInstanceID(), b.GetInstanceID()) : (b.GetInstanceID(), a.GetInstanceID());
                    now.Add(key);
                    if (!s_Overlaps.Contains(key))
                    {
                        enters.Add((a, b));
                    }
                }
            }
            s_Overlaps = now;
            foreach ((Collider a, Collider b) in enters)
            {
                if (a == null || b == null)
                {
                    continue;
                }
                if (a.isTrigger || b.isTrigger)
                {
                    Engine.SendTo(a.gameObject, "OnTriggerEnter", b);
                    Engine.SendTo(b.gameObject, "OnTriggerEnter", a);
                }
                else
                {
                    Engine.SendTo(a.gameObject, "OnCollisionEnter", new Collision(b.gameObject));
                    Engine.SendTo(b.gameObject, "OnCollisionEnter", new Collision(a.gameObject));
                }
            }
        }
    }
}
