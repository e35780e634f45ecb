/*
 * Data asset that sets up a BashingAspect: its role, the tag pairing a parent with its child
 * sub-addons, whether an owning weapon's payload replaces this one, the maximum range and the
 * payload.
 */
using System;
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.GameTags;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Equipments
{
    [DefTarget(typeof(BashingAspect))]
    [CreateAssetMenu(fileName = "BashingAspectDef", menuName = "Defs/Entities/BashingAspect")]
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    [Serializable]
    public class BashingAspectDef : BaseDef
    {
        [Header("Child: Use parent's payload")]
        [Header("Parent: Use this payload with NumOfShots = count of subAddons with Child type aspect")]
        [Header("Standalone: Use this payload")]
        [Header("Bashing Aspect")]
        public BashingAspectDef.BashingAspectType AspectType;

        /// <summary>
        /// Read on the parent's def; a child sub-addon counts toward the parent only if its item
        /// carries this tag.
        /// </summary>
        public GameTagDef SubAddonCombinationTag;

        /// <summary>
        /// Only applies when the owning item is a Weapon; otherwise DamagePayload is used.
        /// </summary>
        [Tooltip("If this aspect is attached to a weapon then use the weapon's DamagePayload instead")]
        public bool UseWeaponPayload;

        [Space]
        public float MaxRange;

        /// <summary>
        /// A parent sums the projectile counts of its children's payloads rather than this one.
        /// </summary>
        public DamagePayload DamagePayload;

        public enum BashingAspectType
        {
            Standalone,
            Parent,
            Child
        }
    }
}
