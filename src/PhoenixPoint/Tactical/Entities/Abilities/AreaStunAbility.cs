/*
 * Delivers a stun-style damage payload outward from the owner's position, with strength that falls
 * off with distance and with walls in between. GetTargets predicts who will be stunned by casting
 * a line from the owner to each candidate, counting wall hits and comparing the attenuated damage
 * with the candidate's threshold stat. Activate applies the same payload for real, and Simulate
 * sends it into a damage predictor. The owner is always excluded from the payload, and allies are
 * too when IgnoreAllies is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Core;
using Base.Defs;
using Base.Entities.Statuses;
using Base.Levels;
using Base.UI.MessageBox;
using Base.Utils.Maths;
using PhoenixPoint.Common;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Tactical;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.DamageKeywords;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Tactical.Entities.Weapons;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.View.ViewModules;
using UnityEngine;
using Base.Entities.Effects;




namespace PhoenixPoint.Tactical.Entities.Abilities
{
    public class AreaStunAbility : TacticalAbility, IDamageDealer, IAttackAbility
    {
        /// <summary>
        /// Built in Init and reused by every WillStunActor call, which sets a new line before each
        /// cast.
        /// </summary>
        private PhysicsCast _cast;

        public AreaStunAbilityDef AreaStunAbilityDef => (BaseDef as AreaStunAbilityDef);

        public override bool ShouldDisplay => true;

        /// <summary>
        /// Always reports valid targets, so availability does not depend on anyone being in range.
        /// </summary>
        public override bool HasValidTargets => true;

        public override void Init(BaseDef def, DefRepository repo)
        {
            base.Init(def, repo);
            // Casts against the wall layers, collecting all hits sorted by distance rather than
            // only the first, so Results.Count gives the number of wall hits along the line.
            _cast = new PhysicsCast
            {
                LayerMask = UnityLayers.WallsAllMask
            };
            _cast.SingleResult = false;
            _cast.SetOrderByDistance();
        }

        public override void Activate(object parameter = null)
        {
            base.Activate(parameter);
            PlayAction(AreaStunCrt, parameter);
        }
        
        public override void Simulate(TacticalAbilityTarget target, DamagePredictor predictor)
        {
            // Uses the same payload as a real activation, but routes it into the predictor.
            ApplyDamagePayload(predictor);
        }

        private IEnumerator<NextUpdate> AreaStunCrt(PlayingAction action)
        {
            yield return Timing.Call(DoActionAnimation());
            // The lock covers every actor on the map and is released when the using block ends,
            // right after the payload is applied.
            using (new MultiForceTargetableLock(TacticalActorBase.Map.GetActors<TacticalActorBase>()))
            {
                ApplyDamagePayload();
            }
            yield return Timing.Call(WaitForActionAnimationEnd());
        }

        public override IEnumerable<TacticalAbilityTarget> GetTargets(TacticalTargetData targetData, TacticalActorBase sourceActor, Vector3 sourcePosition)
        {
            // Defaults are a Health-based check with the generated damage and a multiplier of 1; a
            // stun keyword in a keyword-flow payload replaces all three.
            float maxDamage = GetDamage();
            float maxRange = GetMaxRange();
            Vector3 damageOrigin = GetDamageOrigin();
            string targetStatName = StatModificationTarget.Health.ToString();
            float statMultiplier = 1.0f;
            if (GetDamagePayload().KeywordFlow)
            {
                var keywordPair = GetDamagePayload().DamageKeywords.FirstOrDefault
                    (pair => pair.DamageKeywordDef is StunDamageKeywordDataDef);
                if (keywordPair != null)
                {
                    StunDamageKeywordDataDef stunKeyword = (StunDamageKeywordDataDef)keywordPair.DamageKeywordDef;
                    // Example: keyword value 10 with ValueMultiplier 2 gives maxDamage 20; with
                    // StatValueThreshold 0.5, a target whose stat is 30 needs more than 15
                    // attenuated damage to be listed.
                    maxDamage = keywordPair.Value * stunKeyword.ValueMultiplier;
                    targetStatName = stunKeyword.TargetStat.ToString();
                    statMultiplier = stunKeyword.StatValueThreshold;
                }
            }
            return base.GetTargets(targetData, sourceActor, sourcePosition).Where(x => {
                // The distance point is either the actor's position or its aim point closest to
                // the damage origin.
                Vector3 point = AreaStunAbilityDef.StunDamageTypeEffectDef.UseActorPositionForDistanceChecks ? x.Actor.Pos : x.Actor.GetAimPoints().OrderBy(ap => (ap.position - damageOrigin).magnitude).FirstOrDefault().position;
                return WillStunActor(x.Actor, damageOrigin, point, maxDamage, maxRange, targetStatName, statMultiplier);
            });
        }

        /// <summary>
        /// Counts wall hits between origin and target, lets the def's attenuation work out the
        /// damage left at that distance, and returns true only if it is strictly greater than the
        /// target's stat times the multiplier.
        /// </summary>
        private bool WillStunActor(TacticalActorBase targetActor, Vector3 origin, Vector3 targetPosition, float maxDamage, float maxRange, string targetStatName, float statMultiplier)
        {
            _cast.SetLine(origin, targetPosition);
            _cast.Cast();

            int wallCount = _cast.Results.Count;
            float distanceToOrigin = (origin - targetPosition).magnitude;
            float damageAtDistance = AreaStunAbilityDef.StunDamageTypeEffectDef.CalcDamageAtDistance(maxDamage, maxRange, distanceToOrigin, wallCount);
            // An actor without a status container or without the named stat gets positive
            // infinity, so it is never predicted as stunned.
            float targetStat = (float?)targetActor.Status?.GetStat(targetStatName)?.Value * statMultiplier ?? float.PositiveInfinity;
            return Utl.GreaterThan(damageAtDistance, targetStat);
        }


        private Vector3 GetDamageOrigin()
        {
            return TacticalActorBase.Pos;
        }

        private void ApplyDamagePayload(DamagePredictor predictor = null)
        {
            // The owner is always ignored; with IgnoreAllies every actor friendly to it is added.
            List<TacticalActorBase> ignoredCharacters = new List<TacticalActorBase> { TacticalActorBase };
            if (AreaStunAbilityDef.IgnoreAllies)
            {
                IEnumerable<TacticalActorBase> allies = TacticalActorBase.Map.GetTacActors<TacticalActorBase>(TacticalActorBase, FactionRelation.Friend);
                ignoredCharacters.AddRange(allies);
            }

            EffectTarget target = new EffectTarget
            {
                Position = GetDamageOrigin(),
                Param = new DamageEffect.Params
                {
                    DamageOrigin = GetDamageOrigin(),
                    CharactersToIgnore = ignoredCharacters.ToArray()
                }
            };
            // predictor is null for a real activation and set when called from Simulate.
            GetDamagePayload().ApplyDamagePayload(default, default, this, predictor, target);
        }

        public DamagePayload GetDamagePayload()
        {
            return AreaStunAbilityDef.DamagePayload;
        }

        public float GetDamage()
        {
            return GetDamagePayload().GenerateDamageValue(TacticalActor.CharacterStats.BonusAttackDamage);
        }

        public float GetMaxRange()
        {
            // Range comes from the payload's delivery type, given the origin target data's range
            // and the owner's bonus attack range.
            return GetDamagePayload().GetAbilityMaxRangeByDeliveryType(OriginTargetData.Range, TacticalActor.CharacterStats.BonusAttackRange);
        }

        public int GetProjectilesPerShot()
        {
            return GetDamagePayload().GenerateProjectilesPerShot(TacticalActor.CharacterStats.BonusProjectilesPerShot);
        }

        public Weapon TryGetWeapon()
        {
            return (Source as Weapon);
        }

        public TacticalActor GetTacticalActor()
        {
            return TacticalActor;
        }

        /// <summary>
        /// Silent when the def's skill tags contain all of the shared silent tags.
        /// </summary>
        public bool IsSilent => this.AreaStunAbilityDef.SkillTags.ContainsSubset(this.TacticalActorBase.SharedData.SharedGameTags.SilentTags);
         
        /// <summary>
        /// Returns the first target from GetTargets whose actor is the given one, or null; each
        /// candidate checked runs the full wall-cast prediction.
        /// </summary>
        public TacticalAbilityTarget GetAttackActorTarget(TacticalActorBase actor, AttackType attackType)
        {
            foreach (TacticalAbilityTarget tacticalAbilityTarget in GetTargets())
            {
                if (tacticalAbilityTarget.GetTargetActor() == actor)
                {
                    return tacticalAbilityTarget;
                }
            }

            return null;
        }
    }
}
