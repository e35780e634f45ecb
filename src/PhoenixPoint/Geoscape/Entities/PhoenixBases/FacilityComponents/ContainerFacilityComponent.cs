/*
 * Exposes the soldier and item capacity that a placed facility offers. It holds no state of its
 * own: every property reads through the def that the base class stores at construction, so the
 * numbers change only with that def.
 */
using Base.Core;
using Base.Serialization.General;
using Base.Utils.GameConsole;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Game;
using PhoenixPoint.Geoscape.Entities.Research;
using PhoenixPoint.Geoscape.Levels.Factions;

namespace PhoenixPoint.Geoscape.Entities.PhoenixBases.FacilityComponents
{
    /// <summary>
    /// Component that provides space to store items and represent soldiers remaining inside.
    /// </summary>
    [SerializeType]
    public class ContainerFacilityComponent : GeoFacilityComponent
    {
        public ContainerFacilityComponentDef Def
        {
            get
            {
                return this.GetDef<ContainerFacilityComponentDef>();
            }
        }

        public int SoldiersCapacity
        {
            get
            {
                return this.Def.SoldiersCapacity;
            }
        }

        public int ItemsCapacity
        {
            get
            {
                return this.Def.ItemsCapacity;
            }
        }

        /// <summary>
        /// Passes the def to the base class, where GetDef later casts it back for the capacity
        /// properties.
        /// </summary>
        public ContainerFacilityComponent(ContainerFacilityComponentDef def) : base(def)
        {
        }

        private ContainerFacilityComponent()
        {
        }
    }
}
