/*
 * Scores every actor and target with the same constant, the def's Value, ignoring actor, target
 * and context.
 */
using PhoenixPoint.Tactical.Entities;
using UnityEngine;
using PhoenixPoint.Tactical.Entities.Equipments;
using Base.AI.Defs;
using Base.AI;
using Base.Core;
using Base.Defs;
using PhoenixPoint.Tactical;


namespace PhoenixPoint.Tactical.AI.Considerations
{
    [CreateAssetMenu(fileName = "Value_AIConsiderationDef", menuName = "Defs/AI/Considerations/Value_AIConsiderationDef")]
    [DefTarget(typeof(AIValueConsideration))]
    public class AIValueConsiderationDef : AIConsiderationDef
    {
        public float Value;
    }

    public class AIValueConsideration : AIConsideration
    {
        public override float Evaluate(IAIActor actor, IAITarget target, object context)
        {
            // Not clamped, so a Value outside [0,1] is returned as is.
            return ((AIValueConsiderationDef)BaseDef).Value;
        }
    }
}
