// Stand-in of the Unity engine's AnimationCurve: keys joined by cubic Hermite segments, evaluated for real.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public class AnimationCurve
    {
        private List<Keyframe> m_Keys = new List<Keyframe>();

        public AnimationCurve() { }

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        public Keyframe[] keys
        {
            get => m_Keys.ToArray();
            set
            {
                m_Keys = new List<Keyframe>(value ?? new Keyframe[0]);
                m_Keys.Sort((a, b) => a.time.CompareTo(b.time));
            }
        }

        public Keyframe this[int index] => m_Keys[index];
        public int length => m_Keys.Count;

        // A key at the time of an existing one is not added.
        public int AddKey(Keyframe key)
        {
            for (int i = 0; i < m_Keys.Count; i++)
            {
                if (m_Keys[i].time == key.time) return -1;
                if (m_Keys[i].time > key.time)
                {
                    m_Keys.Insert(i, key);
                    return i;
                }
            }
            m_Keys.Add(key);
            return m_Keys.Count - 1;
        }

        /// <summary>
        /// There is no preWrapMode or postWrapMode here. Every curve clamps, as Unity's default
        /// ClampForever does.
        /// </summary>
        public float Evaluate(float time)
        {
            int count = m_Keys.Count;
            if (count == 0) return 0f;
            if (count == 1) return m_Keys[0].value;
            // Before the first key and after the last, the curve holds the end value.
            if (time <= m_Keys[0].time) return m_Keys[0].value;
            if (time >= m_Keys[count - 1].time) return m_Keys[count - 1].value;
            int i = 1;
            while (m_Keys[i].time < time) i++;
            return EvaluateSegment(m_Keys[i - 1], m_Keys[i], time);
        }

        private static float EvaluateSegment(Keyframe k0, Keyframe k1, float time)
        {
            float dt = k1.time - k0.time;
            if (dt <= 0f) return k1.value;
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
            float s = (time - k0.time) / dt, s2 = s * s, s3 = s2 * s;
            float h00 = 2f * s3 - 3f * s2 + 1f, h10 = s3 - 2f * s2 + s, h01 = -2f * s3 + 3f * s2, h11 = s3 - s2;
            return h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent;
        }

        /// <summary>
        /// The weight is ignored here, though Unity uses it to shape the smoothed tangents. End
        /// keys get flat tangents.
        /// </summary>
        public void SmoothTangents(int index, float weight)
        {
            Keyframe key = m_Keys[index];
            float tangent = 0f;
            if (index > 0 && index < m_Keys.Count - 1)
            {
                Keyframe prev = m_Keys[index - 1], next = m_Keys[index + 1];
                tangent = (next.value - prev.value) / (next.time - prev.time);
            }
            key.inTangent = tangent;
            key.outTangent = tangent;
            m_Keys[index] = key;
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            float slope = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
        }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
        }
    }
}
