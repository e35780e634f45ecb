/*
 * Marker component holding an explosion force and effect def at a point; RequireComponent makes it
 * carry a SphereCollider.
 */
using Base.Defs;
using Base.Entities.Effects;
using PhoenixPoint.Common.Entities.GameTags;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.StructuralTargets
{
    [RequireComponent(typeof(SphereCollider))]
    public class StructuralTargetExplosionPoint : MonoBehaviour
    {
        public float ExplosionForce;

        public EffectDef ExplosionEffect;
    }
}
