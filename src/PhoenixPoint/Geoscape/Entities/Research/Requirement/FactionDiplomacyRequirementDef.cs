/*
 * Config def naming the other faction in the relation and the minimum diplomacy state it must
 * reach. It creates a FactionDiplomacyRequirement for itself.
 */
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Geoscape.Levels;

namespace PhoenixPoint.Geoscape.Entities.Research.Requirement
{
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    public class FactionDiplomacyRequirementDef : ResearchRequirementDef
    {
        public PartyDiplomacyState DiplomacyState;
        /// <summary>
        /// Naming Phoenix here reverses which direction of the relation is read.
        /// </summary>
        public GeoFactionDef WithFaction;

        public override ResearchRequirement Instantiate()
        {
            return new FactionDiplomacyRequirement(this);
        }
    }
}
