// Stand-in for UnityEngine's legacy animation: Animation, AnimationState, AnimationClip with transform curves, AnimationCurve, Keyframe.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    // Keys sorted by time, joined by Hermite segments; held at the first and last value outside them.
    public class AnimationCurve
    {
        public Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = (Keyframe[])keys.Clone();
            Array.Sort(this.keys, (a, b) => a.time.CompareTo(b.time));
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            float tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
        }

        public float Evaluate(float time)
        {
            if (keys.Length == 0)
                return 0f;
            if (time <= keys[0].time)
                return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
            {
                if (time > keys[i].time)
                    continue;
                Keyframe a = keys[i - 1], b = keys[i];
                float dt = b.time - a.time;
                float t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
                return (2 * t3 - 3 * t2 + 1) * a.value + (t3 - 2 * t2 + t) * dt * a.outTangent + (-2 * t3 + 3 * t2) * b.value + (t3 - t2) * dt * b.inTangent;
            }
            return keys[keys.Length - 1].value;
        }
    }

    // Curves on a transform, set with SetCurve(relativePath, typeof(Transform), "localPosition.x" / "localRotation.w", curve).
    public sealed class AnimationClip : Object
    {
        internal class Binding
        {
            public string path;
            public string property;
            public AnimationCurve curve;
        }

        internal readonly List<Binding> bindings = new List<Binding>();

        public float length
        {
            get
            {
                float length = 0f;
                foreach (var b in bindings)
                    if (b.curve.keys.Length > 0)
                        length = Mathf.Max(length, b.curve.keys[b.curve.keys.Length - 1].time);
                return length;
            }
        }

        /// <summary>
        /// The type argument is ignored, and SampleAnimation writes only the localPosition and
        /// localRotation components, so a binding for any other property is stored but never
        /// applied, while Unity's legacy clips also animate localScale and fields of other
        /// component types.
        /// </summary>
        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            bindings.RemoveAll(b => b.path == relativePath && b.property == propertyName);
            if (curve != null)
                bindings.Add(new Binding { path = relativePath, property = propertyName, curve = curve });
        }

        internal void SampleAnimation(Transform root, float time)
        {
            foreach (var b in bindings)
            {
                var target = b.path == "" ? root : root.Find(b.path);
                if (target == null)
                    continue;
                float v = b.curve.Evaluate(time);
                int dot = b.property.LastIndexOf('.');
                string field = b.property.Substring(dot + 1);
                if (b.property.StartsWith("localPosition"))
                {
                    var p = target.localPosition;
                    if (field == "x") p.x = v; else if (field == "y") p.y = v; else if (field == "z") p.z = v;
                    target.localPosition = p;
                }
                else if (b.property.StartsWith("localRotation"))
                {
                    var q = target.localRotation;
                    if (field == "x") q.x = v; else if (field == "y") q.y = v; else if (field == "z") q.z = v; else if (field == "w") q.w = v;
                    target.localRotation = q;
                }
            }
        }
    }

    [Serializable]
    public sealed class AnimationState
    {
        public string name { get; internal set; }
        public AnimationClip clip { get; internal set; }
        public float time { get; set; }
        public bool enabled { get; set; }
        public float length { get { return clip.length; } }
    }

    public sealed class Animation : Behaviour
    {
        readonly List<AnimationState> m_states = new List<AnimationState>();

        public AnimationClip clip { get; set; }

        public AnimationState this[string name] { get { return m_states.Find(s => s.name == name); } }

        public void AddClip(AnimationClip clip, string newName)
        {
            m_states.RemoveAll(s => s.name == newName);
            m_states.Add(new AnimationState { name = newName, clip = clip });
            if (this.clip == null)
                this.clip = clip;
        }

        public AnimationClip GetClip(string name)
        {
            var state = this[name];
            return state != null ? state.clip : null;
        }

        // Plays the named clip alone (nothing is blended and no time passes).
        public void CrossFade(string animation, float fadeLength)
        {
            foreach (var s in m_states)
                s.enabled = s.name == animation;
        }

        // Puts the transforms where every clip is at its state's time.
        public void Sample()
        {
            // Every state is sampled here, enabled or not, and a later clip overwrites an earlier
            // one, while Unity samples only the enabled states and blends them by weight.
            foreach (var s in m_states)
                s.clip.SampleAnimation(transform, s.time);
        }
    }
}
