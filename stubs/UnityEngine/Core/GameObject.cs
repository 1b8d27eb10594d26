// Stand-in for UnityEngine.GameObject: components, activation, tags, layers, Find, messages; registry of live objects.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        // Every GameObject not yet destroyed, in creation order (the runtime walks it each frame).
        internal static readonly List<GameObject> s_all = new List<GameObject>();

        internal readonly List<Component> m_components = new List<Component>();
        internal Transform m_transform;
        internal bool m_activeSelf = true;
        internal bool m_dontDestroyOnLoad;
        string m_tag = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, new Type[0]) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            s_all.Add(this);
            bool rect = Array.IndexOf(components, typeof(RectTransform)) >= 0;
            m_transform = rect ? new RectTransform() : new Transform();
            m_transform.m_gameObject = this;
            m_components.Add(m_transform);
            foreach (Type t in components)
                if (t != typeof(Transform) && t != typeof(RectTransform)) AddComponent(t);
        }

        public Transform transform { get { return m_transform; } }

        public GameObject gameObject { get { return this; } }

        public int layer { get; set; }

        public string tag
        {
            get { return m_tag; }
            set { m_tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
        }

        public bool CompareTag(string tag) { return m_tag == tag; }

        // ---- activation ----

        public bool activeSelf { get { return m_activeSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                if (m_destroyed) return false;
                for (Transform t = m_transform; t != null; t = t.m_parent)
                    if (!t.m_gameObject.m_activeSelf) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value || m_destroyed) return;
            bool before = activeInHierarchy;
            m_activeSelf = value;
            Lifecycle.HierarchyActivityChanged(this, before);
        }

        // ---- components ----

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(Transform)) return m_transform;
            if (componentType == typeof(RectTransform))
            {
                RectTransform rt = m_transform as RectTransform;
                return rt != null ? rt : ReplaceTransform();
            }
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.m_gameObject = this;
            if (c is MonoBehaviour) SerializedFields.FillDefaults(c);
            m_components.Add(c);
            if (activeInHierarchy) Lifecycle.AwakeAndEnable(c);
            return c;
        }

        RectTransform ReplaceTransform()
        {
            Transform old = m_transform;
            RectTransform rt = new RectTransform();
            rt.m_gameObject = this;
            rt.m_localPosition = old.m_localPosition;
            rt.m_localRotation = old.m_localRotation;
            rt.m_localScale = old.m_localScale;
            rt.m_parent = old.m_parent;
            rt.m_children.AddRange(old.m_children);
            foreach (Transform ch in rt.m_children) ch.m_parent = rt;
            if (old.m_parent != null) old.m_parent.m_children[old.m_parent.m_children.IndexOf(old)] = rt;
            m_components[m_components.IndexOf(old)] = rt;
            m_transform = rt;
            old.m_destroyed = true;
            return rt;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_components)
                if (!c.m_destroyed && c is T) return (T)(object)c;
            return default(T);
        }

        public Component GetComponent(string type)
        {
            foreach (Component c in m_components)
                if (!c.m_destroyed && c.GetType().Name == type) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            foreach (Component c in m_components)
                if (!c.m_destroyed && c is T) list.Add((T)(object)c);
            return list.ToArray();
        }

        // Depth first from this object, active objects only.
        void CollectInChildren<T>(List<T> list, bool firstOnly)
        {
            if (!activeInHierarchy) return;
            foreach (Component c in m_components)
                if (!c.m_destroyed && c is T)
                {
                    list.Add((T)(object)c);
                    if (firstOnly) return;
                }
            foreach (Transform ch in m_transform.m_children.ToArray())
            {
                ch.m_gameObject.CollectInChildren(list, firstOnly);
                if (firstOnly && list.Count > 0) return;
            }
        }

        public T GetComponentInChildren<T>()
        {
            List<T> list = new List<T>();
            CollectInChildren(list, true);
            return list.Count > 0 ? list[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            List<T> list = new List<T>();
            CollectInChildren(list, false);
            return list.ToArray();
        }

        // ---- messages ----

        public void SendMessage(string methodName) { SendMessage(methodName, null); }

        public void SendMessage(string methodName, object value)
        {
            if (!Messages.SendToObject(this, methodName, value))
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        // ---- find ----

        // By name, or by path ("a/b", "/root/b"); active objects only.
        public static GameObject Find(string name)
        {
            string path = name.TrimStart('/');
            foreach (GameObject go in s_all.ToArray())
            {
                if (!go.activeInHierarchy) continue;
                string p = go.m_transform.GetPath();
                if (p == path || (!name.StartsWith("/") && p.EndsWith("/" + path))) return go;
            }
            return null;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            List<GameObject> list = new List<GameObject>();
            foreach (GameObject go in s_all.ToArray())
                if (go.m_tag == tag && go.activeInHierarchy) list.Add(go);
            return list.ToArray();
        }
    }
}
