/*
 * Asset definition for a vehicle type: display data, the base stats each vehicle clones when its
 * data is loaded, the rotation speed, and the prefab used for exploration progress. It creates the
 * GeoVehicleInstanceData that GeoVehicle fills when saving.
 */
using Base;
using Base.Defs;
using PhoenixPoint.Common.UI;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Core;
using PhoenixPoint.Geoscape.View;

using Base.Entities;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities
{
    [CreateAssetMenu(fileName = "GeoVehicleDef", menuName = "Defs/Phoenix/GeoVehicleDef", order = 10)]
    public class GeoVehicleDef : GeoActorDef
    {
        public ViewElementDef ViewElement;
        public GeoVehicleStats BaseStats;
        public float SmoothRotationSpeed;
        public GeoActorProgressionVisualController ExplorationVisualsPrefab;

        public override ActorInstanceData CreateInstanceData()
        {
            return new GeoVehicleInstanceData();
        }
    }
}
