/*
 * Holds a geoscape vehicle's saved fields on top of ActorInstanceData, with no logic of its own:
 * placement on the globe, owner, travel and site state, carried units, maintenance and repair
 * timing.
 */
using System.Collections.Generic;
using Base.Core;
using Base.Entities;
using Base.Serialization.General;
using PhoenixPoint.Common.Core;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities
{
    /// <summary>
    /// The saved state of a geoscape vehicle, recorded and read back by GeoVehicle.
    /// </summary>
    [SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeOwn)]
    public class GeoVehicleInstanceData : ActorInstanceData
    {
        public Vector3 SurfacePos;

        public Quaternion SurfaceRot;

        public PPFactionDef Owner;

        public float RangeRemaining;

        public GeoSite CurrentSite;

        public List<GeoSite> DestinationSites;

        public bool Travelling;

        public List<GeoTacUnit> TacUnits;

        public float MaintenancePoints;

        public TimeUnit NextScheduledRepairTime;

        public NextUpdate NextSiteExplorationUpdate;

        public float MaintenancePointsToRepair;

        public int VehicleID;

        /// <summary>
        /// The nested instance data of the vehicle's VehicleFactionController, saved together with
        /// the vehicle.
        /// </summary>
        public VehicleFactionController.InstanceData VehicleControllerInstanceData;

        public TimeUnit StartExplorationTime;
    }
}
