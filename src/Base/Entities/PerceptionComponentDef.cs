/*
 * Holds an actor's collision capsule and vision settings, and converts between the
 * top/bottom/radius form and capsule endpoints.
 */
using Base.Defs;
using Base.Utils.Maths;
using UnityEngine;

namespace Base.Entities
{
    [CreateAssetMenu(fileName = "PerceptionComponentDef", menuName = "Defs/Entities/PerceptionComponent")]
    public class PerceptionComponentDef : ObjectDef
    {
        [Tooltip("Highest point of the capsule on Y axis")]
        public float CapsuleTop = 1.2f;
        [Tooltip("Lowest point of the capsule on Y axis")]
        public float CapsuleBottom = 0.4f;
        [Tooltip("Radius from the center extended horizontally and vertically (radius*2 should be less than (top-bottom)!)")]
        public float CapsuleRadius = 0.25f;
        [Tooltip("Offet upwards form the current position to be used for vision checks.")]
        public float VisionHeight = 0.85f;
        public bool AlwaysVisible = false;
        public float PerceptionRange = Mathf.Infinity;

        public Capsule GetCapsule(float nudge = 0f)
        {
            // The endpoints are the sphere centres, moved inward by the radius plus half the
            // nudge. The defaults give y 0.65 and 0.95, and a nudge of 0.1 gives 0.7 and 0.9.
            return new Capsule(new Vector3(0f, CapsuleBottom + CapsuleRadius + nudge / 2f), new Vector3(0f, CapsuleTop - CapsuleRadius - nudge / 2f), CapsuleRadius);
        }

        public void SetCapsule(Capsule capsule)
        {
            CapsuleBottom = capsule.p0.y - capsule.r;
            CapsuleTop = capsule.p1.y + capsule.r;
            // Keeps CapsuleTop from falling below CapsuleBottom; only the y of each endpoint is
            // used.
            if (CapsuleTop < CapsuleBottom)
            {
                Global.Swap(ref CapsuleTop, ref CapsuleBottom);
            }

            CapsuleRadius = capsule.r;
        }
    }
}
