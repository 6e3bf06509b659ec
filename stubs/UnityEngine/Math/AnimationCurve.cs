// Stand-in for UnityEngine's AnimationCurve, Keyframe and WrapMode (engine API): cubic Hermite segments as the engine evaluates them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum WrapMode
    {
        Once = 1,
        Loop = 2,
        PingPong = 4,
        Default = 0,
        ClampForever = 8,
        Clamp = 1,
    }

    [Serializable]
    public struct Keyframe
    {
        [SerializeField] private float m_Time;
        [SerializeField] private float m_Value;
        [SerializeField] private float m_InTangent;
        [SerializeField] private float m_OutTangent;

        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            m_Time = time; m_Value = value; m_InTangent = inTangent; m_OutTangent = outTangent;
        }

        public float time { get { return m_Time; } set { m_Time = value; } }
        public float value { get { return m_Value; } set { m_Value = value; } }
        public float inTangent { get { return m_InTangent; } set { m_InTangent = value; } }
        public float outTangent { get { return m_OutTangent; } set { m_OutTangent = value; } }
    }

    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] private List<Keyframe> m_Curve = new List<Keyframe>();
        /// <summary>
        /// No member of this stub sets the pre- or post-infinity mode, so both stay ClampForever
        /// and Evaluate never loops or ping-pongs. Unity's AnimationCurve, by contrast, lets
        /// preWrapMode and postWrapMode be set.
        /// </summary>
        [SerializeField] private WrapMode m_PreInfinity = WrapMode.ClampForever;
        [SerializeField] private WrapMode m_PostInfinity = WrapMode.ClampForever;

        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        /// <summary>Copies in and out; keys set are sorted by time.</summary>
        public Keyframe[] keys
        {
            get { return m_Curve.ToArray(); }
            set { m_Curve = value.OrderBy(k => k.time).ToList(); }
        }

        public int length { get { return m_Curve.Count; } }
        public Keyframe this[int index] { get { return m_Curve[index]; } }

        /// <summary>Inserts in time order; -1 when a key already sits at that time.</summary>
        public int AddKey(Keyframe key)
        {
            int i = 0, hi = m_Curve.Count;
            while (i < hi)
            {
                int mid = (i + hi) / 2;
                if (m_Curve[mid].time < key.time) i = mid + 1; else hi = mid;
            }
            if (i < m_Curve.Count && m_Curve[i].time == key.time)
                return -1;
            m_Curve.Insert(i, key);
            return i;
        }

        /// <summary>Adds a key whose tangents are smoothed from its neighbours.</summary>
        public int AddKey(float time, float value)
        {
            int i = AddKey(new Keyframe(time, value));
            if (i >= 0)
                SmoothTangents(i, 0f);
            return i;
        }

        public void RemoveKey(int index) { m_Curve.RemoveAt(index); }

        /// <summary>Gives the key one tangent from the slopes to its neighbours; weight -1..1 leans it to the left or right slope.</summary>
        public void SmoothTangents(int index, float weight)
        {
            int n = m_Curve.Count;
            if (n < 2)
                return;
            Keyframe k = m_Curve[index];
            float m;
            if (index == 0)
                m = Slope(k, m_Curve[1]);
            else if (index == n - 1)
                m = Slope(m_Curve[index - 1], k);
            else
                m = (1f + weight) * 0.5f * Slope(m_Curve[index - 1], k) + (1f - weight) * 0.5f * Slope(k, m_Curve[index + 1]);
            k.inTangent = k.outTangent = m;
            m_Curve[index] = k;
        }

        private static float Slope(Keyframe a, Keyframe b)
        {
            float dx = b.time - a.time;
            return Math.Abs(dx) > 0.00001f ? (b.value - a.value) / dx : 0f;
        }

        public float Evaluate(float time)
        {
            int n = m_Curve.Count;
            if (n == 0)
                return 0f;
            float start = m_Curve[0].time, end = m_Curve[n - 1].time;
            if (end > start)
            {
                WrapMode mode = time < start ? m_PreInfinity : time > end ? m_PostInfinity : WrapMode.Default;
                if (mode == WrapMode.Loop)
                    time = start + Mathf.Repeat(time - start, end - start);
                else if (mode == WrapMode.PingPong)
                    time = start + Mathf.PingPong(time - start, end - start);
            }
            if (time <= start)
                return m_Curve[0].value;
            if (time >= end)
                return m_Curve[n - 1].value;

            int lo = 0, hi = n - 1;
            while (hi - lo > 1)
            {
                int mid = (lo + hi) / 2;
                if (m_Curve[mid].time <= time) lo = mid; else hi = mid;
            }
            Keyframe l = m_Curve[lo], r = m_Curve[hi];
            // An infinite tangent makes a stepped segment that holds the left value.
            if (float.IsInfinity(l.outTangent) || float.IsInfinity(r.inTangent))
                return l.value;
            float dt = r.time - l.time;
            float t = (time - l.time) / dt, t2 = t * t, t3 = t2 * t;
            return (2f * t3 - 3f * t2 + 1f) * l.value + (t3 - 2f * t2 + t) * l.outTangent * dt
                + (t3 - t2) * r.inTangent * dt + (-2f * t3 + 3f * t2) * r.value;
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd)
                return new AnimationCurve(new Keyframe(timeStart, valueStart));
            float tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
        }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd)
                return new AnimationCurve(new Keyframe(timeStart, valueStart));
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
        }
    }
}
