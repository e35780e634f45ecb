/*
 * Asset def for the pick-available-target consideration, adding an enemy type mask to the ability
 * consideration settings.
 */
using Base.Defs;
using PhoenixPoint.Tactical.Entities;
using UnityEngine;

namespace PhoenixPoint.Tactical.AI.Considerations
{
    [DefTarget(typeof(AIAbilityPickAvailableTargetConsideration))]
    [CreateAssetMenu(fileName = "AbilityPickAvailableTarget_AIConsiderationDef", menuName = "Defs/AI/Considerations/AbilityPickAvailableTarget_AIConsiderationDef")]
    [DontCreateDefaultDefInstance]
    public class AIAbilityPickAvailableTargetConsiderationDef : AIAbilityConsiderationDef
    {
        /// <summary>
        /// Combined with the actor's own mask through GetEnemyMask when enemies are fetched. The
        /// default All excludes no actor type.
        /// </summary>
        [Base.Utils.PropertyAttributes.EnumMask]
        public ActorType EnemyMask = ActorType.All;
    }
}
