// Stand-in for Unity's coroutines: YieldInstruction, Coroutine, WaitForSeconds, WaitForEndOfFrame, WaitForFixedUpdate, and their scheduler.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_owner;
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal object m_wait;
        internal int m_frame;
        internal float m_resumeTime;
        internal bool m_done;

        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    // When a waiting coroutine is resumed in the frame.
    internal enum CoroutinePhase
    {
        Update,
        FixedUpdate,
        EndOfFrame
    }

    internal static class Coroutines
    {
        internal static readonly List<Coroutine> s_running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!owner.m_gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine();
            co.m_owner = owner;
            co.m_stack.Push(routine);
            s_running.Add(co);
            Advance(co);
            return co;
        }

        // Runs the coroutine up to its next wait.
        static void Advance(Coroutine co)
        {
            while (!co.m_done)
            {
                IEnumerator top = co.m_stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(co);
                    return;
                }
                if (co.m_done) return;
                if (!more)
                {
                    co.m_stack.Pop();
                    if (co.m_stack.Count == 0) { Finish(co); return; }
                    continue;
                }
                object cur = top.Current;
                if (cur is IEnumerator)
                {
                    co.m_stack.Push((IEnumerator)cur);
                    continue;
                }
                Coroutine inner = cur as Coroutine;
                if (inner != null && inner.m_done) continue;
                co.m_wait = cur;
                co.m_frame = Time.frameCount;
                WaitForSeconds wfs = cur as WaitForSeconds;
                if (wfs != null) co.m_resumeTime = Time.time + wfs.m_Seconds;
                return;
            }
        }

        static void Finish(Coroutine co)
        {
            co.m_done = true;
            s_running.Remove(co);
        }

        static bool Ready(Coroutine co, CoroutinePhase phase)
        {
            object w = co.m_wait;
            if (w is WaitForFixedUpdate) return phase == CoroutinePhase.FixedUpdate;
            if (w is WaitForEndOfFrame) return phase == CoroutinePhase.EndOfFrame;
            if (phase != CoroutinePhase.Update) return false;
            if (w is WaitForSeconds) return Time.time >= co.m_resumeTime;
            Coroutine inner = w as Coroutine;
            if (inner != null) return inner.m_done;
            if (w != null)
            {
                // an asynchronous operation such as WWW: waits until isDone
                PropertyInfo isDone = w.GetType().GetProperty("isDone", BindingFlags.Public | BindingFlags.Instance);
                if (isDone != null && isDone.PropertyType == typeof(bool)) return (bool)isDone.GetValue(w, null);
            }
            return Time.frameCount > co.m_frame;
        }

        // Resumes the coroutines whose wait ends at this point of the frame (the runtime calls it).
        internal static void Run(CoroutinePhase phase)
        {
            foreach (Coroutine co in s_running.ToArray())
            {
                if (co.m_done) continue;
                if (co.m_owner.m_destroyed || !co.m_owner.m_gameObject.activeInHierarchy) { Finish(co); continue; }
                if (Ready(co, phase)) Advance(co);
            }
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine co in s_running.ToArray())
                if (ReferenceEquals(co.m_owner, owner)) Finish(co);
        }
    }
}
