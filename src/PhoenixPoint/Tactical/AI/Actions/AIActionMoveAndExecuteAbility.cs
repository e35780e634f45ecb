/*
 * Moves an AI actor to a planned position and then runs one configured ability from there. The
 * ability is found by the def's AbilityToExecute and runs only if the actor has it and it is
 * enabled. Its target is the AI target's actor when there is one, otherwise a point along the AI
 * target's direction, otherwise nothing.
 */
using System.Collections.Generic;
using PhoenixPoint.Tactical.Entities;
using UnityEngine;
using PhoenixPoint.Tactical.Entities.Equipments;
using Base.AI.Defs;
using Base.AI;
using Base.Core;
using Base.Defs;
using PhoenixPoint.Tactical;
using Base.Utils.Maths;
using PhoenixPoint.Tactical.Entities.Abilities;


namespace PhoenixPoint.Tactical.AI.Actions
{
    [CreateAssetMenu(fileName = "MoveAndExecuteAbility_AIActionDef", menuName = "Defs/AI/Actions/MoveAndExecuteAbility_AIActionDef")]
    [DefTarget(typeof(AIActionMoveAndExecuteAbility))]
    public class AIActionMoveAndExecuteAbilityDef : AIActionDef
    {
        /// <summary>
        /// Matched against the actor's abilities by def, after the move has finished.
        /// </summary>
        public TacticalAbilityDef AbilityToExecute;
    }

    public class AIActionMoveAndExecuteAbility : AIAction
    {
        private AIActionMoveAndExecuteAbilityDef AIActionMoveAndExecuteAbilityDef
        {
            get
            {
                return BaseDef as AIActionMoveAndExecuteAbilityDef;
            }
        }

        public override IEnumerator<NextUpdate> Execute(AIScoredTarget aiTarget)
        {
            TacticalActor tacActor = (TacticalActor)aiTarget.Actor;
            TacAITarget tacTarget = (TacAITarget)aiTarget.Target;
            // Any offset from the planned position triggers a move. The move uses the target's own
            // move ability, or the actor's MoveAbility when the target carries none.
            if (!tacActor.IsOnPosition(tacTarget.Pos, 0f))
            {
                TacticalAbility moveAbility = tacTarget.MoveAbility as TacticalAbility;
                if (moveAbility == null)
                {
                    moveAbility = tacActor.GetAbility<MoveAbility>();
                }
                yield return moveAbility.ExecuteAndWait(new TacticalAbilityTarget(tacTarget.Pos));
            }
            TacticalAbility tacticalAbility = tacActor.GetAbilityWithDef<TacticalAbility>(this.AIActionMoveAndExecuteAbilityDef.AbilityToExecute);
            // IsEnabled is given no filter of ignored disabled states, so any disabled state skips
            // the ability.
            if (tacticalAbility != null && tacticalAbility.IsEnabled(null))
            {
                TacticalAbilityTarget tacticalAbilityTarget = null;
                if (tacTarget.Actor != null)
                {
                    tacticalAbilityTarget = new TacticalAbilityTarget(tacTarget.Actor, AttackType.Regular);
                }
                else if (!Utl.IsNaN(tacTarget.Direction))
                {
                    // A point 30 units from the planned position along Direction. For example,
                    // position (2,0,4) with direction (1,0,0) gives (32,0,4).
                    tacticalAbilityTarget = new TacticalAbilityTarget(tacTarget.Pos + tacTarget.Direction * 30f);
                }
                // With neither an actor nor a valid direction, the ability still runs, with a null
                // target.
                yield return tacticalAbility.ExecuteAndWait(tacticalAbilityTarget);
            }
            yield break;
        }
    }
}
