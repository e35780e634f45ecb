/*
 * Ends the AI actor's turn by activating its EndTurnAbility on the ability target built from the
 * scored AI target.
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
    [CreateAssetMenu(fileName = "EndCharacterTurn_AIActionDef", menuName = "Defs/AI/Actions/EndCharacterTurn_AIActionDef")]
    [DefTarget(typeof(AIActionEndCharacterTurn))]
    public class AIActionEndCharacterTurnDef : AIActionDef
    {
    }

    public class AIActionEndCharacterTurn : AIAction
    {
        public override IEnumerator<NextUpdate> Execute(AIScoredTarget aiTarget)
        {
            TacAITarget tacAITarget = (TacAITarget)aiTarget.Target;
            // ActivateAbility is not waited on, so the coroutine ends right after the call rather
            // than after the ability completes.
            tacAITarget.Actor.ActivateAbility<EndTurnAbility>(tacAITarget.ToAbilityTarget());
            yield break;
        }
    }
}
