/*
 * Base def for facility components: each concrete def acts as a factory for its runtime component,
 * and the context object hands that component its owning facility.
 */
using Base.Defs;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.PhoenixBases.FacilityComponents
{
    public class GeoFacilityComponentContext
    {
        public GeoPhoenixFacility Facility { get; private set; }

        public GeoFacilityComponentContext(GeoPhoenixFacility facility)
        {
            this.Facility = facility;
        }
    }

    [CreateAssetMenu(fileName = "GeoFacilityComponentDef", menuName = "Defs/Entities/Phoenix Bases/GeoFacilityComponentDef")]
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef), Embedded = true)]
    public abstract class GeoFacilityComponentDef : BaseDef
    {
        public abstract GeoFacilityComponent InstanciateComponent();
        /// <summary>
        /// False unless overridden; the heal, power and resource generator defs in this document
        /// return true.
        /// </summary>
        public virtual bool IsProductionComponent { get { return false; } }
    }
}
