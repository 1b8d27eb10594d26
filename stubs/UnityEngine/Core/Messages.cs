// Stand-in for Unity's message dispatch: script methods found by name (private ones too), exceptions logged per call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static readonly Dictionary<Type, Dictionary<string, List<MethodInfo>>> s_cache =
            new Dictionary<Type, Dictionary<string, List<MethodInfo>>>();

        // All methods of that name on the type and its bases, most derived first.
        static List<MethodInfo> Lookup(Type type, string name)
        {
            Dictionary<string, List<MethodInfo>> byName;
            if (!s_cache.TryGetValue(type, out byName))
                s_cache[type] = byName = new Dictionary<string, List<MethodInfo>>();
            List<MethodInfo> found;
            if (!byName.TryGetValue(name, out found))
            {
                found = new List<MethodInfo>();
                for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
                    foreach (MethodInfo m in t.GetMethods(Flags))
                        if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1) found.Add(m);
                byName[name] = found;
            }
            return found;
        }

        static MethodInfo Pick(List<MethodInfo> methods, object value)
        {
            MethodInfo zero = null, one = null;
            foreach (MethodInfo m in methods)
            {
                ParameterInfo[] ps = m.GetParameters();
                if (ps.Length == 0) { if (zero == null) zero = m; }
                else if (one == null && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value)))
                    one = m;
            }
            return value != null ? one ?? zero : zero ?? one;
        }

        // An exception in the call is logged and the caller goes on.
        static object Invoke(Component c, MethodInfo m, object value)
        {
            try
            {
                return m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { value });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            return null;
        }

        // An engine message (Awake, Start, Update, ...); an IEnumerator result runs as a coroutine.
        internal static void Send(MonoBehaviour mb, string name)
        {
            List<MethodInfo> methods = Lookup(mb.GetType(), name);
            if (methods.Count == 0) return;
            MethodInfo m = Pick(methods, null);
            if (m == null || m.GetParameters().Length != 0) return;
            IEnumerator routine = Invoke(mb, m, null) as IEnumerator;
            if (routine != null && !mb.m_destroyed) mb.StartCoroutine(routine);
        }

        // SendMessage: every script of an active object that has the method receives it.
        internal static bool SendToObject(GameObject go, string name, object value)
        {
            if (!go.activeInHierarchy) return false;
            bool received = false;
            foreach (Component c in go.m_components.ToArray())
            {
                if (c.m_destroyed || !(c is MonoBehaviour)) continue;
                MethodInfo m = Pick(Lookup(c.GetType(), name), value);
                if (m == null) continue;
                received = true;
                Invoke(c, m, value);
            }
            return received;
        }
    }
}
