/*
 * Exposes a satellite uplink facility's scanner capacity as an integer, derived from the def value
 * when the component initializes and on each UpdateOutput call.
 */
using Base.Defs;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.PhoenixBases.FacilityComponents
{
    [CreateAssetMenu(fileName = "SatelliteUplinkFacilityComponentDef", menuName = "Defs/Entities/Phoenix Bases/SatelliteUplinkFacilityComponentDef")]
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef), Embedded = true)]
    public class SatelliteUplinkFacilityComponentDef : GeoFacilityComponentDef
    {
        /// <summary>
        /// Defaults to 1; the component's own ScannerCapacity field holds the modified copy.
        /// </summary>
        public int ScannerCapacity = 1;

        public override GeoFacilityComponent InstanciateComponent()
        {
            return new SatelliteUplinkFacilityComponent(this);
        }
    }

    [SerializeType]
    public class SatelliteUplinkFacilityComponent : GeoFacilityComponent
    {
        public SatelliteUplinkFacilityComponentDef Def { get { return GetDef<SatelliteUplinkFacilityComponentDef>(); } }

        public int ScannerCapacity;

        public SatelliteUplinkFacilityComponent(SatelliteUplinkFacilityComponentDef def)
            : base(def)
        {
        }

        private SatelliteUplinkFacilityComponent() { }

        protected override void OnInitialized()
        {
            base.OnInitialized();

            this.UpdateOutput();
        }

        public override void UpdateOutput()
        {
            // With additions of 0 and a multiplier of 1, only the base modifier step can change
            // the def value; the int cast truncates any fraction.
            this.ScannerCapacity = (int)base.GetValueAfterAppliedModifiers(Def.ScannerCapacity, 0, 1);

            base.UpdateOutput();
        }
    }
}
