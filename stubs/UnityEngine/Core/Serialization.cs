// Stand-in for Unity's serialization of script fields: which fields are serialized, their non-null defaults, and Instantiate's copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace UnityEngine
{
    internal static class SerializedFields
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        /// <summary>
        /// Inline classes nest at most seven levels here before a field stays null or is shared,
        /// while Unity's own serializer stops at ten.
        /// </summary>
        const int MaxDepth = 7;

        // Public or [SerializeField], not static, readonly, const or [NonSerialized].
        internal static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) return false;
            return f.IsPublic || f.IsDefined(typeof(SerializeField), false);
        }

        // A plain class Unity serializes inline ([Serializable], ours, not an Object): never null.
        static bool IsInlineClass(Type t)
        {
            return t.IsClass && !t.IsAbstract && !t.IsGenericType && t.IsSerializable
                && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
                && t.Assembly != typeof(object).Assembly && (t.Namespace == null || !t.Namespace.StartsWith("System"))
                && t.GetConstructor(Type.EmptyTypes) != null;
        }

        static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

        static IEnumerable<FieldInfo> ScriptFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Flags))
                    if (IsSerialized(f)) yield return f;
        }

        // Serialized strings, lists, arrays and inline classes that are null become empty.
        internal static void FillDefaults(object target) { FillDefaults(target, 0); }

        static void FillDefaults(object target, int depth)
        {
            foreach (FieldInfo f in ScriptFields(target.GetType()))
            {
                if (f.GetValue(target) != null) continue;
                object value = EmptyValue(f.FieldType, depth);
                if (value != null) f.SetValue(target, value);
            }
        }

        static object EmptyValue(Type t, int depth)
        {
            if (t == typeof(string)) return "";
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (IsList(t)) return Activator.CreateInstance(t);
            if (depth < MaxDepth && IsInlineClass(t))
            {
                object o = Activator.CreateInstance(t);
                FillDefaults(o, depth + 1);
                return o;
            }
            return null;
        }

        // ---- copying for Instantiate ----

        // Copies src's state into dst: a script's serialized fields, or every field of an engine component.
        internal static void CopyComponent(Component src, Component dst, Dictionary<Object, Object> map)
        {
            for (Type t = src.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour)
                && t != typeof(Component) && t != typeof(Transform); t = t.BaseType)
            {
                bool engine = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(Flags))
                {
                    if (f.IsLiteral || f.IsNotSerialized) continue;
                    if (!engine && !IsSerialized(f)) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
                }
            }
            if (dst is MonoBehaviour) FillDefaults(dst);
        }

        static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null) return null;
            Object o = value as Object;
            if (o != null || value is Object)
            {
                Object mapped;
                return map.TryGetValue((Object)value, out mapped) ? mapped : value;
            }
            Type t = value.GetType();
            if (value is Delegate) return CopyDelegate((Delegate)value, map);
            if (t.IsValueType || t == typeof(string)) return value;
            if (t.IsArray)
            {
                Array a = (Array)value;
                Array copy = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map, depth), i);
                return copy;
            }
            if (IsList(t))
            {
                IList list = (IList)value;
                IList copy = (IList)Activator.CreateInstance(t);
                foreach (object item in list) copy.Add(CopyValue(item, map, depth));
                return copy;
            }
            if (depth < MaxDepth && t.IsSerializable && !t.IsGenericType && t.Assembly != typeof(object).Assembly
                && (t.Namespace == null || !t.Namespace.StartsWith("System")))
            {
                object copy = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(t, true) : FormatterServices.GetUninitializedObject(t);
                bool engine = t.Assembly == typeof(Object).Assembly;
                for (Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
                    foreach (FieldInfo f in bt.GetFields(Flags))
                    {
                        if (f.IsLiteral || f.IsNotSerialized) continue;
                        if (!engine && !IsSerialized(f)) continue;
                        f.SetValue(copy, CopyValue(f.GetValue(value), map, depth + 1));
                    }
                return copy;
            }
            // Anything else, such as a Dictionary in a public field, reaches the clone as the same
            // object here, while Unity's Instantiate does not serialize such a field, so its clone
            // keeps what the class's own initializers give.
            return value;
        }

        // An event's listeners (UnityEvent calls, onValidateInput): a call on an object inside the clone calls the copy.
        static Delegate CopyDelegate(Delegate d, Dictionary<Object, Object> map)
        {
            Delegate copy = null;
            foreach (Delegate call in d.GetInvocationList())
            {
                Object target = call.Target as Object;
                Object mapped;
                if ((object)target != null && map.TryGetValue(target, out mapped))
                    copy = Delegate.Combine(copy, Delegate.CreateDelegate(call.GetType(), mapped, call.Method));
                else
                    copy = Delegate.Combine(copy, call);
            }
            return copy;
        }
    }

    internal sealed class ReferenceComparer : IEqualityComparer<Object>
    {
        public bool Equals(Object a, Object b) { return ReferenceEquals(a, b); }
        public int GetHashCode(Object o) { return RuntimeHelpers.GetHashCode(o); }
    }

    // Instantiate: clones a GameObject hierarchy with its components, remapping references inside the clone.
    internal static class ObjectCloner
    {
        internal static Object Clone(Object original, bool placed, Vector3 position, Quaternion rotation)
        {
            if ((object)original == null || original.m_destroyed)
                throw new ArgumentException("The Object you want to instantiate is null.");
            Component comp = original as Component;
            GameObject go = comp != null ? comp.m_gameObject : original as GameObject;
            if (go == null)
            {
                Object copy = original.CloneAsset();
                copy.name = original.name + "(Clone)";
                return copy;
            }

            Dictionary<Object, Object> map = new Dictionary<Object, Object>(new ReferenceComparer());
            List<Component> sources = new List<Component>();
            GameObject root = CloneTree(go, map, sources);
            root.name = go.name + "(Clone)";
            foreach (Component src in sources) SerializedFields.CopyComponent(src, (Component)map[src], map);

            // at the given place, or where the original is in the world
            Transform rt = root.m_transform;
            rt.m_localPosition = placed ? position : go.m_transform.position;
            rt.m_localRotation = placed ? rotation : go.m_transform.rotation;
            rt.m_localScale = go.m_transform.lossyScale;

            root.m_activeSelf = go.m_activeSelf;
            if (root.activeInHierarchy) Lifecycle.HierarchyActivityChanged(root, false);
            return comp != null ? map[comp] : root;
        }

        // Builds the copy inactive at its root, so that nothing wakes before all fields are set.
        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, List<Component> sources)
        {
            GameObject dst = src.m_transform is RectTransform ? new GameObject(src.name, typeof(RectTransform)) : new GameObject(src.name);
            dst.m_activeSelf = map.Count == 0 ? false : src.m_activeSelf;
            dst.tag = src.tag;
            dst.layer = src.layer;
            dst.hideFlags = src.hideFlags;
            Transform st = src.m_transform, dt = dst.m_transform;
            dt.m_localPosition = st.m_localPosition;
            dt.m_localRotation = st.m_localRotation;
            dt.m_localScale = st.m_localScale;
            map[src] = dst;
            map[st] = dt;
            if (st is RectTransform) sources.Add(st);
            foreach (Component c in src.m_components)
            {
                if (c is Transform || c.m_destroyed) continue;
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.m_gameObject = dst;
                copy.hideFlags = c.hideFlags;
                Behaviour b = c as Behaviour;
                if (b != null) ((Behaviour)copy).m_enabled = b.m_enabled;
                dst.m_components.Add(copy);
                map[c] = copy;
                sources.Add(c);
            }
            foreach (Transform ch in st.m_children)
            {
                Transform child = CloneTree(ch.m_gameObject, map, sources).m_transform;
                child.m_parent = dt;
                dt.m_children.Add(child);
            }
            return dst;
        }
    }
}
