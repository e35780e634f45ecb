/*
 * Models a held weapon in tactical combat: it estimates damage and shot counts, computes spread,
 * builds and samples projectile trajectories, fires projectiles, traces line of effect, picks
 * body-part or structural targets, and drives aim IK. Init clones the default shoot ability's
 * origin and target targeting data into private fields, and MaximumRange reads the origin copy's
 * Range, which GetWeaponOriginTargetingData rewrites from the stored base range on each call. Live
 * fire runs FireProjectile, then TargetPosition for lead prediction, then CreateTrajectory (spread
 * first, then a line, parabola or instant path), then Projectile.Activate, and then spends
 * charges. SimulateFire sends the same trajectory path into ProjectileLogic for damage prediction.
 * FireProjectile reads the projectile origin positions that UpdateValuesFromIK caches after IK.
 */
using Base;
using Base.Cameras;
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Entities.Abilities;
using Base.Entities.Statuses;
using Base.Eventus;
using Base.Levels;
using Base.Utils.Dbg;
using Base.Utils.Maths;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Characters;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Tactical.Cameras;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Animations;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.StructuralTargets;
using PhoenixPoint.Tactical.Eventus.Contexts;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.Levels.PathProcessors;
using RootMotion.FinalIK;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Weapons
{
    /// <summary>
    /// Equipment that deals damage through its WeaponDef's DamagePayload; most results below are
    /// derived from that payload plus the holding actor's stats.
    /// </summary>
    public class Weapon : Equipment, IDamageDealer
    {
        /// <summary>
        /// Debug context nested under the actor context, so weapon logging groups beneath actor
        /// logging.
        /// </summary>
        public static DbgContext CtxWeapon = new DbgContext(ActorComponent.CtxActor, "Weapon", DbgContextOption.AutoRelease, null);

        /// <summary>
        /// Reused by GetLineOfEffectCastSphere, which overwrites only its radius per segment;
        /// because Sphere is a struct, callers get a copy.
        /// </summary>
        private Sphere _lineOfEffectCastSphere;
        /// <summary>
        /// Created on first use by GetLineOfEffectCast; its filter captures the TacticalActor held
        /// at that moment and is not rebuilt later.
        /// </summary>
        private PhysicsCast _lineOfEffectCast;
        /// <summary>
        /// Per-instance clone of the default shoot ability's origin targeting data; its Range backs
        /// MaximumRange and is overwritten by GetWeaponOriginTargetingData.
        /// </summary>
        private TacticalTargetData _originData;
        /// <summary>
        /// Per-instance clone of the default shoot ability's target targeting data; its Range is
        /// set from the payload's area radius.
        /// </summary>
        private TacticalTargetData _targetsData;
        /// <summary>
        /// Origin range as computed in Init with no actor bonus; GetWeaponOriginTargetingData
        /// starts from this value each time, so bonuses and multipliers do not stack across calls.
        /// </summary>
        private float _baseOriginRange;

        // Properties
        public WeaponDef WeaponDef => this.Def<WeaponDef>();
        
        public ProjectileDef ProjectileVisuals => this.WeaponDef.DamagePayload.ProjectileVisuals;
        
        /// <summary>
        /// Keyed by projectile origin name; each array holds one track per muzzle, and
        /// FireProjectile cycles through them by projectile number.
        /// </summary>
        public Dictionary<string, TransformTrack[]> ProjectileOrigins { get; protected set; } = new Dictionary<string, TransformTrack[]>();
        
        /// <summary>
        /// Shots fired per single execution of the attack; GetNumberOfShots scales and caps this.
        /// </summary>
        public int AutoFireShotsCount => this.GetDamagePayload().AutoFireShotCount;
        
        /// <summary>
        /// Goes through GetProjectilesPerShot on every read, so it reflects the current holder's
        /// bonus stat.
        /// </summary>
        public int ProjectilesPerShot => this.GetProjectilesPerShot();
        
        public int AmmoChargesPerProjectile => this.WeaponDef.AmmoChargesPerProjectile;

        /// <summary>
        /// Uses the holder's timing when the weapon belongs to an actor, otherwise the global
        /// current timing; TargetPosition and TraceLineOfEffect both depend on it.
        /// </summary>
        public global::Base.Core.Timing Timing { get => this.TacticalActorBase == null ? global::Base.Core.Timing.Current : this.TacticalActorBase.Timing; }
        
        public bool NoReturnFire => this.WeaponDef.NoReturnFireFromTargets;
        
        public Vector3 ProjectileOriginPosition 
        { 
            get; 
            protected set; 
        }
        
        public Quaternion ProjectileOriginOrientation 
        { 
            get; 
            protected set; 
        }

        public override float AreaRadius => this.WeaponDef.AreaRadius;
        
        /// <summary>
        /// Returns whatever _originData.Range last held: the Init value until
        /// GetWeaponOriginTargetingData recomputes it with actor bonuses.
        /// </summary>
        public override float MaximumRange => _originData.Range;

        public override Transform AimTransform
        {
            get
            {
                DamagePayload damagePayload = GetDamagePayload();

                // When the payload overrides aim IK, aiming is taken from the payload's named
                // projectile origin transform instead of the equipment default.
                if (damagePayload.OverrideAimIKSettings)
                    return FindTransform(damagePayload.ProjectileOrigin);
                else
                    return base.AimTransform;
            }
        }

        public override bool DisableAimIKForMeleeRange
        {
            get
            {
                DamagePayload damagePayload = GetDamagePayload();

                // Follows the same payload override as AimTransform, so both aim IK settings come
                // from one source.
                if (damagePayload.OverrideAimIKSettings)
                    return damagePayload.DisableAimIKForMeleeRange;
                else
                    return base.DisableAimIKForMeleeRange;
            }
        }

        /// <summary>
        /// Null when the weapon is not held by a TacticalActor.
        /// </summary>
        public ShootAbility DefaultShootAbility => this.TacticalActor == null ? null : this.TacticalActor.GetDefaultShootAbility(this);
        
        // Methods
        public override void Init(BaseDef def, DefRepository repo)
        {
            base.Init(def, repo);
            // Takes the first ability that is a default ShootAbilityDef; the result is used
            // without a null check, so the WeaponDef must list one.
            ShootAbilityDef shootAbilityDef = this.WeaponDef.Abilities.FirstOrDefault((AbilityDef a) => a is ShootAbilityDef && ((ShootAbilityDef)a).IsDefault) as ShootAbilityDef;
            // Cloned so range changes made later on this instance do not alter the shared ability
            // definition.
            this._originData = shootAbilityDef.TargetingDataDef.Origin.Clone();
            this._targetsData = shootAbilityDef.TargetingDataDef.Target.Clone();
            // Passing a null bonus gives the delivery-type range without any actor bonus; that
            // value becomes the stored base range.
            this._originData.Range = this.WeaponDef.DamagePayload.GetRangeByDeliveryType(this._originData.Range, null);
            this._baseOriginRange = this._originData.Range;
            this._targetsData.Range = this.WeaponDef.DamagePayload.GetAreaRadiusByDeliveryType(float.PositiveInfinity);
        }

        /// <summary>
        /// Estimates total health and armor damage over every projectile of the attack against the
        /// target's average armor, using expected shred per shot. Example: damage 30, armor 20,
        /// shred 5 at 100%, piercing 0, two projectiles: shot one deals 10 health and lowers armor
        /// to 15, shot two deals 15, so health is 25 and armor damage 10.
        /// </summary>
        public void GetMaxHealthAndArmorDamage(TacticalActorBase targetActor, AttackType attackType, out float healthDamage, out float armorDamage)
        {
            float armor = targetActor.GetAverageArmor();
            DamagePayload damagePayload = this.GetDamagePayload();
            float damage = this.GetDamage();
            float rawShredValue = damagePayload.GetRawShredValue();
            float shredChancePerc = damagePayload.ArmourShredProbabilityPerc;
            float rawPiercingValue = damagePayload.GetRawPiercingValue();
            // Keyword-flow payloads treat shred as certain whenever any shred value exists and
            // impossible otherwise, overriding the payload's probability.
            if (damagePayload.KeywordFlow)
                shredChancePerc = Utl.IsZero(rawShredValue, 1E-05f) ? 0.0f : 100f;
            // Counts projectiles, not volleys: shots for the attack type times projectiles per
            // shot.
            int numberOfShots = this.GetNumberOfShots(attackType, 1) * this.ProjectilesPerShot;
            healthDamage = 0.0f;
            armorDamage = 0.0f;
            for (int index = 0; index < numberOfShots; ++index)
            {
                float expectedShred = rawShredValue * (shredChancePerc / 100f);
                float armorAfterShred = Global.ClampLow(armor - expectedShred, 0.0f);
                // Adds the full expected shred for every projectile, even after the remaining
                // armor has reached zero.
                armorDamage += expectedShred;
                // Piercing is capped at the current armor, so the armor left to subtract never
                // drops below zero.
                float piercedArmor = rawPiercingValue < (double)armor ? rawPiercingValue : armor;
                healthDamage += Global.ClampLow(damage + piercedArmor - armor, 0.0f);
                // Shred takes effect only from the next projectile on; the current projectile is
                // resolved against the armor it met.
                armor = armorAfterShred;
            }
        }

        /// <summary>
        /// Single heuristic score for an attack: armor damage counts double and non-single-target
        /// payloads are multiplied by six. Example: health 25 and armor 10 give 45 for a single
        /// target and 270 otherwise.
        /// </summary>
        public float GetMaxDamage(TacticalActorBase targetActor, AttackType attackType)
        {
            float healthDamage;
            float armorDamage;
            this.GetMaxHealthAndArmorDamage(targetActor, attackType, out healthDamage, out armorDamage);
            float targetCountFactor = this.GetDamagePayload().IsSingleTarget() ? 1f : 6f;
            return (healthDamage + armorDamage * 2f) * targetCountFactor;
        }

        /// <summary>
        /// Returns the falloff curve evaluated at how large the target looks relative to the
        /// weapon's spread angle, clamped to 0..1. Example: height 2, capsule radius 0.5, distance
        /// 7.5 gives atan(0.1), about 0.0997 rad; with a 10 degree spread (0.1745 rad) the ratio is
        /// about 0.57.
        /// </summary>
        public float GetDamageModifierForDistance(TacticalActorBase targetActor, float distance, AnimationCurve damageFalloff)
        {
            // Degrees to radians.
            float spreadRadians = 0.01745329f * this.WeaponDef.SpreadDegrees;
            // A spread of zero has no falloff, so the modifier is 1 and the ratio below is never
            // divided by zero.
            if (spreadRadians < 1.40129846432482E-45)
                return 1f;
            TacticalPerceptionBase tacticalPerception = targetActor.TacticalPerceptionBase;
            float halfHeight = tacticalPerception.Height / 2f;
            double radius = tacticalPerception.GetCapsuleLocal().r;
            float angleRatio = Mathf.Clamp(Mathf.Atan((halfHeight + (float) radius) / 2f / distance) / spreadRadians, 0.0f, 1f);
            return damageFalloff.Evaluate(angleRatio);
        }

        /// <summary>
        /// Shots for one attack of the given type, scaled by executionsCount and finally capped by
        /// remaining charges unless charges are infinite.
        /// </summary>
        public int GetNumberOfShots(AttackType attackType, int executionsCount = 1)
        {
            int shots = this.AutoFireShotsCount * executionsCount;
            switch (attackType)
            {
                case AttackType.Regular:
                case AttackType.Accurate:
                case AttackType.Synced:
                case AttackType.ZoneControl:
                    break;
                case AttackType.Overwatch:
                    // Integer percentage with truncation: 6 shots at 50% give 3, and 5 shots at
                    // 50% give 2.
                    shots = shots * WeaponDef.OverwatchFirePerc / 100;
                    break;
                case AttackType.ReturnFire:
                    shots = shots * WeaponDef.ReturnFirePerc / 100;
                    break;
                case AttackType.RageBurst:
                    // Rage burst ignores executionsCount: with infinite charges it fires the
                    // configured number of bursts, otherwise it empties every remaining charge.
                    if (InfiniteCharges)
                        shots = GetDamagePayload().RageBurstsWhenInfiniteCharges * AutoFireShotsCount;
                    else
                        shots = CommonItemData.CurrentCharges;
                    break;
                default:
                    // Unlisted attack types throw instead of silently returning a count.
                    throw new InvalidEnumArgumentException("Weapon.GetNumberOfShots() - unhandled attack type");
            }
            if (!InfiniteCharges)
                shots = Mathf.Min(CommonItemData.CurrentCharges, shots);
            return shots;
        }

        /// <summary>
        /// Spread is an angle in degrees for line, cone and melee payloads and a ground radius for
        /// parabola and sphere payloads; other delivery types yield zero. Multipliers apply in
        /// order: caller multiplier, attack type, actor accuracy, and then the distance curve for
        /// area payloads.
        /// </summary>
        public float GetWeaponSpread(AttackType attackType, float spreadMultiplier, float actorAccuracyMultiplier = 0.0f, float targetDistance = -1f)
        {
            float spread = 0.0f;
            switch (GetDamagePayload().DamageDeliveryType)
            {
                case DamageDeliveryType.Melee:
                case DamageDeliveryType.DirectLine:
                case DamageDeliveryType.Cone:
                    spread = WeaponDef.SpreadDegrees;
                    break;
                case DamageDeliveryType.Parabola:
                case DamageDeliveryType.Sphere:
                    spread = WeaponDef.SpreadRadius;
                    break;
            }

            spread *= spreadMultiplier;

            switch (attackType)
            {
                case AttackType.Overwatch:
                    var overwatchFocusAbility = TacticalActorBase.GetAbility<OverwatchFocusAbility>();
                    // Overwatch spread shrinks or grows only when the holder has an overwatch
                    // focus ability.
                    if (overwatchFocusAbility != null)
                        spread *= overwatchFocusAbility.OverwatchWeaponSpreadMultiplier;
                    break;
                case AttackType.Accurate:
                    // AccurateSpreadPerc is a percentage, so 50 halves the spread.
                    spread *= WeaponDef.AccurateSpreadPerc / 100f;
                    break;
            }

            // Accuracy divides the spread: an accuracy of 0.25 gives spread / 1.25, which is 80%;
            // zero skips the step.
            if (actorAccuracyMultiplier != 0f)
                spread *= 1f / (1f + actorAccuracyMultiplier);

            if (GetDamagePayload().DamageDeliveryType == DamageDeliveryType.Sphere ||
                GetDamagePayload().DamageDeliveryType == DamageDeliveryType.Parabola)
            {
                // The distance curve applies only when a positive distance is supplied (the
                // default -1 skips it) and the def has a curve. Example: a target 12 away with a
                // maximum range of 24 evaluates the curve at 0.5.
                if (targetDistance > 0 && WeaponDef.SpreadRadiusDistanceModifier != null)
                {
                    var maxSpreadAtDisatance = Mathf.Clamp(targetDistance / this.MaximumRange, 0f, 1f);
                    spread *= WeaponDef.SpreadRadiusDistanceModifier.Evaluate(maxSpreadAtDisatance);
                }
            }

            return spread;
        }

        /// <summary>
        /// Point the projectile should head for before spread. Position-type weapons and actorless
        /// targets use the target's working position; otherwise the aim point is resolved per
        /// actor.
        /// </summary>
        public Vector3 TargetPosition(TacticalAbilityTarget target, Vector3 projectileOrigin, bool simulation = false)
        {
            if (target.Actor == null || WeaponDef.CheckTargets(TargetResult.Position))
            {
                return target.GetWorkingPosition();
            }

            Vector3 position;
            // Simulation aims at the actor's target dummy version of the targeted item
            // (TacticalItem, else Equipment), using its aim point or, failing that, its visual
            // root.
            if (simulation && target.Actor is TacticalActor tacActor)
            {
                TacticalItem actorTarget = target.TacticalItem ?? target.Equipment;
                TacticalItem dummyTarget = (TacticalItem)tacActor.TargetDummy.GetDummyAddonRepresentation(actorTarget);
                if (dummyTarget.IsVisible)
                    position = (dummyTarget.GetAimPoint() ?? dummyTarget.VisualRoot).position;
                else
                {
                    // An invisible dummy has no usable aim point, so the error is logged and the
                    // target's PositionToApply is used instead.
                    Debug.LogError($"Target dummy {dummyTarget} is not visible, so no valid AimPoint could be found for {target}.", dummyTarget.VisualRoot);
                    position = target.PositionToApply;
                }
            } 
            else
            {
                position = target.GetWorkingPosition();
                // Ranged shots lead moving targets; the target's speed is rescaled from its own
                // timing to this weapon's timing before prediction.
                if (GetDamagePayload().DamageDeliveryType != DamageDeliveryType.Melee)
                {
                    Vector3 targetVelocity = target.Actor.NavigationComponent.Speed * target.Actor.Timing.GetScaleTowards(Timing);
                    position = Weapon.PredictLinear(projectileOrigin, GetDamagePayload().Speed, position, targetVelocity);
                }
            }

            return position;
        }

        /// <summary>
        /// Builds the aiming cone used for targeting: tip at the shot origin, pointing at the
        /// target, with a spread angle from this weapon and the shooter. Without a shooter it falls
        /// back to the holder and returns a default cone if there is none.
        /// </summary>
        public Cone GetConeToTarget(TacticalActor shooter, ShootAbility shootAbility, TacticalAbilityTarget target, Vector3? shotOrigin = null)
        {
            Cone cone = default;
            if (shooter == null)
            {
                if (TacticalActor == null)
                    return cone;
                shooter = TacticalActor;
            }
            cone.Tip = shotOrigin ?? shooter.TacticalPerception.GetShotOrigin(this, target.ShootFromPos, target);
            Vector3 aim = target.DamageReceiver != null ? target.DamageReceiver.GetAimPoint().position : target.GetWorkingPosition();
            // Horizontal distance only: the aim point is flattened to the tip's height before
            // measuring.
            float distanceXZ = (Utl.SetY(aim, cone.Tip.y) - cone.Tip).magnitude;
            // Cone length is the shortest of horizontal distance, the shooter's perception and the
            // weapon's range.
            cone.Height = Mathf.Min(distanceXZ, shooter.CharacterStats.Perception, GetMaxRange());
            cone.Forward = aim - cone.Tip;
            // Converts the weapon spread to radians after scaling by the ability's multiplier, the
            // stunned and proficiency multipliers, and accuracy; no target distance is passed, so
            // the area distance curve does not apply here.
            float spread = 0.01745329f * shootAbility.ShootAbilityDef.ProjectileSpreadMultiplier * GetWeaponSpread(target.AttackType, GetAllSpreadMultipliers(shooter), shooter.CharacterStats.Accuracy);
            cone.SetSpreadAngle(spread);
            return cone;
        }
        
        /// <summary>
        /// Spawns the muzzle flash facing the shot direction, with its up axis taken from the
        /// origin rotation; returns null when the def has no flash. FireProjectile ignores the
        /// returned objects.
        /// </summary>
        private GameObject SpawnFlash(Vector3 direction, Vector3 projectileOriginPosition, Quaternion projectileOriginOrientation)
        {
            if (WeaponDef.VisualEffects?.Flash == null)
                return null;

            Quaternion rotation = Quaternion.LookRotation(direction, projectileOriginOrientation * Vector3.up);
            GameObject flash = UnityEngine.Object.Instantiate(WeaponDef.VisualEffects?.Flash,
                projectileOriginPosition, rotation);
            return flash;
        }

        /// <summary>
        /// Smoke is parented to the origin transform, so it follows the muzzle.
        /// </summary>
        private GameObject SpawnSmoke(Transform projectileOrigin)
        {
            if (WeaponDef.VisualEffects?.Smoke == null)
                return null;
            return UnityEngine.Object.Instantiate(WeaponDef.VisualEffects?.Smoke, projectileOrigin);
        }

        /// <summary>
        /// Shell is spawned at the def's ejection point; a missing point logs a warning and spawns
        /// nothing.
        /// </summary>
        private GameObject SpawnShell()
        {
            if (WeaponDef.VisualEffects?.Shell == null)
                return null;

            Transform shellEjector = FindTransform(WeaponDef.VisualEffects?.ShellEjectionPoint);
            if (shellEjector == null)
            {
                Debug.LogWarning($"Weapon {WeaponDef.name} has a shell prefab but invalid shell ejection point ({WeaponDef.VisualEffects?.ShellEjectionPoint})");
                return null;
            }

            return UnityEngine.Object.Instantiate(WeaponDef.VisualEffects?.Shell, shellEjector.position, shellEjector.rotation);
        }

        /// <summary>
        /// Fires one live projectile: picks a muzzle, resolves and spreads the aim, plays shooting
        /// event and effects, activates the projectile, hints the camera and spends charges.
        /// </summary>
        internal Projectile FireProjectile(TacticalActor sourceActor, TacticalAbilityTarget target, ShootAbility shootAbility, string projectileOrigin, int projectileNumber)
        {
            // The payload's default origin set is used unless a non-empty origin name is passed.
            var projectileOrigins = ProjectileOrigins[GetDamagePayload().ProjectileOrigin];
            if (!String.IsNullOrEmpty(projectileOrigin))
                projectileOrigins = ProjectileOrigins[projectileOrigin];
            // Cycles muzzles by projectile number: with two tracks, projectiles 0, 1, 2 use tracks
            // 0, 1, 0.
            int projectileOriginIndex = projectileNumber % projectileOrigins.Length;
            var projectileOriginPosition = projectileOrigins[projectileOriginIndex].Position;
            if (WeaponDef.FireFromPredictedPosition)
                projectileOriginPosition = sourceActor.TacticalPerception.GetShotOrigin(this, sourceActor.Pos, target, projectileOrigin, projectileOriginIndex);
            Vector3 position = TargetPosition(target, projectileOriginPosition, false);

            float range = MaximumRange;
            if (target.Actor != null)
                range = TacticalNavigationComponent.ExtendRangeWithNavAgentRadius(range, target.Actor);

            if (range != float.PositiveInfinity && GetDamagePayload().DamageDeliveryType == DamageDeliveryType.DirectLine)
            {
                var normVector = (position - projectileOriginPosition).normalized;
                // Finite-range direct-line shots move the aim point to full range along the same
                // line.
                position = projectileOriginPosition + normVector * range;
            }

            // Spread is applied inside CreateTrajectory, using the ability's projectile spread
            // multiplier.
            var trajectory = CreateTrajectory(projectileOriginPosition, position, sourceActor: sourceActor, attackType: target.AttackType, spreadMiltuplier: shootAbility.ShootAbilityDef.ProjectileSpreadMultiplier);

            Vector3 origin;
            Vector3 direction;
            // Sampling at zero gives the launch point and initial direction used to orient the
            // flash and the spawned projectile.
            trajectory.Sample(0, out origin, out direction);

            if (WeaponDef.ShootingEvent != null)
            {
                TacActorEventContext tacActorEventContext = new TacActorEventContext(sourceActor, sourceActor, projectileOrigins[projectileOriginIndex].Transform, target);
                GameUtl.Game().GetComponent<EventusManager>().PlayEventDirect(WeaponDef.ShootingEvent, tacActorEventContext);
            }

            var rotation = projectileOrigins[projectileOriginIndex].Rotation;

            SpawnFlash(direction, projectileOriginPosition, rotation);
            SpawnSmoke(projectileOrigins[projectileOriginIndex].Transform);
            SpawnShell();

            Projectile projectile = Repo.Instantiate<Projectile>(GetDamagePayload().ProjectileVisuals, position: origin, rotation: Quaternion.LookRotation(direction));
            projectile.Activate(sourceActor, this, trajectory, shootAbility);

            // Synced attacks fire without a camera hint for each projectile.
            if (target.AttackType != AttackType.Synced)
            {
                sourceActor.CameraDirector.Hint(CameraDirectorHint.ProjectileFired, new TacOrbitCamDirectorParams
                {
                    Actor = sourceActor,
                    AbilityTarget = target,
                    Unmanaged = true,
                });
            }

            // Weapons with no charge maximum spend nothing but still raise the item's changed
            // notification.
            if (ChargesMax <= 0)
            {
                this.CommonItemData.ManuallyInvokeChanged();
                return projectile;
            }
            // Charges drop by the per-projectile cost on every projectile fired.
            this.CommonItemData.ModifyCharges(-AmmoChargesPerProjectile);
            return projectile;
        }

        /// <summary>
        /// Deflects the aim by a random angle within the spread, then rotates that deflection by a
        /// random 0 to 360 degree roll about the aim direction, so misses fall anywhere around the
        /// cone. The deflection comes from the shared data's mapping of a uniform random value; the
        /// console variable scales the spread.
        /// </summary>
        private Vector3 SpreadInCone(TacticalActor sourceActor, Vector3 origin, Vector3 aim, AttackType attackType, float spreadMuliplier)
        {
            Vector3 aimDirection = (aim - origin).normalized;
            Vector3 axis = Utl.Perpendicular(aimDirection);
            float spread = TacticalActor.ConsoleVar_WeaponSpread * GetWeaponSpread(attackType, spreadMuliplier, sourceActor.CharacterStats.Accuracy);
            aim = Quaternion.AngleAxis(UnityEngine.Random.Range(0.0f, 360f), aimDirection) * Quaternion.AngleAxis(sourceActor.SharedData.GetSpreadFromUniform(UnityEngine.Random.Range(0.0f, 1f), spread), axis) * (aim - origin);
            return origin + aim;
        }

        private Vector3 SpreadInRadius(TacticalActor sourceActor, Vector3 targetPosition, AttackType attackType, float spreadMultiplier)
        {
            // Random direction on the horizontal plane; the constant is 2 pi.
            float angle = UnityEngine.Random.Range(0f, 6.283185f);
            Vector3 direction = new Vector3(Mathf.Cos(angle), 0, Mathf.Sin(angle));
            // The shooter-to-target distance is passed so the def's distance curve can widen or
            // narrow area spread.
            float spread = GetWeaponSpread(attackType, spreadMultiplier, sourceActor.CharacterStats.Accuracy, (targetPosition - sourceActor.Pos).magnitude);
            // Taking the square root of the uniform value spreads hits evenly over the disc's area
            // rather than bunching them at the centre. Example: spread 2 and a random 0.25 give an
            // offset of 1.
            float distance = Mathf.Sqrt(UnityEngine.Random.Range(0f, 1f)) * spread;
            return targetPosition + distance * direction;
        }

        /// <summary>
        /// Product of the stun and proficiency factors. Example: a stunned, non-proficient actor
        /// with an incompetence multiplier of 1.5 gets 3.
        /// </summary>
        public float GetAllSpreadMultipliers(TacticalActor sourceActor)
        {
            return ActorIsStunnedMultiplier(sourceActor) * ClassProficiencyMultiplier(sourceActor);
        }

        public float ActorIsStunnedMultiplier(TacticalActor sourceActor)
        {
            // Being stunned doubles spread.
            if (sourceActor.IsStunned)
                return 2f;
            return 1f;
        }

        /// <summary>
        /// Proficient actors get 1 times a factor from the bonus proficiency accuracy stat;
        /// non-proficient actors get the def's incompetence multiplier and no bonus.
        /// </summary>
        public float ClassProficiencyMultiplier(TacticalActor sourceActor)
        {
            bool isProficient = sourceActor.IsProficientWithEquipment(this);
            BaseStat proficiencyMultiplier = sourceActor.CharacterStats.TryGetStat(BonusStatTarget.BonusProficiencyAccuracy);
            // A bonus of 0.2 gives a factor of 0.8; the clamp keeps it between 0 and 1, so a bonus
            // of 1 or more removes spread entirely.
            float proficiencyBonusAccuracy = proficiencyMultiplier != null && isProficient ? Mathf.Clamp01(1f - proficiencyMultiplier) : 1f;
            return (isProficient ? 1f : WeaponDef.IncompetenceAccuracyMultiplier) * proficiencyBonusAccuracy;
        }

        /// <summary>
        /// Line, cone and melee payloads spread by angle, parabola and sphere payloads spread by
        /// ground radius; any other type keeps the exact aim.
        /// </summary>
        private Vector3 SpreadTarget(TacticalActor sourceActor, Vector3 origin, Vector3 aim, AttackType attackType, float spreadMultiplier)
        {
            switch (GetDamagePayload().DamageDeliveryType)
            {
                case DamageDeliveryType.DirectLine:
                case DamageDeliveryType.Cone:
                case DamageDeliveryType.Melee:
                    return SpreadInCone(sourceActor, origin, aim, attackType, spreadMultiplier);
                case DamageDeliveryType.Parabola:
                case DamageDeliveryType.Sphere:
                    return SpreadInRadius(sourceActor, aim, attackType, spreadMultiplier);
                default:
                    return aim;
            }
        }

        /// <summary>
        /// Builds the flight path for one projectile. The source actor defaults to the holder;
        /// spread = false skips randomisation (TraceLineOfEffect uses this), otherwise the passed
        /// multiplier is combined with the stun and proficiency factors.
        /// </summary>
        private Trajectory CreateTrajectory(Vector3 origin, Vector3 target, bool spread = true, TacticalActor sourceActor = null, AttackType attackType = AttackType.Regular, float spreadMiltuplier = 1.0f)
        {
            if (sourceActor == null)
                sourceActor = TacticalActor;

            if (spread)
            {
                spreadMiltuplier *= GetAllSpreadMultipliers(sourceActor);
                target = SpreadTarget(sourceActor, origin, target, attackType, spreadMiltuplier);
            }

            Trajectory trajectory;
            switch (GetDamagePayload().DamageDeliveryType)
            {
                case DamageDeliveryType.DirectLine:
                case DamageDeliveryType.Cone:
                    trajectory = CreateLineTrajectory(origin, target, sourceActor);
                    break;
                case DamageDeliveryType.Parabola:
                case DamageDeliveryType.Sphere:
                    trajectory = CreateParabolicTrajectory(origin, target, sourceActor);
                    break;
                case DamageDeliveryType.Melee:
                    trajectory = CreateInstantTrajectory(origin, target);
                    break;
                default:
                    // Unsupported delivery types throw rather than produce a path.
                    throw new NotSupportedException("DamagePayload.DamageDeliveryType not supported for weapon " + WeaponDef.name);
            }
            return trajectory;
        }

        /// <summary>
        /// Line paths always run to full length, not to the aim point: to the map bounds when the
        /// payload asks for it or the range is infinite, otherwise along the aim direction for the
        /// bonus-adjusted range. Example: an aim 10 away with a 30 range ends 30 from the origin.
        /// </summary>
        private LineTrajectory CreateLineTrajectory(Vector3 origin, Vector3 target, TacticalActor sourceActor)
        {
            var targetVector = target - origin;

            if (GetDamagePayload().ExtendTrajectoryToMapBounds || float.IsInfinity(MaximumRange))
                ExtendToMapBounds(sourceActor, origin, ref targetVector);
            else
                targetVector = targetVector.normalized * GetDamagePayload().GetRangeByDeliveryType(_originData.Range, sourceActor.CharacterStats.BonusAttackRange);

            var trajectory = new LineTrajectory
            {
                Src = origin,
                Dst = origin + targetVector
            };

            return trajectory;
        }

        /// <summary>
        /// Parabolas end at the (spread) aim point unless the payload extends them to map bounds;
        /// the clip factor is 1 by default, or ExtendToMapBounds' tMax.
        /// </summary>
        private ParabolicTrajectory CreateParabolicTrajectory(Vector3 origin, Vector3 target,
            TacticalActorBase sourceActor)
        {
            var targetVector = target - origin;
            float clippedDstFactor = 1;
            if (GetDamagePayload().ExtendTrajectoryToMapBounds)
                clippedDstFactor = ExtendToMapBounds(sourceActor, origin, ref targetVector);
            var trajectory = new ParabolicTrajectory(origin, origin + targetVector,
                GetDamagePayload().ParabolaHeightToLengthRatio, clippedDstFactor);
            return trajectory;
        }

        /// <summary>
        /// Melee has no travel: the trajectory just joins origin and target.
        /// </summary>
        private InstantTrajectory CreateInstantTrajectory(Vector3 origin, Vector3 target)
        {
            var trajectory = new InstantTrajectory
            {
                Source = origin,
                Destination = target
            };
            return trajectory;
        }

        /// <summary>
        /// Clip box is the map bounds box with a 10-unit vertical offset applied by expansion and
        /// then to its minimum corner.
        /// </summary>
        private AABB GetTrajectoryClipAABB(TacticalActorBase sourceActor)
        {
            Box bounds = sourceActor.Map.BoundsBox;
            AABB clipAABB = bounds.AABB;

            Vector3 up = UnityEngine.Vector3.up * 10f;
            clipAABB = clipAABB.Expanded(up);
            clipAABB.Min += up;
            return clipAABB;
        }

        /// <summary>
        /// IntersectLine reports where the segment enters and exits the clip box as multiples of
        /// targetVector; scaling by tMax puts the endpoint on the exit face. Example: tMax 3
        /// triples the vector. If the box is missed or lies behind the origin, the vector is left
        /// as is and only a log is written; tMax is returned either way.
        /// </summary>
        private float ExtendToMapBounds(TacticalActorBase sourceActor, Vector3 origin, ref Vector3 targetVector)
        {
            GetTrajectoryClipAABB(sourceActor).IntersectLine(origin,
                origin + targetVector, out float tMin, out float tMax);
            if (tMin <= tMax && tMax > 0)
            {
                targetVector *= tMax;
            } else
            {
                UnityEngine.Debug.Log("Shooting outside of map bounds detected, cannot extend trajectory");
            }
            return tMax;
        }

        /// <summary>
        /// After IK updates, copies each projectile origin track's world position and rotation into
        /// the track, where FireProjectile reads them.
        /// </summary>
        public override void UpdateValuesFromIK()
        {
            base.UpdateValuesFromIK();
            if (ProjectileOrigins != null)
            {
                foreach (var projectileOrigin in ProjectileOrigins)
                    foreach (var track in projectileOrigin.Value)
                    {
                        track.Position = track.Transform.position;
                        track.Rotation = track.Transform.rotation;
                    }
            }
        }

        /// <summary>
        /// Runs the attack through ProjectileLogic for prediction. The aim point is resolved once,
        /// then each projectile gets its own spread trajectory, for ProjectilesPerShot times the
        /// attack's shot count.
        /// </summary>
        public void SimulateFire(Vector3 projectileOrigin, TacticalAbilityTarget target, DamagePredictor predictor, bool simulation, float projectileSpreadMultiplier)
        {
            Vector3 position = TargetPosition(target, projectileOrigin, simulation);
            int projectilesCount = ProjectilesPerShot * GetNumberOfShots(target.AttackType);
            for (int projectileNumber = 0; projectileNumber < projectilesCount; projectileNumber++)
            {
                var trajectory = CreateTrajectory(projectileOrigin,
                    position,
                    attackType: target.AttackType,
                    spreadMiltuplier: projectileSpreadMultiplier);
                var logic = new ProjectileLogic(predictor, TacticalActor, predictor.Weapon.GetDamagePayload());
                logic.Activate(trajectory);
            }
        }

        /// <summary>
        /// Leads a target moving in a straight line: solves |D + V t| = s t, that is (V·V − s²) t²
        /// + 2 (D·V) t + D·D = 0, and returns the target position at the first usable time. A
        /// stationary target gives t = ±|D|/s, so the unchanged target position comes back.
        /// </summary>
        private static Vector3 PredictLinear(Vector3 projectileOrigin, float projectileVelocity, Vector3 targetOrigin, Vector3 targetVelocity)
        {
            // A near-zero projectile speed cannot be led, so the current target position is used.
            if (projectileVelocity < Mathf.Epsilon)
                return targetOrigin;
            var fromLaunchToTarget = targetOrigin - projectileOrigin;
            float a = Vector3.Dot(targetVelocity, targetVelocity) - projectileVelocity * projectileVelocity;
            float b = 2f * Vector3.Dot(fromLaunchToTarget, targetVelocity);
            float c = Vector3.Dot(fromLaunchToTarget, fromLaunchToTarget);
            float result1, result2;
            // No real root, or only negative times, means the projectile cannot catch the target;
            // it then aims at the current position.
            if (Utl.SolveQuadratic(a, b, c, out result1, out result2) < 1 || result1 < 0f && result2 < 0f)
                return targetOrigin;
            var time = result1 >= 0f ? result1 : result2;
            return targetOrigin + time * targetVelocity;
        }

        /// <summary>
        /// Finds the nearest single blocking hit, ignoring the holder and actors that are not
        /// visible. Cone payloads pass through characters; all other payloads also stop at them.
        /// </summary>
        private PhysicsCast GetLineOfEffectCast()
        {
            if (_lineOfEffectCast == null)
            {
                _lineOfEffectCast = new PhysicsCast();
                _lineOfEffectCast.SetOrderByDistance();
                _lineOfEffectCast.SingleResult = true;
                _lineOfEffectCast.FilterPredicate = TacticalMap.IgnoreMeAndNonVisibleActors(TacticalActor);
                _lineOfEffectCast.LayerMask = (int)UnityLayers.BlockingAll;
                if (GetDamagePayload().DamageDeliveryType != DamageDeliveryType.Cone)
                    _lineOfEffectCast.LayerMask |= (int)UnityLayers.Characters;
            }
            return _lineOfEffectCast;
        }

        /// <summary>
        /// For parabolic paths, returns a sphere whose radius is the farthest distance of the arc
        /// from the chord p1 to p2 (cross-product magnitude over chord length), so a segment cast
        /// covers the arc's bulge. Example: chord (4,0,0) and peak offset (2,1,0) give 4 / 4 = 1.
        /// Other paths return null and cast a plain line.
        /// </summary>
        private Sphere? GetLineOfEffectCastSphere(Trajectory trajectory, Vector3 p1, Vector3 p2)
        {
            if (!(trajectory is ParabolicTrajectory))
                return null;
            var parabolicTrajectory = (ParabolicTrajectory)trajectory;
            Vector3 peakPos = parabolicTrajectory.GetFarthestPointFromSegment(p1, p2);
            Vector3 a = p2 - p1;
            Vector3 blastPos = peakPos - p1;
            float radius = Mathf.Abs(Vector3.Cross(a, blastPos).magnitude) / a.magnitude;
            _lineOfEffectCastSphere.r = radius;
            return _lineOfEffectCastSphere;
        }

        /// <summary>
        /// Returns the first obstacle along the unspread trajectory from origin to aim, or null
        /// when it is clear.
        /// </summary>
        public CastResult? TraceLineOfEffect(Vector3 origin, Vector3 aim, bool isSimulation)
        {
            Trajectory trajectory = CreateTrajectory(origin, aim, false);

            float distance = (aim - origin).magnitude;
            // Instant paths are checked in one step; moving projectiles are stepped by the
            // distance they cover in one fixed timestep.
            float step = trajectory is InstantTrajectory ? distance : GetDamagePayload().GetSpeed(isSimulation, distance) * (float)Timing.FixedDelta;
            var cast = GetLineOfEffectCast();
            cast.Results.Clear();

            Vector3 startPoint, startDirection;
            trajectory.Sample(0, out startPoint, out startDirection);
            // A tiny sphere at the launch point catches origins that start inside geometry before
            // any segment is traced.
            cast.SetOverlap(Vector3.zero);
            cast.Sphere = new Sphere(startPoint, .01f);
            if (cast.Cast())
                return cast.Results[0];

            cast.Sphere = null;
            // Each traced segment is cast as a line, thickened by the arc sphere in simulation;
            // the callback returns false once a cast hits.
            TrajectoryUtil.Trace(trajectory, step, (TrajectoryPoint p0, TrajectoryPoint p1) =>
            {
                cast.Sphere = null;
                if (isSimulation)
                    cast.Sphere = GetLineOfEffectCastSphere(trajectory, p0.Position, p1.Position);
                cast.SetLine(p0.Position, p1.Position);
                return !cast.Cast();
            }, distance);
            if (cast.Results.Count > 0)
                return cast.Results[0];
            return null;
        }

        /// <summary>
        /// Visible body parts of the target, limited to the weapon's group and shuffled when the
        /// def asks for random order; actors without a body state give an empty sequence.
        /// </summary>
        public IEnumerable<BodyPartAspect> GetTargetBodyParts(TacticalActorBase targetActor)
        {
            var characterBodyState = targetActor.GetComponent<CharacterBodyState>();
            if (characterBodyState != null)
            {
                var bodyparts = characterBodyState.GetVisibleBodyparts();
                // Limits the parts to the weapon's body-part group; a weapon with no group targets all of them.
                if (WeaponDef.TargetBodyPartGroup != BodyPartGroup.None)
                    bodyparts = bodyparts.Where(p => p.BodyPartAspectDef.Group == WeaponDef.TargetBodyPartGroup);
                // Random order shuffles a copied list; otherwise the sequence stays lazy and is
                // evaluated when enumerated.
                if (WeaponDef.TargetBodyPartsOrder == TargetOrderType.RandomOrder)
                {
                    List<BodyPartAspect> shuffled = bodyparts.ToList<BodyPartAspect>();
                    shuffled.Shuffle<BodyPartAspect>();
                    bodyparts = shuffled;
                }
                return bodyparts;
            }
            return Enumerable.Empty<BodyPartAspect>();
        }

        /// <summary>
        /// Builds a regular attack against one damage receiver and returns it only if perception
        /// finds a shoot position, which is written into the target. No range check is done here;
        /// targetData only supplies the horizontal-only flag.
        /// </summary>
        public TacticalAbilityTarget GetShootTarget(IDamageReceiver target, Vector3 destinationPosition, Vector3? shooterPosition = null, TacticalTargetData targetData = null)
        {
            if (targetData == null)
                targetData = _originData;

            var shooterPos = shooterPosition ?? this.TacticalActor.Pos;
            var testedTarget = new TacticalAbilityTarget(target.GetActor(), AttackType.Regular);
            testedTarget.DamageReceiver = target;
            testedTarget.PositionToApply = destinationPosition;
            testedTarget.TacticalItem = target as TacticalItem;
            if (testedTarget.TacticalItem == null && target is ItemSlot itemSlot)
                testedTarget.TacticalItem = itemSlot.GetAllDirectItems().FirstOrDefault(item => item.IsVisible);
            if (this.TacticalActor.TacticalPerception.GetBestShootPositionFor(shooterPos, this, testedTarget, out testedTarget.ShootFromPos, targetData.HorizontalRangeOnly))
                return testedTarget;

            return null;
        }

        /// <summary>
        /// First target produced by GetShootTargets, or null when none pass.
        /// </summary>
        public TacticalAbilityTarget GetShootTarget(TacticalAbilityTarget target, Vector3? shooterPosition = null, TacticalTargetData targetData = null)
        {
            return GetShootTargets(target, shooterPosition, targetData).FirstOrDefault();
        }

        /// <summary>
        /// Lazy iterator: no checks run until the caller enumerates. Dead actors, targets nearer
        /// than MinRange, and targets out of range yield nothing; otherwise it yields one target,
        /// the nearest structural receiver, or each shootable body part.
        /// </summary>
        public IEnumerable<TacticalAbilityTarget> GetShootTargets(TacticalAbilityTarget target, Vector3? shooterPosition = null, TacticalTargetData targetData = null)
        {
            if (target.Actor != null && target.Actor.IsDead)
            {
                yield break;
            }

            if (targetData == null)
                targetData = _originData;
            var shooterPos = shooterPosition ?? this.TacticalActor.Pos;
            Vector3 aim = target.GetActorOrWorkingPosition();
            var diff = aim - shooterPos;
            var range = targetData.Range;
            var distance = diff.magnitude;
            if (distance < targetData.MinRange)
                yield break;
            if (target.GetTargetActor() != null)
                range = TacticalNavigationComponent.ExtendRangeWithNavAgentRadius(range, target.GetTargetActor());
            bool inRange = distance <= range;
            if (!inRange && targetData.HorizontalRangeOnly)
                inRange = Vector3.Distance(Utl.SetY(shooterPos, aim.y), aim) <= range;
            if (!inRange)
            {
                yield break;
            }

            var testedTarget = new TacticalAbilityTarget(target);
            testedTarget.DamageReceiver = target.Actor;

            // Cover direction is only computed when there is a horizontal offset, since a purely
            // vertical difference has no horizontal direction.
            if (!Utl.IsZero(diff.x) || !Utl.IsZero(diff.z))
            {
                testedTarget.CoverDirection = this.TacticalActor.TacticalPerception.GetCoverDirection(shooterPos, diff);
            }

            // The lock spans the yields below, so it stays active while the caller iterates and is
            // released when enumeration ends or the enumerator is disposed.
            using (new MultiForceDummyTargetableLock(TacticalActor.Map.GetActors<TacticalActor>()))
            {
                // if target is not a body: for structural: check all damage receivers by distance, otherwise: shoot to the exact damage receiver
                if (testedTarget.Actor == null ||
                    testedTarget.TacticalItem != null ||
                    testedTarget.Equipment != null)
                {
                    if (CheckShootTarget(testedTarget, shooterPos, targetData.HorizontalRangeOnly))
                        yield return testedTarget;
                    yield break;
                }
                else if (testedTarget.Actor is StructuralTarget structuralTarget)
                {
                    TacticalAbilityTarget structuralTargetTarget = null;
                    float structuralDamageReceiverDistanceSqr = default;
                    foreach (IDamageReceiver damageReceiver in structuralTarget.GetDamageReceivers())
                    {
                        testedTarget.DamageReceiver = damageReceiver;
                        if (CheckShootTarget(testedTarget, shooterPos, targetData.HorizontalRangeOnly))
                        {
                            var currentDistnaceSqr = (damageReceiver.GetAimPoint().position - shooterPos).sqrMagnitude;
                            // Keeps the passing receiver whose aim point is nearest by squared
                            // distance; a copy is stored because testedTarget keeps being mutated.
                            if (structuralTargetTarget == null || currentDistnaceSqr < structuralDamageReceiverDistanceSqr)
                            {
                                structuralTargetTarget = new TacticalAbilityTarget(testedTarget);
                                structuralDamageReceiverDistanceSqr = currentDistnaceSqr;
                            }
                        }
                    }
                    if (structuralTargetTarget != null)
                        yield return structuralTargetTarget;
                    yield break;
                }
                else
                {
                    // Each body part that passes yields a copy, because testedTarget is reused for
                    // the next part.
                    IEnumerable<BodyPartAspect> visibleBodyparts = GetTargetBodyParts(testedTarget.Actor);
                    foreach (BodyPartAspect bodyPart in visibleBodyparts)
                    {
                        testedTarget.TacticalItem = bodyPart.OwnerItem;
                        testedTarget.DamageReceiver = bodyPart.OwnerItem;
                        if (CheckShootTarget(testedTarget, shooterPos, targetData.HorizontalRangeOnly))
                            yield return new TacticalAbilityTarget(testedTarget);
                    }
                }
            }
        }

        /// <summary>
        /// Before dropping, turns off aiming if this weapon is the actor's selected aim-IK
        /// equipment; the caller's original override actor is forwarded to the base Drop.
        /// </summary>
        public override InventoryComponent Drop(ComponentSetDef itemContainerDef, TacticalActor overrideActor = null)
        {
            var actor = overrideActor;
            if (actor == null)
                actor = TacticalActor;
            if (EquipmentDef.UseAimIK && actor.Equipments != null && actor.Equipments.SelectedEquipment == this)
                actor.AimEnable(false);
            return base.Drop(itemContainerDef, overrideActor);
        }

        /// <summary>
        /// Runs perception in simulation mode and writes the chosen shoot position into the target.
        /// </summary>
        protected bool CheckShootTarget(TacticalAbilityTarget testedTarget, Vector3 shooterPos, bool horizontalRangeOnly)
        {
            return TacticalActor.TacticalPerception.GetBestShootPositionFor(shooterPos, this, testedTarget, out testedTarget.ShootFromPos, horizontalRangeOnly, simulation: true);
        }

        /// <summary>
        /// Prepares the camera for a shot; position-targeting weapons skip this entirely.
        /// </summary>
        public void PrepareToShootCameraAndObstructs(TacticalAbilityTarget targetData)
        {
            if (WeaponDef.CheckTargets(TargetResult.Position))
            {
                return;
            }

            if (targetData.AttackType == AttackType.ReturnFire)
            {
                // For return fire, removes the pending ability-activated camera item when it
                // belongs to a shoot ability whose def asks for that removal on return fire.
                TacticalActor.CameraDirector.DirectorState.PopStateItem(item =>
                {
                    bool isAbilityActivatedHint = item.Hint == CameraDirectorHint.AbilityActivated;
                    if (!isAbilityActivatedHint)
                        return false;
                    TacAbilityDirectorParams tacDirectorParams = item.Params as TacAbilityDirectorParams;
                    bool isShootAbilityActivated = tacDirectorParams?.Ability is ShootAbility;
                    if (!isShootAbilityActivated || tacDirectorParams == null)
                        return false;
                    ShootAbility fireAbility = tacDirectorParams.Ability as ShootAbility;
                    return fireAbility != null && fireAbility.ShootAbilityDef.RemoveCameraDirectorHintOnReturnFire;
                });
            }

            TacticalActor.CameraDirector.Hint(CameraDirectorHint.Shoot, new TacOrbitCamDirectorParams
            {
                Actor = this.TacticalActor,
                AbilityTarget = targetData
            });
        }

        /// <summary>
        /// Movement settings for getting into firing position; the move costs no action points and
        /// leaves animator parameters set.
        /// </summary>
        public NavigationSettings GetFireStartNavigationSettings(TacticalAbilityTarget targetData, bool stepOutNeeded)
        {
            NavigationSettings navigationSettings = new NavigationSettings();
            navigationSettings.CostsAPToActor = false;
            navigationSettings.UpdateNavigationPerceptionRange = false;
            navigationSettings.SkipCarveOnEnd = true;
            navigationSettings.ClearAnimatorParamsWhenDone = false;
            // Stepping out keeps the off-grid position, uses the step-out path processor and can
            // trigger overwatch; an in-place start skips uncarving, uses the fire-start processor
            // and does not.
            if (stepOutNeeded)
            {
                navigationSettings.SnapToGridOnFinish = false;
                navigationSettings.SetPathProcessors(new StepOutPathProcessor(targetData));
                navigationSettings.TriggerOverwatch = true;
            }
            else
            {
                navigationSettings.SkipUncarveOnStart = true;
                navigationSettings.SetPathProcessors(new FireStartProcessor(targetData));
                navigationSettings.TriggerOverwatch = false;
            }
            return navigationSettings;
        }

        /// <summary>
        /// Turns aim IK on or off for this shot and points it at the target when needed; returns
        /// whether aim IK is active. Weapons without aim IK or a null target disable it and return
        /// false.
        /// </summary>
        public bool TrySetupAimIK(TacticalAbilityTarget targetData)
        {
            if (!EquipmentDef.UseAimIK
                || targetData == null
                )
            {
                this.TacticalActor.AimEnable(false);
                return false;
            }
            var needAimIK = ShouldUseAimIK(targetData.ShootFromPos, targetData.GetWorkingPosition());
            this.TacticalActor.AimEnable(needAimIK);
            if (needAimIK)
                SetAimIKTarget(this.TacticalActor.AimIK, targetData);
            return needAimIK;
        }


        /// <summary>
        /// Coroutine that fades the aim IK weight to zero over roughly duration times the current
        /// weight, then disables aiming. Example: duration 0.5 and weight 0.6 start the counter at
        /// 0.3, so the first frame sets about 0.6 and it reaches zero after about 0.3 seconds.
        /// </summary>
        public IEnumerator<NextUpdate> TryDisableAimIKCrt(float duration)
        {
            if (EquipmentDef.UseAimIK && this.EquipmentComponent)
            {
                float currentAimWeight = duration * this.TacticalActor.AimIK.solver.IKPositionWeight;
                // in some cases there is just no current weight, so no need to lerp
                if (currentAimWeight > 1e-5)
                {
                    while (true)
                    {
                        currentAimWeight -= Timing.Delta;
                        float aimLerp = (Mathf.Max(currentAimWeight, 0)) / duration;

                        this.TacticalActor.AimIK.solver.IKPositionWeight = aimLerp;
                        if (aimLerp <= 1e-5)
                            break;
                        yield return NextUpdate.NextFrame;
                    }

                }
                // Aiming is disabled whenever the weapon uses aim IK and has an equipment
                // component, even if no fade was needed.
                this.TacticalActor.AimEnable(false);
            }
        }

        /// <summary>
        /// Moves the actor's aim IK target transform to the target's working position.
        /// </summary>
        public void SetAimIKTarget(AimIK aimIK, TacticalAbilityTarget target)
        {
            aimIK.solver.target = TacticalActor.GetAimIKTargetTransform(aimIK);
            aimIK.solver.target.position = target.GetWorkingPosition();
        }

        /// <summary>
        /// Coroutine that waits frame by frame until no fired projectile is active and then invokes
        /// the callback once; an empty list invokes it on the first step.
        /// </summary>
        public IEnumerator<NextUpdate> WaitForProjectilesToHit(List<Projectile> projectilesFired, Action onProjectilesHit)
        {
            while (projectilesFired.Any(p => p.IsActive))
            {
                yield return NextUpdate.NextFrame;
            }
            onProjectilesHit.Invoke();
        }

        /// <summary>
        /// An attack is silent if the weapon's tags include the silent tags, the actor carries
        /// them, or the ability itself is silent.
        /// </summary>
        public bool IsAttackSilent(TacticalActorBase tacticalActorBase, IAttackAbility attackAbility = null)
        {
            var silentTags = tacticalActorBase.SharedData.SharedGameTags.SilentTags;
            return WeaponDef.Tags.ContainsSubset(silentTags) || tacticalActorBase.HasGameTags(silentTags) || (attackAbility != null && attackAbility.IsSilent);
        }

        /// <summary>
        /// Expands one target into totalShots targets. Rage bursts sweep from the first to the
        /// second multi-target position (so at least two are needed) with Vector3.Slerp; other
        /// attacks repeat the same target reference. Example: 5 shots over a distance of 8 give a
        /// step of 2 and fractions 0, 0.25, 0.5, 0.75, 1.
        /// </summary>
        public TacticalAbilityTarget GetBurstTargets(TacticalAbilityTarget abilityTarget, int totalShots)
        {
            TacticalAbilityTarget result = new TacticalAbilityTarget();
            result.MultiAbilityTargets = new List<TacticalAbilityTarget>(totalShots);
            if (abilityTarget.AttackType == AttackType.RageBurst)
            {
                var pos1 = abilityTarget.MultiAbilityTargets[0].PositionToApply;
                var pos2 = abilityTarget.MultiAbilityTargets[1].PositionToApply;
                float distance = (pos2 - pos1).magnitude;
                float stepDistance = totalShots > 1 ? distance / (totalShots - 1) : 0f;
                if (distance == 0) distance = 1E-05f;
                for (int i = 0; i < totalShots; i++)
                {
                    TacticalAbilityTarget burstTarger = new TacticalAbilityTarget(abilityTarget);
                    burstTarger.PositionToApply = Vector3.Slerp(pos1, pos2, i * stepDistance / distance);
                    result.MultiAbilityTargets.Add(burstTarger);
                }
            }
            else
            {
                for (int i = 0; i < totalShots; i++)
                {
                    result.MultiAbilityTargets.Add(abilityTarget);
                }
            }
            return result;
        }

        public DamagePayload GetDamagePayload() => WeaponDef.DamagePayload;
        /// <summary>
        /// Damage uses the holder's bonus attack damage; with no holder a null bonus is passed.
        /// </summary>
        public float GetDamage() => GetDamagePayload().GenerateDamageValue(TacticalActor?.CharacterStats.BonusAttackDamage);
        public float GetMaxRange() => MaximumRange;
        public Weapon TryGetWeapon() => this;
        public TacticalActor GetTacticalActor() => TacticalActor;
        public int GetProjectilesPerShot() => GetDamagePayload().GenerateProjectilesPerShot(TacticalActor?.CharacterStats.BonusProjectilesPerShot);
        /// <summary>
        /// Recomputes range every call and returns the shared _originData instance, which also
        /// changes MaximumRange. Throwables use throwing range; other weapons use the base range
        /// with the actor's bonus, times the ability's multiplier.
        /// </summary>
        public TacticalTargetData GetWeaponOriginTargetingData(ShootAbilityDef shootAbilityDef)
        {
            _originData.Range = IsThrowable ? GetThrowingRange(shootAbilityDef.ProjectileRangeMultiplier) : GetDamagePayload().GetRangeByDeliveryType(_baseOriginRange, TacticalActor.CharacterStats.BonusAttackRange) * shootAbilityDef.ProjectileRangeMultiplier;
            return _originData;
        }

        /// <summary>
        /// Resets the target data range from the payload's area radius and returns the shared
        /// instance.
        /// </summary>
        public TacticalTargetData GetWeaponTargetsTargetingData(ShootAbilityDef shootAbilityDef)
        {
            _targetsData.Range = GetDamagePayload().GetAreaRadiusByDeliveryType(float.PositiveInfinity);
            return _targetsData;
        }

        /// <summary>
        /// Throwing range is endurance times the actor def's multiplier, divided by this item's
        /// weight, times the ability multiplier, plus the bonus range stat applied to that base.
        /// Example: endurance 20, multiplier 1.5, weight 3, range multiplier 1 gives 10 plus the
        /// bonus.
        /// </summary>
        private float GetThrowingRange(float rangeMultiplier)
        {
            float value = TacticalActor.CharacterStats.Endurance * TacticalActor.TacticalActorDef.EnduranceToThrowMultiplier;
            float extendBy = TacticalActor.CharacterStats.BonusAttackRange.CalcModValueBasedOn(value);
            return value / Weight * rangeMultiplier + extendBy;
        }

        /// <summary>
        /// Replaces the item's default action clip with the shoot pose from its shoot anim action;
        /// no action returns quietly, while an action without a clip logs an error.
        /// </summary>
        public void ActivateEquipmentShootingClips()
        {
            var equipmentShootAction = EquipmentDef.TacticalItemAnimations.TryGetAnimAction<TacItemShootAnimActionDef>(this);
            if (!equipmentShootAction)
                return;

            var animationClip = equipmentShootAction.ShootPose;
            if (!animationClip)
            {
                Debug.LogError($"Equipment {this} has equipment shoot anim action, but the clips is not set");
                return;
            }

            SideAnimatorOverrides[EquipmentDef.TacticalItemAnimations.DefaultActionClip] = animationClip;
            SideAnimatorOverrides.ApplyOverrides();
        }
    }
}
