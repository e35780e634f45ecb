using System;
using PhoenixPoint.Common.Core;

namespace PhoenixPoint.Geoscape.Entities
{
    /// <summary>
    /// A vehicle's travel stats. The def holds the base values; each vehicle works on its own
    /// clone, which stat modifiers change and which tracks the maintenance points used so far.
    /// </summary>
    [Serializable]
    public class GeoVehicleStats
    {
        /// <summary>
        /// Distance covered in one hour.
        /// </summary>
        public EarthUnits Speed;

        public EarthUnits MaximumRange;

        public int SpaceForUnits;

        public int MaxMaintenancePoints;

        public float MaintenancePoints;

        public float MaintenancePointsPerKm;

        public GeoVehicleStats Clone()
        {
            return (GeoVehicleStats)MemberwiseClone();
        }
    }
}
