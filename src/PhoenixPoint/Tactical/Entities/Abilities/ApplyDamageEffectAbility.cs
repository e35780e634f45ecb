/*
 * Delivers a configured damage payload from the acting actor's own position rather than a chosen
 * target, optionally after playing the action animation. Activation runs ApplyDamageEffectCrt, and
 * damage previews call the same ApplyDamagePayload with a predictor, so real hits and simulations
 * share one code path. Damage, range and projectile count come from the def's payload combined
 * with the actor's bonus stats, and they are exposed through the IDamageDealer and IAttackAbility
 * members.
 */
using Base;
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Entities.Effects;
using Base.Entities.Statuses;
using Base.Levels;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Tactical;
using PhoenixPoint.Tactical.AI;
using PhoenixPoint.Tactical.AI.Considerations;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Weapons;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
    public class ApplyDamageEffectAbility : TacticalAbility, IDamageDealer, IAttackAbility
    {
        public ApplyDamageEffectAbilityDef ApplyDamageEffectAbilityDef => BaseDef as ApplyDamageEffectAbilityDef;

        /// <summary>
        /// For actors of the viewing faction this is always true and never depends on GetTargets;
        /// other actors need at least one target.
        /// </summary>
        public override bool HasValidTargets => TacticalActorBase.IsFromViewerFaction || GetTargets().Any();
        public override bool SimulatesDamage => true;
        public override bool MultipleTargetSimulation => ApplyDamageEffectAbilityDef.MultipleTargetSimulation;

        public override void Activate(object parameter = null)
        {
            base.Activate(parameter);
            PlayAction(ApplyDamageEffectCrt, parameter);
        }

        public override void Simulate(TacticalAbilityTarget target, DamagePredictor predictor)
        {
            ApplyDamagePayload(predictor);
        }

        public override IEnumerable<TacticalAbilityTarget> GetSimulationTargetActors()
        {
            // The range is set on a clone of the target data, and actors are then searched from
            // the acting actor's position.
            var tacticalTargetData = TargetsTargetData.Clone();
            tacticalTargetData.Range = this.GetMaxRange();
            return GetTargetActors(tacticalTargetData, TacticalActorBase, TacticalActorBase.Pos);
        }

        private IEnumerator<NextUpdate> ApplyDamageEffectCrt(PlayingAction action)
        {
            if (ApplyDamageEffectAbilityDef.ShouldPlayAnimation)
            {
                yield return Timing.Call(DoActionAnimation(true));
                yield return Timing.Call(WaitForActionAnimationEnd());
            }

            // Holds a MultiForceTargetableLock over every actor on the map while the payload is
            // applied; the lock is disposed at the end of the using block.
            using (new MultiForceTargetableLock(TacticalActorBase.Map.GetActors<TacticalActorBase>()))
            {
                ApplyDamagePayload();
            }
        }

        private void ApplyDamagePayload(DamagePredictor predictor = null)
        {
            // For example, an actor at (5,0,5) with an offset of (0,1,0) sends the damage from
            // (5,1,5).
            var damageOrigin = TacticalActorBase.Pos + ApplyDamageEffectAbilityDef.EffectPositionOffset;

            EffectTarget effectActor = new EffectTarget
            {
                Position = damageOrigin,
                GameObject = TacticalActorBase.gameObject,
                Param = new DamageEffect.Params()
                {
                    DamageOrigin = damageOrigin,
                    CharactersToIgnore = Base.Global.Enumerate(TacticalActorBase).ToArray()
                }
            };

            GetDamagePayload().ApplyDamagePayload(default, default, this, predictor, effectActor);
            // The extra actor effect is applied only in real play, never during prediction, and
            // only when the def sets one.
            if (predictor == null && TacticalActorBase != null && ApplyDamageEffectAbilityDef.EffectToApplyOnActor != null)
                Effect.Apply(Repo, ApplyDamageEffectAbilityDef.EffectToApplyOnActor, effectActor);
        }

        public float GetDamage() { return GetDamagePayload().GenerateDamageValue(TacticalActor?.CharacterStats.BonusAttackDamage); }

        public float GetMaxRange() { return GetDamagePayload().GetAbilityMaxRangeByDeliveryType(OriginTargetData.Range, TacticalActor?.CharacterStats.BonusAttackRange); }

        public int GetProjectilesPerShot() { return GetDamagePayload().GenerateProjectilesPerShot(TacticalActor?.CharacterStats.BonusProjectilesPerShot); }

        public DamagePayload GetDamagePayload() => ApplyDamageEffectAbilityDef.DamagePayload;

        public Weapon TryGetWeapon() => Source as Weapon;

        public TacticalActor GetTacticalActor() => TacticalActor;

        /// <summary>
        /// True only when the skill tags contain every tag in the shared silent tag set.
        /// </summary>
        public bool IsSilent => ApplyDamageEffectAbilityDef.SkillTags
            .ContainsSubset(TacticalActorBase.SharedData.SharedGameTags.SilentTags);

        /// <summary>
        /// attackType is not used. Returns the first target from GetTargets whose actor matches, or
        /// null if none matches.
        /// </summary>
        public TacticalAbilityTarget GetAttackActorTarget(TacticalActorBase actor, AttackType attackType)
        {
            foreach (TacticalAbilityTarget target in GetTargets())
            {
                if (target.GetTargetActor() == actor)
                {
                    return target;
                }
            }

            return null;
        }
    }
}
