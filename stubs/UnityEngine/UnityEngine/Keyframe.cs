// Stand-in of the Unity engine's Keyframe: one key of an AnimationCurve (time, value and tangents).
using System;

namespace UnityEngine
{
    /// <summary>
    /// Holds only time, value and tangents; Unity's Keyframe also has tangent weights and a
    /// weighted mode.
    /// </summary>
    [Serializable]
    public struct Keyframe
    {
        private float m_Time;
        private float m_Value;
        private float m_InTangent;
        private float m_OutTangent;

        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            m_Time = time;
            m_Value = value;
            m_InTangent = inTangent;
            m_OutTangent = outTangent;
        }

        public float time { get => m_Time; set => m_Time = value; }
        public float value { get => m_Value; set => m_Value = value; }
        public float inTangent { get => m_InTangent; set => m_InTangent = value; }
        public float outTangent { get => m_OutTangent; set => m_OutTangent = value; }
    }
}
