/*
 * Moves an AI actor to a planned position and then attacks the target actor with the weapon named
 * by the AI target. Execute first moves, using the target's own move ability or else the actor's
 * MoveAbility. It then resolves the attack ability through GetAttackAbility and the concrete
 * target through GetAttackTarget. Only an actor standing exactly on the planned position attacks;
 * any other outcome is logged and the action ends. A target still alive after the attack is marked
 * on the faction blackboard as high priority.
 */
using System.Collections.Generic;
using PhoenixPoint.Tactical.Entities;
using UnityEngine;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Tactical.Entities.Weapons;
using PhoenixPoint.Tactical.Entities.Equipments;
using Base.AI.Defs;
using Base.AI;
using Base.Core;
using Base.Defs;
using PhoenixPoint.Tactical;
using PhoenixPoint.Tactical.Entities.Abilities;
using System.Linq;


namespace PhoenixPoint.Tactical.AI.Actions
{
    [CreateAssetMenu(fileName = "MoveAndAttack_AIActionDef", menuName = "Defs/AI/Actions/MoveAndAttack_AIActionDef")]
    [DefTarget(typeof(AIActionMoveAndAttack))]
    public class AIActionMoveAndAttackDef : AIActionDef
    {
    }

    public class AIActionMoveAndAttack : AIAction
    {
        public AIActionMoveAndAttackDef AIActionMoveAndAttackDef
        {
            get
            {
                return (AIActionMoveAndAttackDef)base.BaseDef;
            }
        }

        public override IEnumerator<NextUpdate> Execute(AIScoredTarget aiTarget)
        {
            TacticalActorBase tacticalActorBase = (TacticalActorBase)aiTarget.Actor;
            TacAITarget tacAITarget = (TacAITarget)aiTarget.Target;
            // A tolerance of 0 means any offset from the planned position triggers the move.
            if (!tacticalActorBase.IsOnPosition(tacAITarget.Pos, 0f))
            {
                TacticalAbility moveAbility = tacAITarget.MoveAbility as TacticalAbility;
                if (moveAbility == null)
                {
                    moveAbility = tacticalActorBase.GetAbility<MoveAbility>();
                }
                yield return moveAbility.ExecuteAndWait(new TacticalAbilityTarget(tacAITarget.Pos));
            }

            // Resolved after the move; a null result is handled in the branches below.
            TacticalAbility attackAbility = GetAttackAbility(tacticalActorBase, tacAITarget);
            // Attack Ability execution
            if (tacticalActorBase.IsOnPosition(tacAITarget.Pos, 0f) && attackAbility != null)
            {
                // Null when the ability is disabled or no matching target exists, which is logged
                // as an error instead of attacking.
                TacticalAbilityTarget attackAbilityTarget = GetAttackTarget(attackAbility, tacAITarget);
                if (attackAbilityTarget != null)
                {
                    yield return attackAbility.ExecuteAndWait(attackAbilityTarget);
                    if (attackAbilityTarget.Actor.IsAlive)
                    {
                        tacticalActorBase.TacticalFaction.AIBlackboard.MarkActorAsHighPriorityTarget(attackAbilityTarget.Actor);
                    }
                }
                else
                {
                    Debug.LogError(string.Format("{0} can't execute {1}. Ability target is null", tacticalActorBase, attackAbility.AbilityDef.name));
                }
            }
            else if (attackAbility == null)
            {
                Debug.Log(string.Format("{0} can't execute attack ability. Ability is null. Probably weapon got dropped / destroyed while running during overwatch.", tacticalActorBase));
                yield break;
            }
            else if (!attackAbility.IsEnabled(IgnoredAbilityDisabledStatesFilter.IgnoreNoValidTargetsAndEquipmentNotSelected))
            {
                Debug.Log(string.Format("{0} can't execute {1}. Not enabled", tacticalActorBase, attackAbility.AbilityDef.name));
            }
            else if (!tacticalActorBase.IsOnPosition(tacAITarget.Pos, 0f))
            {
                Debug.Log(string.Format("{0} can't execute {1}. Invalid position: 'ActorPos={2} | TargetPos={3}'. The actor was probably interrupted during movement.", tacticalActorBase, attackAbility.AbilityDef.name, tacticalActorBase.Pos, tacAITarget.Pos));
                yield break;
            }
            yield break;
        }

        /// <summary>
        /// Returns the weapon's default shoot ability, except for melee weapons. For those, the
        /// first BashAbilityDef on the weapon def is looked up, and the actor's BashAbility with
        /// that def and sourced from this weapon is returned. A melee weapon with a bash def but no
        /// matching actor ability yields null.
        /// </summary>
        private TacticalAbility GetAttackAbility(TacticalActorBase actor, TacAITarget aiTarget)
        {
            Weapon weapon = aiTarget.Equipment as Weapon;
            TacticalAbility tacticalAbility = weapon.DefaultShootAbility;
            if (weapon.GetDamagePayload().DamageDeliveryType == DamageDeliveryType.Melee)
            {
                BashAbilityDef bashAbilityDef = weapon.WeaponDef.Abilities.OfType<BashAbilityDef>().FirstOrDefault<BashAbilityDef>();
                if (bashAbilityDef != null)
                {
                    tacticalAbility = actor.GetAbilities<BashAbility>().FirstOrDefault((BashAbility x) => x.BashAbilityDef == bashAbilityDef && x.Source == weapon);
                }
            }
            return tacticalAbility;
        }

        /// <summary>
        /// Returns null for a disabled ability and for one that is neither ShootAbility nor
        /// BashAbility. A shot is requested from AIUtil against the target actor. A bash takes the
        /// first of the ability's targets whose actor is the target actor.
        /// </summary>
        private TacticalAbilityTarget GetAttackTarget(TacticalAbility ability, TacAITarget aiTarget)
        {
            if (!ability.IsEnabled(IgnoredAbilityDisabledStatesFilter.IgnoreNoValidTargetsAndEquipmentNotSelected))
            {
                return null;
            }
            ShootAbility shootAbility = ability as ShootAbility;
            if (shootAbility != null)
            {
                return AIUtil.GetShootTarget(shootAbility.Weapon, new TacticalAbilityTarget(aiTarget.Actor, AttackType.Regular), null, null);
            }
            BashAbility bashAbility = ability as BashAbility;
            if (bashAbility != null)
            {
                return bashAbility.GetTargets().FirstOrDefault((TacticalAbilityTarget x) => x.Actor == aiTarget.Actor);
            }
            return null;
        }
    }
}
