/*
 * Makes an AI actor deploy its shield. Execute finds the actor's DeployShieldAbility and runs it
 * on the actor itself, facing the direction carried by the TacAITarget. It then waits until the
 * ability finishes.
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
using PhoenixPoint.Tactical.Entities.Abilities;


namespace PhoenixPoint.Tactical.AI.Actions
{
    [CreateAssetMenu(fileName = "DeployShield_AIActionDef", menuName = "Defs/AI/Actions/DeployShield_AIActionDef")]
    [DefTarget(typeof(AIActionDeployShield))]
    public class AIActionDeployShieldDef : AIActionDef
    {
    }
    
    public class AIActionDeployShield : AIAction
    {
        public override IEnumerator<NextUpdate> Execute(AIScoredTarget aiTarget)
        {
            TacticalActorBase tacticalActor = (TacticalActorBase)aiTarget.Actor;
            TacAITarget tacAITarget = (TacAITarget)aiTarget.Target;
            DeployShieldAbility deployShieldAbility = tacticalActor.GetAbilityFiltered<DeployShieldAbility>(null);
            // The target is the actor itself. Only Direction comes from the AI target, so the
            // shield faces the way chosen when the target was scored.
            yield return deployShieldAbility.ExecuteAndWait(new TacticalAbilityTarget(tacticalActor, AttackType.Regular)
            {
                Direction = tacAITarget.Direction
            });
            yield break;
        }
    }
}
