using UnityEngine;

namespace Base.Utils.Maths
{
    /// <summary>
    /// A sphere with centre c and radius r.
    /// </summary>
    public struct Sphere
    {
        public Vector3 c;
        public float r;

        public Sphere(Vector3 c, float r)
        {
            this.c = c;
            this.r = r;
        }
    }
}
