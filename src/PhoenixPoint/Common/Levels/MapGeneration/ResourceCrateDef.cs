/*
 * Describes one kind of resource crate: its resource tag, crate actor def and resource amount.
 * MapPlotDef lists these with spawn weights.
 */
using UnityEngine;
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Tactical.Entities;

namespace PhoenixPoint.Common.Levels.MapGeneration
{
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    [CreateAssetMenu(menuName = "Defs/Levels/MapGeneration/ResourceCrateDef", fileName = "ResourceCrateDef")]
    public class ResourceCrateDef : BaseDef
    {
        public ResourceTypeTagDef ResourceType;
        public TacActorDef CrateActorDef;
        public int ResourceAmount;
    }
}
