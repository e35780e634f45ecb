/*
 * Holds the data asset for the retrieve ability. It sets which actors can be targeted, whether
 * retrieval animations play, the effect that removes the deployed actor and the status that keeps
 * its data.
 */
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Tactical.Entities.Statuses;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
    [CreateAssetMenu(fileName = "RetrieveDeployedItemAbilityDef", menuName = "Defs/Abilities/Tactical/RetrieveDeployedItemAbility")]
    [DefTarget(typeof(RetrieveDeployedItemAbility))]
    [SerializeType(InheritCustomCreateFrom = typeof(TacticalAbilityDef))]
    public class RetrieveDeployedItemAbilityDef : TacticalAbilityDef
    {
        [Tooltip("Actor class tag for the deployed item to be retrieved")]
        public ClassTagDef DeployedItemActorClassTag;
        /// <summary>
        /// Applied to the deployed actor once its item and data have been taken.
        /// </summary>
        public RemoveActorEffectDef RemoveActorEffect;
        /// <summary>
        /// When true, the deployed actor turns and plays its own action animation, and the
        /// coroutine waits for it to end.
        /// </summary>
        public bool PlayRetrievalAnimation;
        /// <summary>
        /// Status placed on the retrieving actor, keyed by the item's def, that holds the deployed
        /// actor's instance data.
        /// </summary>
        public InstanceDataHolderStatusDef InstanceDataHolderStatusDef;
    }
}
