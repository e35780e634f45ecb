using Base.AI;
using Base.AI.Defs;
using Base.Defs;
using Base.Entities.Statuses;
using PhoenixPoint.Tactical.Entities;

namespace PhoenixPoint.Tactical.AI.Considerations
{
    [DefTarget(typeof(AIStatusConsideration))]
    [UnityEngine.CreateAssetMenu(
        fileName = "Status_AIConsiderationDef",
        menuName = "Defs/AI/Considerations/Status_AIConsiderationDef")]
    [DontCreateDefaultDefInstance]
    public class AIStatusConsiderationDef : AIConsiderationDef
    {
        public StatusDef StatusDef;
        [UnityEngine.Tooltip("If true - will check if the actor has that status, else - will check if the actor doesn't have that status")]
        public bool HasStatus;
    }
    
    /// <summary>
    /// Preference a certain status, maybe or maybe not present on the actor 
    /// </summary>
    public class AIStatusConsideration : AIConsideration
    {
        public new AIStatusConsiderationDef Def => (AIStatusConsiderationDef) BaseDef;

        public override float Evaluate(IAIActor actor, IAITarget target, object context)
        {
            var tacticalActor = (TacticalActor) actor;

            float result;
            // The status is looked up by the def's effect name, so any status with that name
            // matches.
            Status status = tacticalActor.Status.GetStatusByName(Def.StatusDef.EffectName);
            if (Def.HasStatus)
            {
                // If the actor has the status, then return 1, else return 0
                result = status is null ? 0 : 1;
            }
            else
            {
                // if the actor doesn't have the status, then return 1, else return 0
                result = status is null ? 1 : 0;
            }
            return result;
        }
    }
}
