/*
 * Defines one shooting clip set and how it is chosen from a shoot context. MakeContext builds the
 * ShootContext that TacActorAnimActions passes to Match calls, including those of idle and
 * navigation sets. Match here filters on a listed weapon, or on an unarmed context when the list
 * is empty, plus an optional body part filter; the hand count plays no part. GetAllClips returns
 * the clips in the fixed slot order that pairs a default set with its replacement.
 */
using System;
using System.Linq;
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Tactical.Animations;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Equipments;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Animations
{
    /// <summary>
    /// Holds animation clips to play when character is shooting.
    /// Is capable of creating variaties with different animations or matching other clips.
    /// </summary>
    [CreateAssetMenu(fileName = "ActorShootAnimActionDef", menuName = "Defs/Animations/Actor Shoot Anim Action")]
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    public class TacActorShootAnimActionDef : TacActorAnimActionBaseDef
    {

        public override void ValidateObject()
        {
            base.ValidateObject();
            // Reports null entries in the weapon list as errors on this asset.
            if (this.Weapons.Any((EquipmentDef item) => item == null))
            {
                Debug.LogError("AnimAction " + base.name + " has missing item.", this);
            }
            TacticalItemDef[] bodyparts = this.Bodyparts;
            // Body part entries must carry a BodyPartAspectDef; only the first offender is named,
            // and a null list skips the check.
            TacticalItemDef tacticalItemDef = (bodyparts != null) ? bodyparts.FirstOrDefault((TacticalItemDef item) => item.BodyPartAspectDef == null) : null;
            if (tacticalItemDef != null)
            {
                Debug.LogError("AnimAction " + base.name + " has item set in the body part list, that are not actual body parts. The item: " + tacticalItemDef.name, this);
            }
        }

        /// <summary>
        /// Thin wrapper over the constructor, so callers can omit the target, position and ability.
        /// </summary>
        public static TacActorShootAnimActionDef.ShootContext MakeContext(TacticalActor tacticalActor, Equipment equipment, TacticalAbilityTarget target = null, Vector3 shootFromPos = default(Vector3), ShootAbility shootAbility = null)
        {
            return new TacActorShootAnimActionDef.ShootContext(tacticalActor, equipment, target, shootFromPos, shootAbility);
        }

        public override bool Match(object context)
        {
            if (context is DefaultAnimActionContext)
            {
                // The default context ignores every filter and goes by this flag alone.
                return this.IsDefaultAnimatorClips;
            }
            if (!(context is TacActorShootAnimActionDef.ShootContext))
            {
                return false;
            }
            TacActorShootAnimActionDef.ShootContext shootContext = (TacActorShootAnimActionDef.ShootContext)context;
            Equipment weapon = shootContext.Weapon;
            // The body part filter passes when it is empty, when nothing is selected, or when any
            // addon enumerated from the weapon's root addon has its def listed.
            bool bodypartsMatch = this.Bodyparts.Length == 0 || weapon == null || weapon.GetAddonsManager().RootAddon.Any((Addon bp) => this.Bodyparts.Contains(bp.AddonDef));
            // An empty weapon list matches only the unarmed case, so such a set never serves an
            // armed actor.
            bool unarmedMatch = this.Weapons.Length == 0 && weapon == null;
            bool weaponListed = weapon != null && Array.IndexOf<EquipmentDef>(this.Weapons, weapon.EquipmentDef) != -1;
            // Example: Weapons lists one rifle def and Bodyparts is empty; a context with that
            // rifle matches, while one with another weapon or with no weapon does not.
            return bodypartsMatch && (unarmedMatch || weaponListed);
        }

        /// <summary>
        /// Twenty-six slots in a fixed order; ActivateShootingClips builds both the default array
        /// and the matched array here, so slot i of one lines up with slot i of the other.
        /// </summary>
        public AnimationClip[] GetAllClips(ShootAbilityDef shootAbility = null)
        {
            return new[]
            {
                this.FireStart,
                this.ShootPose,
                this.FireEnd,
                this.ShootWaitPose,
                this.StepOutLeft,
                this.StepOutRight,
                this.StepBackLeft,
                this.StepBackRight,
                this.PeekLeft.Start,
                this.PeekLeft.Loop,
                this.PeekLeft.Stop,
                this.PeekRight.Start,
                this.PeekRight.Loop,
                this.PeekRight.Stop,
                this.Aim.Start,
                this.Aim.Loop,
                this.Aim.Stop,
                this.Turn180.Left,
                this.Turn180.Right,
                this.Turn90.Left,
                this.Turn90.Right,
                this.AimedTurn180.Left,
                this.AimedTurn180.Right,
                this.AimedTurn90.Left,
                this.AimedTurn90.Right,
                this.Reload
            };
        }

        // The context that led to this clip being played
        public struct ShootContext
        {
            /// <summary>
            /// Only stores the values; the target, position and ability stay null or zero when
            /// omitted, as in the contexts TacActorAnimActions builds for equipment changes.
            /// </summary>
            public ShootContext(TacticalActor tacticalActor, Equipment equipment, TacticalAbilityTarget target = null, Vector3 shootFromPos = default(Vector3), ShootAbility shootAbility = null)
            {
                this.TacticalActor = tacticalActor;
                this.Weapon = equipment;
                this.Target = target;
                this.ShootFromPos = shootFromPos;
                this.ShootAbility = shootAbility;
            }

            /// <summary>
            /// This text appears in GetAnimAction's error log; without a target, only the weapon is
            /// shown.
            /// </summary>
            public override string ToString()
            {
                if (this.Target == null)
                {
                    return string.Format("Shoot context: {0}", this.Weapon);
                }
                return string.Format("Shoot context: {0} for {1} from {2} with {3}", new object[]
                {
                   this.Weapon,
                   this.Target,
                   this.ShootFromPos,
                   this.ShootAbility
               });
            }

            /// <summary>
            /// Read by the idle filter for its status check, which treats null as a failed match
            /// when a status is required.
            /// </summary>
            public TacticalActor TacticalActor;

            /// <summary>
            /// Any equipment, not only weapons; null means nothing is selected.
            /// </summary>
            public Equipment Weapon;

            public TacticalAbilityTarget Target;

            /// <summary>
            /// The melee filter uses this as the origin of its height check; it is zero when not
            /// supplied.
            /// </summary>
            public Vector3 ShootFromPos;

            public ShootAbility ShootAbility;
        }

        /// <summary>
        /// Marks the shoot set whose clips serve as override keys in ActivateShootingClips.
        /// </summary>
        public bool IsDefaultAnimatorClips;

        public EquipmentDef[] Weapons;

        [Tooltip("Bodypart filter, if set, match Weapons AND Bodyparts")]
        public TacticalItemDef[] Bodyparts;

        [Tooltip("Should it use \"Aim\" animations (check below).")]
        public bool UseAiming = true;

        [Tooltip("Should it face the enemy before shooting.")]
        public bool FaceEnemy = true;

        public AnimationClip FireStart;

        public AnimationClip ShootPose;

        public AnimationClip FireEnd;

        public AnimationClip ShootWaitPose;

        public AnimationClip StepOutLeft;

        public AnimationClip StepOutRight;

        public AnimationClip StepBackLeft;

        public AnimationClip StepBackRight;

        public ClipSequence PeekLeft;

        public ClipSequence PeekRight;

        public ClipSequence Aim;

        public OneShotTurn Turn180;

        public OneShotTurn Turn90;

        public OneShotTurn AimedTurn180;

        public OneShotTurn AimedTurn90;

        public AnimationClip Reload;

        public AnimatorParamDef SubAnimParam;
    }
}
