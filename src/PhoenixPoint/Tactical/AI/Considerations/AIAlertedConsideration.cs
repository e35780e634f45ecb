/*
 * Passes (1) only when the actor's AI alerted state equals the def's IsAlerted flag, and fails (0)
 * otherwise.
 */
using Base.AI;
using Base.AI.Defs;
using Base.Defs;
using PhoenixPoint.Tactical.Entities;
using UnityEngine.Serialization;

namespace PhoenixPoint.Tactical.AI.Considerations
{
    [DefTarget(typeof(AIAlertedConsideration))]
    [UnityEngine.CreateAssetMenu(fileName = "Alerted_AIConsiderationDef", menuName = "Defs/AI/Considerations/Alerted_AIConsiderationDef")]
    public class AIAlertedConsiderationDef : AIConsiderationDef
    {
        /// <summary>
        /// Assets saved under the old field name Active still load into this field.
        /// </summary>
        [FormerlySerializedAs("Active")]
        public bool IsAlerted = false;
    }

    public class AIAlertedConsideration : AIConsideration
    {
        public new AIAlertedConsiderationDef Def { get { return (AIAlertedConsiderationDef)BaseDef; } }

        public override float Evaluate(IAIActor actor, IAITarget target, object context)
        {
            // With IsAlerted false, only actors that are not alerted pass. With true, only alerted
            // ones pass.
            if (((TacticalActorBase)actor).AIActor.IsAlerted != Def.IsAlerted)
            {
                return 0f;
            }

            return 1f;
        }
    }
}
