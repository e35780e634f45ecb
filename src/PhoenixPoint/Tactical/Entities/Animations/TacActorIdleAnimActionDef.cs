/*
 * Defines one idle clip set and the filters that decide when a tactical actor uses it. Match
 * accepts the default context only for the set flagged as default. A shoot context is checked by
 * actor status first, then by the equipment list or the hand count. GetAllClips hands the clips
 * out in a fixed order that serves as the override slots.
 */
using System;
using System.Linq;
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Statuses;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Animations
{
    /// <summary>
    /// Holds animation clips to play when character is idling on the battlefield.
    /// </summary>
    [CreateAssetMenu(fileName = "ActorIdleAnimActionDef", menuName = "Defs/Animations/Actor Idle Anim Action")]
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    public class TacActorIdleAnimActionDef : TacActorAnimActionBaseDef
    {
        public override void ValidateObject()
        {
            base.ValidateObject();
            // Reports empty slots in the equipment filter as errors on this asset.
            if (this.Equipments.Any((EquipmentDef item) => item == null))
            {
                Debug.LogError("AnimAction " + base.name + " has missing item.", this);
            }
        }

        public override bool Match(object context)
        {
            if (context is DefaultAnimActionContext)
            {
                return IsDefaultAnimatorClips;
            }
            if (!(context is TacActorShootAnimActionDef.ShootContext))
            {
                return false;
            }
            TacActorShootAnimActionDef.ShootContext shootContext = (TacActorShootAnimActionDef.ShootContext)context;
            Equipment equipment = shootContext.Weapon;
            // A null Status accepts any actor; otherwise a missing actor, or one without the
            // status, fails before any equipment check.
            bool statusMatches = Status == null || (shootContext.TacticalActor != null && shootContext.TacticalActor.HasStatus(Status));
            if (!statusMatches)
            {
                return statusMatches;
            }
            // Nothing selected: only sets with no equipment filter and a NumberOfHands of 0 or -1
            // apply.
            if (equipment == null)
            {
                return this.Equipments.Length == 0 && this.NumberOfHands <= 0;
            }
            // With no equipment filter the hand count decides, and -1 accepts any count. Example:
            // NumberOfHands 2 matches equipment with HandsToUse 2 but not 1.
            if (this.Equipments.Length == 0)
            {
                return (equipment.HandsToUse == this.NumberOfHands || this.NumberOfHands == -1) && statusMatches;
            }
            // An equipment filter overrides NumberOfHands: only the listed defs match.
            return Array.IndexOf<EquipmentDef>(this.Equipments, equipment.EquipmentDef) != -1;
        }

        /// <summary>
        /// The slot order is fixed and differs from field order; the default set's array serves as
        /// override keys and another set's array as replacements, both in this order.
        /// </summary>
        public AnimationClip[] GetAllClips()
        {
            return new AnimationClip[]
            {
                this.LowIdle,
                this.LowIdleAlert,
                this.HighIdle,
                this.HighIdleAlert,
                this.Death,
                this.LowHolsterWeapon,
                this.LowDrawOutWeapon,
                this.HighHolsterWeapon,
                this.HighDrawOutWeapon
            };
        }

        /// <summary>
        /// Only this flag decides a match for DefaultAnimActionContext, which Setup uses to pick
        /// the key clips.
        /// </summary>
        public bool IsDefaultAnimatorClips;

        [Header("Filters:")]
        [Tooltip("Selected equipment filter")]
        public EquipmentDef[] Equipments;

        [Tooltip("This is ignored if selected equipment filter is available. -1 value means ignore this filter.")]
        public int NumberOfHands = -1;

        public TacStatusDef Status;

        [Header("Clips:")]
        public AnimationClip LowIdle;

        public AnimationClip LowIdleAlert;

        public AnimationClip HighIdle;

        public AnimationClip HighIdleAlert;

        public AnimationClip LowHolsterWeapon;

        public AnimationClip LowDrawOutWeapon;

        public AnimationClip HighHolsterWeapon;

        public AnimationClip HighDrawOutWeapon;

        public AnimationClip Death;
    }
}
