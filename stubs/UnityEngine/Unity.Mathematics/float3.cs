// Stand-in of the engine maker's Unity.Mathematics float3: three floats, convertible to and from the engine's Vector3.
using UnityEngine;

namespace Unity.Mathematics
{
    public struct float3
    {
        public float x;
        public float y;
        public float z;

        public float3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static implicit operator float3(Vector3 v) => new float3(v.x, v.y, v.z);

        public static implicit operator Vector3(float3 v) => new Vector3(v.x, v.y, v.z);
    }
}
