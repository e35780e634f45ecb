/*
 * Asset definition for weapons, holding the damage payload, spread, fire percentages and body-part
 * targeting. Area radius, maximum range, action point cost and effective range are derived from
 * the payload and the default-type shoot ability returned by GetAbilityDef. OnEnable makes sure
 * the payload and its keyword list exist. ValidateObject only logs errors for bad setups and never
 * changes or rejects the asset.
 */
using Base;
using Base.Defs;
using Base.Entities.Abilities;
using Base.Levels;
using Base.Serialization.General;
using Base.Utils.Maths;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Animations;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Eventus;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

namespace PhoenixPoint.Tactical.Entities.Weapons
{
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    [CreateAssetMenu(fileName = "WeaponDef", menuName = "Defs/Entities/Weapon")]
    public class WeaponDef : EquipmentDef
    {
        [Header("Weapon Gameplay")]
        public DamagePayload DamagePayload;

        public float SpreadDegrees;

        public float SpreadRadius;

        public AnimationCurve SpreadRadiusDistanceModifier;

        [Range(0, 100)]
        public int AccurateSpreadPerc;

        [Range(0, 100)]
        public int ReturnFirePerc;

        [Range(0, 100)]
        public int OverwatchFirePerc;

        [FormerlySerializedAs("TargetPositionType")]
        public TargetOrderType TargetBodyPartsOrder;

        public BodyPartGroup TargetBodyPartGroup;

        public bool FireFromPredictedPosition;

        public bool NoReturnFireFromTargets;

        public TacticalEventDef ShootingEvent;

        public int AmmoChargesPerProjectile = 1;

        [Tooltip("Multiplier for the spread when weilding this weapon without having class proficiency to use it properly.")]
        public float IncompetenceAccuracyMultiplier = 2.0f;

        /// <summary>
        /// -1 means the effective range has not been computed yet. The first read of EffectiveRange
        /// fills it in and later reads reuse that value.
        /// </summary>
        private int _effectiveRange = -1;
        /// <summary>
        /// Radius of area damage; infinity for Melee and DirectLine deliveries, which have
        /// no area.
        /// </summary>
        public float AreaRadius
        {
            get
            {
                if (DamagePayload.DamageDeliveryType != DamageDeliveryType.Melee &&
                    DamagePayload.DamageDeliveryType != DamageDeliveryType.DirectLine)
                {
                    return DamagePayload.AoeRadius;
                }

                return float.PositiveInfinity;
            }
        }

        /// <summary>
        /// Passes the shoot ability's origin targeting range to the payload, which turns it into a
        /// range for its delivery type.
        /// </summary>
        public float MaximumRange
        {
            get
            {
                return DamagePayload.GetRangeByDeliveryType(GetAbilityDef<ShootAbilityDef>().TargetingDataDef.Origin.Range);
            }
        }
        /// <summary>
        /// A negative ability cost means APToUsePerc is used as a fraction instead, so 50 gives
        /// 0.5. Otherwise the ability's own cost is returned.
        /// </summary>
        public float FractActionPointCost
        {
            get { return GetAbilityDef<ShootAbilityDef>()?.ActionPointCost < 0 ? APToUsePerc / 100f : GetAbilityDef<ShootAbilityDef>().ActionPointCost; }
        }

        /// <summary>
        /// Makes sure the payload and its keyword list are never null, so later code can read them
        /// without checks.
        /// </summary>
        protected void OnEnable()
        {
            base.OnEnable();

            if (DamagePayload == null)
            {
                DamagePayload = new DamagePayload();
            }

            if (DamagePayload.DamageKeywords == null)
            {
                DamagePayload.DamageKeywords = new List<DamageKeywords.DamageKeywordPair>();
            }
        }

        public override void ValidateObject()
        {
            base.ValidateObject();

            // When set, the shell ejection point name must begin with "EXT_".
            if (SkinData != null && VisualEffects)
            {
                if (!string.IsNullOrWhiteSpace(VisualEffects.ShellEjectionPoint) && !VisualEffects.ShellEjectionPoint.StartsWith("EXT_"))
                {
                    Debug.LogError($"Specified shell point {VisualEffects.ShellEjectionPoint} must start with \"EXT_\" at {name}.", this);
                }
            }

            if (Abilities != null)
            {
                // At least one shoot ability must be marked default.
                if (!Abilities.OfType<ShootAbilityDef>().Any(s => s.IsDefault))
                {
                    Debug.LogError($"Weapons without default shoot abilities like {name} are not allowed!", this);
                }
            }

            // Only melee delivery may have zero speed; every other delivery needs a
            // positive projectile speed.
            if (DamagePayload.Speed <= 0 && DamagePayload.DamageDeliveryType != DamageDeliveryType.Melee)
            {
                Debug.LogError($"Non-melee weapon {name} requires speed for its projectile! Change DamagePayload.Speed to a positive number!", this);
            }

            // This only applies to DirectLine weapons whose trajectory is not extended to map
            // bounds. A range of 255 passes and 256 is flagged.
            if (DamagePayload.DamageDeliveryType == DamageDeliveryType.DirectLine && !DamagePayload.ExtendTrajectoryToMapBounds && DamagePayload.Range >= 256f)
            {
                Debug.LogError($"DamagePayload.Range for {name} is dangerously high! Projectiles will slow down the game if they go out of map bounds!!!", this);
            }

            // An empty projectile origin is allowed; a named one must begin with "EXT_".
            if (!string.IsNullOrWhiteSpace(DamagePayload.ProjectileOrigin) && !DamagePayload.ProjectileOrigin.StartsWith("EXT_"))
            {
                Debug.LogError($"Specified projectile origin {DamagePayload.ProjectileOrigin} must start with \"EXT_\" at {name}'s DamagePaylaod.", this);
            }
            if (DamagePayload.ProjectileVisuals == null)
            {
                Debug.LogError($"{name} requires DamagePayload.ProjectileVisuals for shoot abilities!", this);
            }

        }

        /// <summary>
        /// Finite maximum ranges are truncated, so 30.7 gives 30. With infinite range, zero spread
        /// gives 999, and otherwise the value is 41 divided by the spread, so 2 degrees gives 20.5,
        /// truncated to 20.
        /// </summary>
        public int EffectiveRange
        {
            get
            {
                if(_effectiveRange == -1)
                {
                    _effectiveRange = float.IsInfinity(MaximumRange) ? 
                        Utl.Equals(SpreadDegrees, 0f, 1e-05f) ? 999:
                        (int)(1f / SpreadDegrees * 41f)
                        : (int)MaximumRange;
                }
                return _effectiveRange;
            }
            private set => _effectiveRange = value;
        }
    }
}
