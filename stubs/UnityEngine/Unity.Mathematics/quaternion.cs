// Stand-in of the engine maker's Unity.Mathematics quaternion: a rotation, worked out through the engine's Quaternion and convertible to it.
using UnityEngine;

namespace Unity.Mathematics
{
    public struct quaternion
    {
        private Quaternion _value;

        public static quaternion LookRotation(float3 forward, float3 up) => new quaternion { _value = Quaternion.LookRotation(forward, up) };

        public static implicit operator Quaternion(quaternion q) => q._value;
    }
}
