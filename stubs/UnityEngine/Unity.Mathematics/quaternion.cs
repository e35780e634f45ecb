// Stand-in of the engine maker's Unity.Mathematics quaternion: a rotation, worked out through the engine's Quaternion and convertible to and from it.
using UnityEngine;

namespace Unity.Mathematics
{
    public struct quaternion
    {
        public float4 value;

        public quaternion(float x, float y, float z, float w)
        {
            value = new float4(x, y, z, w);
        }

        public static readonly quaternion identity = new quaternion(0f, 0f, 0f, 1f);

        public static quaternion LookRotation(float3 forward, float3 up) => Quaternion.LookRotation(forward, up);

        public static implicit operator quaternion(Quaternion q) => new quaternion(q.x, q.y, q.z, q.w);

        public static implicit operator Quaternion(quaternion q) => new Quaternion(q.value.x, q.value.y, q.value.z, q.value.w);
    }

    public struct float4
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public float4(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }
    }
}
