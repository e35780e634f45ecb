/*
 * Tag filter for AIActorEquipmentTargetGenerator. An empty array admits all usable equipment;
 * otherwise an item needs any one of the listed tags.
 */
using Base.AI.Defs;
using Base.Defs;
using PhoenixPoint.Common.Entities.GameTags;
using UnityEngine;

namespace PhoenixPoint.Tactical.AI.TargetGenerators
{
    [DefTarget(typeof(AIActorEquipmentTargetGenerator))]
    [CreateAssetMenu(fileName = "ActorEquipment_AITargetGeneratorDef", menuName = "Defs/AI/Target Generators/ActorEquipment_AITargetGeneratorDef")]
    public class AIActorEquipmentTargetGeneratorDef : AITargetGeneratorDef
    {
        public GameTagDef[] EquipmentTags;
    }
}
