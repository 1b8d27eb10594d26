// Stand-in for Unity's object life cycle: Awake/OnEnable/OnDisable/OnDestroy, the Start queue, Destroy at the end of the frame.
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class Lifecycle
    {
        // Scripts that were enabled on an active object and have not run Start yet.
        internal static readonly List<MonoBehaviour> s_pendingStart = new List<MonoBehaviour>();
        // Objects Destroy was called on this frame.
        internal static readonly List<Object> s_pendingDestroy = new List<Object>();

        // A component now on an active object: Awake once, then OnEnable when enabled.
        internal static void AwakeAndEnable(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb == null) return;
            if (!mb.m_awoken)
            {
                mb.m_awoken = true;
                Messages.Send(mb, "Awake");
            }
            Enable(mb);
        }

        static void Enable(MonoBehaviour mb)
        {
            if (mb.m_destroyed || mb.m_onEnableCalled || !mb.m_enabled || !mb.m_gameObject.activeInHierarchy) return;
            mb.m_onEnableCalled = true;
            if (!mb.m_started && !mb.m_startQueued)
            {
                mb.m_startQueued = true;
                s_pendingStart.Add(mb);
            }
            Messages.Send(mb, "OnEnable");
        }

        static void Disable(MonoBehaviour mb)
        {
            if (!mb.m_onEnableCalled) return;
            mb.m_onEnableCalled = false;
            Messages.Send(mb, "OnDisable");
        }

        internal static void EnabledChanged(Behaviour b)
        {
            MonoBehaviour mb = b as MonoBehaviour;
            if (mb == null || !mb.m_awoken || mb.m_gameObject == null || !mb.m_gameObject.activeInHierarchy) return;
            if (mb.m_enabled) Enable(mb);
            else Disable(mb);
        }

        // Called after activeSelf or the parent of go changed; before is its old activeInHierarchy.
        internal static void HierarchyActivityChanged(GameObject go, bool before)
        {
            bool after = go.activeInHierarchy;
            if (before == after) return;
            if (after) Activate(go);
            else Deactivate(go);
        }

        static void Activate(GameObject go)
        {
            if (!go.m_activeSelf || go.m_destroyed) return;
            foreach (Component c in go.m_components.ToArray())
                if (!c.m_destroyed && go.activeInHierarchy) AwakeAndEnable(c);
            foreach (Transform ch in go.m_transform.m_children.ToArray())
                if (go.activeInHierarchy) Activate(ch.m_gameObject);
        }

        static void Deactivate(GameObject go)
        {
            foreach (Component c in go.m_components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null || mb.m_destroyed) continue;
                Coroutines.StopAll(mb);
                Disable(mb);
            }
            foreach (Transform ch in go.m_transform.m_children.ToArray())
                if (ch.m_gameObject.m_activeSelf) Deactivate(ch.m_gameObject);
        }

        // ---- Start ----

        // Runs Start on the queued scripts that are still active and enabled (the runtime calls it before Update).
        internal static void RunPendingStarts()
        {
            while (s_pendingStart.Count > 0)
            {
                MonoBehaviour[] batch = s_pendingStart.ToArray();
                s_pendingStart.Clear();
                foreach (MonoBehaviour mb in batch)
                {
                    mb.m_startQueued = false;
                    if (mb.m_destroyed || mb.m_started) continue;
                    if (!mb.isActiveAndEnabled) continue;
                    mb.m_started = true;
                    Messages.Send(mb, "Start");
                }
            }
        }

        // ---- Destroy ----

        internal static void MarkForDestroy(Object obj)
        {
            if (!s_pendingDestroy.Contains(obj)) s_pendingDestroy.Add(obj);
        }

        // End of frame: the objects Destroy was called on go now (and what their OnDestroy destroys).
        internal static void FlushDestroyed()
        {
            while (s_pendingDestroy.Count > 0)
            {
                Object[] batch = s_pendingDestroy.ToArray();
                s_pendingDestroy.Clear();
                foreach (Object obj in batch) DestroyNow(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_destroyed) return;
            GameObject go = obj as GameObject;
            Component c = obj as Component;
            if (go != null)
            {
                DestroyObjects(new List<GameObject> { go });
                Transform p = go.m_transform.m_parent;
                if (p != null) p.m_children.Remove(go.m_transform);
            }
            else if (c != null)
            {
                if (c is Transform)
                {
                    Debug.LogError("Destroying the transform component is not allowed; destroy the GameObject instead.");
                    return;
                }
                DestroyComponent(c);
                if (c.m_gameObject != null) c.m_gameObject.m_components.Remove(c);
            }
            else obj.m_destroyed = true;
        }

        // Destroys whole hierarchies as Unity does: first every script is disabled (OnDisable), then every script
        // gets OnDestroy (parent before child, components in order), and only then is anything marked destroyed, so
        // OnDestroy still sees its siblings and the rest of what goes with it. A scene unload passes all its roots.
        internal static void DestroyObjects(List<GameObject> roots)
        {
            foreach (GameObject go in roots)
                if (go.activeInHierarchy) Deactivate(go);
            List<GameObject> all = new List<GameObject>();
            foreach (GameObject go in roots) CollectTree(go, all);
            foreach (GameObject go in all)
                foreach (Component c in go.m_components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb == null || mb.m_destroyed) continue;
                    Coroutines.StopAll(mb);
                    if (mb.m_awoken) Messages.Send(mb, "OnDestroy");
                    Coroutines.StopAll(mb);
                }
            foreach (GameObject go in all)
            {
                foreach (Component c in go.m_components) c.m_destroyed = true;
                go.m_destroyed = true;
                GameObject.s_all.Remove(go);
            }
        }

        static void CollectTree(GameObject go, List<GameObject> all)
        {
            if (go.m_destroyed) return;
            all.Add(go);
            foreach (Transform ch in go.m_transform.m_children.ToArray()) CollectTree(ch.m_gameObject, all);
        }

        static void DestroyComponent(Component c)
        {
            if (c.m_destroyed) return;
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                Coroutines.StopAll(mb);
                Disable(mb);
                if (mb.m_awoken) Messages.Send(mb, "OnDestroy");
                Coroutines.StopAll(mb);
            }
            c.m_destroyed = true;
        }
    }
}
