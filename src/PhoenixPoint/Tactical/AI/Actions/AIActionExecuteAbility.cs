/*
 * Runs the first ability from a configurable list that the AI actor actually owns. The def lists
 * candidate ability defs, and Execute takes the first one the actor has. It runs that ability
 * against the scored target and waits for it to finish.
 */
using System;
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
    [CreateAssetMenu(fileName = "ExecuteAbility_AIActionDef", menuName = "Defs/AI/Actions/ExecuteAbility_AIActionDef")]
    public class AIActionExecuteAbilityDef : AIActionDef
    {
        [Header("Gameplay")]
        public TacticalAbilityDef[] AbilityDefs;
    }

    public class AIActionExecuteAbility : AIAction
    {
        public AIActionExecuteAbilityDef Def
        {
            get
            {
                return (AIActionExecuteAbilityDef)this.BaseDef;
            }
        }

        public override IEnumerator<NextUpdate> Execute(AIScoredTarget aiTarget)
        {
            TacticalActorBase tacticalActor = (TacticalActorBase)aiTarget.Actor;
            TacAITarget tacAITarget = (TacAITarget)aiTarget.Target;
            TacticalAbility tacticalAbility = null;
            foreach (TacticalAbilityDef abilityDef in Def.AbilityDefs)
            {
                tacticalAbility = tacticalActor.GetAbilityWithDef<TacticalAbility>(abilityDef);
                if (tacticalAbility != null)
                {
                    break;
                }
            }

            // Reached when the list is empty or none of its abilities belongs to the actor; the
            // action then throws rather than doing nothing.
            if (tacticalAbility == null)
            {
                throw new Exception(tacticalActor.name + " doesn't have any ability in the list of abilities in the " + Def.name);
            }
            
            yield return tacticalAbility.ExecuteAndWait(tacAITarget.ToAbilityTarget());
        }
    }
}
