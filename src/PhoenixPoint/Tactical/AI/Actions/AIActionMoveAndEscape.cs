/*
 * Sends an AI actor to a position and then takes it off the mission. After the move it uses the
 * actor's ExitMissionAbility, or EvacuateMountedActorsAbility when the actor lacks one. When
 * neither ability exists, or the one found has no valid targets, the actor's turn ends instead.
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
    [CreateAssetMenu(fileName = "MoveAndEscape_AIActionDef", menuName = "Defs/AI/Actions/MoveAndEscape_AIActionDef")]
    [DefTarget(typeof(AIActionMoveAndEscape))]
    public class AIActionMoveAndEscapeDef : AIActionDef
    {
    }
    

    public class AIActionMoveAndEscape : AIAction
    {
        public override IEnumerator<NextUpdate> Execute(AIScoredTarget aiTarget)
        {
            TacticalActor tacActor = (TacticalActor)aiTarget.Actor;
            TacAITarget tacTarget = (TacAITarget)aiTarget.Target;
            TacticalAbility moveAbility = tacTarget.MoveAbility as TacticalAbility;
            if (moveAbility == null)
            {
                moveAbility = tacActor.GetAbility<MoveAbility>();
            }
            // An actor already on the spot does not move, yet the move ability's use count for
            // this turn still rises as if it had.
            if (tacActor.IsOnPosition(tacTarget.Pos, 0f))
            {
                moveAbility.UsesThisTurn++;
            }
            else
            {
                yield return moveAbility.ExecuteAndWait(new TacticalAbilityTarget(tacTarget.Pos));
            }
            TacticalAbility exitMissionAbility = tacActor.GetAbility<ExitMissionAbility>();
            if (exitMissionAbility == null)
            {
                exitMissionAbility = tacActor.GetAbility<EvacuateMountedActorsAbility>();
            }
            if (exitMissionAbility == null)
            {
                Debug.LogError(tacActor.name + " doesn't have " + typeof(ExitMissionAbility).Name + " or " + typeof(EvacuateMountedActorsAbility).Name);
                // Having neither exit ability is logged as an error, but the actor's turn is still
                // ended through EndTurnAbility.
                yield return tacActor.Timing.Call(tacActor.GetAbility<EndTurnAbility>().Execute(null), null);
            }
            else if (exitMissionAbility.HasValidTargets)
            {
                // Run with no explicit target, and only after HasValidTargets has reported true.
                yield return exitMissionAbility.ExecuteAndWait(null);
            }
            else
            {
                yield return tacActor.Timing.Call(tacActor.GetAbility<EndTurnAbility>().Execute(null), null);
            }
            yield break;
        }
    }
}
