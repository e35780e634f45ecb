/*
 * Scores an ability by the share of the actor's willpower still left after paying its willpoint
 * cost, capped at 1.
 */
using PhoenixPoint.Tactical.Entities;
using UnityEngine;
using PhoenixPoint.Tactical.Entities.Equipments;
using Base.AI.Defs;
using Base.AI;
using Base.Core;
using Base.Defs;
using PhoenixPoint.Tactical;
using PhoenixPoint.Tactical.Entities.Abilities;


namespace PhoenixPoint.Tactical.AI.Considerations
{
    [CreateAssetMenu(fileName = "WillpointsLeftAfterAbilityConsideration_AIConsiderationDef", menuName = "Defs/AI/Considerations/WillpointsLeftAfterAbilityConsideration_AIConsiderationDef")]
    [DefTarget(typeof(AIWillpointsLeftAfterAbilityConsideration))]
    public class AIWillpointsLeftAfterAbilityConsiderationDef : AIAbilityConsiderationDef
    {
    }

    public class AIWillpointsLeftAfterAbilityConsideration : AIConsideration
    {
        public AIWillpointsLeftAfterAbilityConsiderationDef ConsiderationDef
        {
            get
            {
                return BaseDef as AIWillpointsLeftAfterAbilityConsiderationDef;
            }
        }

        public override float Evaluate(IAIActor actor, IAITarget target, object context)
        {
            TacticalActor tacActor = actor as TacticalActor;
            TacAITarget tacAITarget = target as TacAITarget;
            // No ability resolved for this actor and target scores 0.
            TacticalAbility ability = ConsiderationDef.GetAbility(tacActor, tacAITarget);
            if (ability == null)
            {
                return 0f;
            }
            // Too few willpoints, or a willpower that truncates to 0, scores 0. The second test
            // also keeps the division below from dividing by zero.
            if ((float)tacActor.CharacterStats.WillPoints < ability.WillPointCost || (int)(float)tacActor.CharacterStats.Willpower == 0)
            {
                return 0f;
            }
            // A cost below 1 truncates to 0 here and counts as free.
            if ((int)ability.WillPointCost == 0)
            {
                return 1f;
            }
            // For example, 10 willpoints, a cost of 4 and a willpower of 12 give (10-4)/12 = 0.5.
            return Mathf.Min(((float)tacActor.CharacterStats.WillPoints - ability.WillPointCost) / (float)tacActor.CharacterStats.Willpower, 1f);
        }
    }
}
