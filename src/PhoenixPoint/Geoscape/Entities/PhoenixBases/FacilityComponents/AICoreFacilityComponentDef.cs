using PhoenixPoint.Common.Core;
using Base.Defs;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.PhoenixBases.FacilityComponents
{
    /// <summary>
    /// Provides storage for AI cores.
    /// </summary>
    [CreateAssetMenu(fileName = "AICoreFacilityComponentDef", menuName = "Defs/Entities/Phoenix Bases/AICoreFacilityComponentDef")]
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef), Embedded = true)]
    public class AICoreFacilityComponentDef : GeoFacilityComponentDef
    {
        /// <summary>
        /// Amount of ai core slots placed facility has.
        /// </summary>
        public int AICoreSlots = 1;

        /// <summary>
        /// Each facility gets its own component instance built from this shared def.
        /// </summary>
        public override GeoFacilityComponent InstanciateComponent()
        {
            return new AICoreFacilityComponent(this);
        }
    }
}
