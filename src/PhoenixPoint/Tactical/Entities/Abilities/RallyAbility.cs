/*
 * Restores will points to friendly tactical actors that are below their maximum. The Obsolete
 * attribute is set to error, so any reference to this type fails to compile. Targets pass the base
 * filter only when they are TacticalActors short of full will points. The disabled-state override
 * turns a plain NoValidTarget into a more specific reason by checking the default targets. On
 * activation the coroutine shows a notification, plays the animation, tops up each target, spawns
 * a particle effect on it and waits for the animation to end.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Base.Cameras;
using Base.Core;
using Base.Entities;
using Base.Entities.Abilities;
using PhoenixPoint.Common.Entities;
using Base.Entities.Effects;
using PhoenixPoint.Tactical.Cameras;
using PhoenixPoint.Tactical.Entities.Animations;
using Base.UI;
using Base.Defs;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
    [System.Obsolete("Not used any more.", true)]
    public class RallyAbility : TacticalAbility
    {
        public RallyAbilityDef RallyAbilityDef => this.Def<RallyAbilityDef>();

        public override bool HasValidTargets => GetTargets().Any();

        /// <summary>
        /// The specific reasons apply only when the default state is NoValidTarget and the filter
        /// does not ignore them. An empty default target list gives NoMembersInYourSquad, and a
        /// list where every actor is full gives YourSquadIsAtFullWillPoints. All() is true on an
        /// empty list, but the empty case is returned first.
        /// </summary>
        protected override AbilityDisabledState GetDisabledStateInternal(
            IgnoredAbilityDisabledStatesFilter filter)
        {
            AbilityDisabledState defaultState = GetDisabledStateDefaults(filter);
            if (defaultState == AbilityDisabledState.NoValidTarget)
            {
                IList<TacticalAbilityTarget> defaultTargets = GetDefaultTargets().ToList();

                // "-No friendly members in your squad."
                if (!filter.IsStateIgnored(AbilityDisabledState.NoMembersInYourSquad) &&
                    !defaultTargets.Any())
                {
                    return AbilityDisabledState.NoMembersInYourSquad;
                }

                // "-Your squad is at full WP. Please use as desired."
                if (!filter.IsStateIgnored(AbilityDisabledState.YourSquadIsAtFullWillPoints) &&
                    defaultTargets.Select(t => (TacticalActor)t.Actor).All(IsActorWithMaxWillPoints))
                {
                    return AbilityDisabledState.YourSquadIsAtFullWillPoints;
                }
            }
            return defaultState;
        }

        public override void Activate(object parameter = null)
        {
            base.Activate(parameter);
            PlayAction(RecoverWillPointsToFriends, parameter);
        }

        protected override bool TargetFilterPredicate(
            TacticalTargetData targetData,
            TacticalActorBase sourceActor,
            Vector3 sourcePosition,
            TacticalActorBase targetActor,
            Vector3 targetPosition)
        {
            return targetActor is TacticalActor &&
                   !IsActorWithMaxWillPoints((TacticalActor)targetActor) &&
                   base.TargetFilterPredicate(
                       targetData, sourceActor, sourcePosition, targetActor, targetPosition);
        }

        private IEnumerator<NextUpdate> RecoverWillPointsToFriends(PlayingAction action)
        {
            TacticalActor.TacticalActorView.ShowNotification("Ability", this);
            yield return Timing.Call(DoActionAnimation(false));

            foreach (var target in GetTargets())
            {
                TacticalActor targetActor = ((TacticalActor)target.Actor);
                int missingPoints =
                    targetActor.CharacterStats.WillPoints.IntMax
                    - targetActor.CharacterStats.WillPoints.IntValue;
                // Adds the smaller of the def amount and the missing points, and never a negative
                // amount. For example, the default 9001 on an actor holding 12 of 20 adds 8.
                int willPointsToRestore =
                    Mathf.Clamp(RallyAbilityDef.WillPointsToRestore, 0, missingPoints);
                targetActor.CharacterStats.WillPoints.Add(willPointsToRestore);

                EffectTarget effectTarget = TacUtil.GetActorEffectTarget(target.Actor);
                // Source is used as the effect's origin when it is set, and otherwise the ability
                // itself is used.
                Effect.Apply(
                    target.Actor.Repo, RallyAbilityDef.ParticleEffectDef, effectTarget, Source ?? this);
            }
            yield return Timing.Call(WaitForActionAnimationEnd());
        }

        private bool IsActorWithMaxWillPoints(TacticalActor actor)
        {
            return actor.CharacterStats.WillPoints.IntValue >= actor.CharacterStats.WillPoints.IntMax;
        }

        /// <summary>
        /// Only the WillPoints and TargetsCount keys are supported, and any other key throws an
        /// ArgumentException naming the key and the def.
        /// </summary>
        public override object GetValue(string key)
        {
            switch (key)
            {
                case "WillPoints":
                    return RallyAbilityDef.WillPointsToRestore;
                case "TargetsCount":
                    return GetTargets().Count();
                default:
                    throw new System.ArgumentException(
                        "No such value exists for the given key: " + key + " at " + RallyAbilityDef.name);
            }
        }
    }
}
