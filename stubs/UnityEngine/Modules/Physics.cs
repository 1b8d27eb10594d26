// Stand-in for UnityEngine's physics: Collider, BoxCollider and Physics.Raycast against the colliders' world-space bounding boxes;
// trigger messages (OnTriggerEnter/Stay/Exit) after each fixed step for trigger colliders whose bounding boxes overlap another collider.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        // The local box the collider fills; its eight corners placed in the world give the bounds.
        internal virtual void GetLocalBox(out Vector3 center, out Vector3 size)
        {
            center = Vector3.zero;
            size = Vector3.zero;
        }

        internal void GetWorldBounds(out Vector3 min, out Vector3 max)
        {
            Vector3 center, size;
            GetLocalBox(out center, out size);
            min = max = transform.TransformPoint(center - size * 0.5f);
            for (int i = 1; i < 8; i++)
            {
                var corner = new Vector3((i & 1) != 0 ? 0.5f : -0.5f, (i & 2) != 0 ? 0.5f : -0.5f, (i & 4) != 0 ? 0.5f : -0.5f);
                var p = transform.TransformPoint(center + new Vector3(corner.x * size.x, corner.y * size.y, corner.z * size.z));
                min = new Vector3(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y), Mathf.Min(min.z, p.z));
                max = new Vector3(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y), Mathf.Max(max.z, p.z));
            }
        }
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;

        internal override void GetLocalBox(out Vector3 center, out Vector3 size)
        {
            center = this.center;
            size = this.size;
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            return Raycast(ray, out hitInfo, Mathf.Infinity, DefaultRaycastLayers);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            return Raycast(ray, out hitInfo, maxDistance, DefaultRaycastLayers);
        }

        // The nearest enabled collider on an active object in the layer mask whose bounds the ray enters within maxDistance.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            bool found = false;
            foreach (var go in GameObject.s_all)
            foreach (var c in go.GetComponents<Collider>())
            {
                if (!c.enabled || !go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0)
                    continue;
                Vector3 min, max;
                c.GetWorldBounds(out min, out max);
                float distance;
                if (!Enter(ray, min, max, out distance) || distance > maxDistance || (found && distance >= hitInfo.distance))
                    continue;
                hitInfo.distance = distance;
                hitInfo.point = ray.GetPoint(distance);
                hitInfo.collider = c;
                found = true;
            }
            return found;
        }

        // Trigger colliders and the colliders they overlapped at the last fixed step.
        static HashSet<KeyValuePair<Collider, Collider>> s_touching = new HashSet<KeyValuePair<Collider, Collider>>();

        // After each fixed step, as Unity's physics step: every enabled trigger collider on an active object whose
        // bounds overlap another enabled collider (not on the same object) gets OnTriggerEnter on the first step,
        // OnTriggerStay on the next ones and OnTriggerExit once they part; the other object gets the same with the
        // trigger. No Rigidbody is needed here. A pair that ends because one side was deactivated or destroyed sends
        // nothing, as in Unity.
        internal static void StepTriggers()
        {
            var colliders = new List<Collider>();
            bool anyTrigger = false;
            foreach (var go in GameObject.s_all)
            {
                if (go.m_destroyed || !go.activeInHierarchy) continue;
                foreach (var c in go.m_components)
                {
                    var col = c as Collider;
                    if (col == null || col.m_destroyed || !col.enabled) continue;
                    colliders.Add(col);
                    anyTrigger |= col.isTrigger;
                }
            }
            var touching = new HashSet<KeyValuePair<Collider, Collider>>();
            if (anyTrigger)
                foreach (var t in colliders)
                {
                    if (!t.isTrigger) continue;
                    Vector3 tmin, tmax;
                    t.GetWorldBounds(out tmin, out tmax);
                    foreach (var o in colliders)
                    {
                        if (o.m_gameObject == t.m_gameObject || touching.Contains(new KeyValuePair<Collider, Collider>(o, t))) continue;
                        Vector3 omin, omax;
                        o.GetWorldBounds(out omin, out omax);
                        if (tmin.x <= omax.x && omin.x <= tmax.x && tmin.y <= omax.y && omin.y <= tmax.y && tmin.z <= omax.z && omin.z <= tmax.z)
                            touching.Add(new KeyValuePair<Collider, Collider>(t, o));
                    }
                }
            var before = s_touching;
            s_touching = touching;
            foreach (var pair in touching)
                Send(pair, before.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter");
            foreach (var pair in before)
                if (!touching.Contains(pair) && Alive(pair.Key) && Alive(pair.Value))
                    Send(pair, "OnTriggerExit");
        }

        static bool Alive(Collider c)
        {
            return !c.m_destroyed && c.m_gameObject != null && !c.m_gameObject.m_destroyed && c.m_gameObject.activeInHierarchy;
        }

        static void Send(KeyValuePair<Collider, Collider> pair, string message)
        {
            if (Alive(pair.Key) && Alive(pair.Value)) Messages.SendToObject(pair.Key.m_gameObject, message, pair.Value);
            if (Alive(pair.Key) && Alive(pair.Value)) Messages.SendToObject(pair.Value.m_gameObject, message, pair.Key);
        }

        // Slab test: the distance at which the ray enters the box (0 when it starts inside).
        static bool Enter(Ray ray, Vector3 min, Vector3 max, out float distance)
        {
            float near = 0f, far = Mathf.Infinity;
            var o = ray.origin;
            var d = ray.direction;
            float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z }, mins = { min.x, min.y, min.z }, maxs = { max.x, max.y, max.z };
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(ds[i]) < 1e-8f)
                {
                    if (os[i] < mins[i] || os[i] > maxs[i])
                    {
                        distance = 0f;
                        return false;
                    }
                    continue;
                }
                float t1 = (mins[i] - os[i]) / ds[i], t2 = (maxs[i] - os[i]) / ds[i];
                near = Mathf.Max(near, Mathf.Min(t1, t2));
                far = Mathf.Min(far, Mathf.Max(t1, t2));
            }
            distance = near;
            return near <= far;
        }
    }
}
