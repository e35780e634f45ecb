/*
 * An immutable bundle set once in the constructor. Faction and the sites are stored as given, and
 * the three deployment values are read from the HavenAttackerDeployment on every access, so they
 * follow that object if it changes.
 */
using System.Collections.Generic;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Levels;

namespace PhoenixPoint.Geoscape.Core
{
    /// <summary>
    /// The faction that attacks a haven, the sites it attacks from and its deployment.
    /// </summary>
    public class HavenAttacker
    {
        public readonly GeoFaction Faction;

        /// <summary>
        /// Kept as the passed reference, so a lazily built sequence is evaluated again on each
        /// enumeration.
        /// </summary>
        public readonly IEnumerable<GeoSite> ParticipatingSites;

        private readonly HavenAttackerDeployment _deployment;

        public int Deployment => _deployment.Deployment;

        public float ReinforcementDeploymentPart => _deployment.ReinforcementDeploymentPart;

        public int ReinforcementTurns => _deployment.ReinforcementTurns;

        public HavenAttacker(GeoFaction faction, HavenAttackerDeployment deployment, IEnumerable<GeoSite> participatingSites)
        {
            Faction = faction;
            _deployment = deployment;
            ParticipatingSites = participatingSites;
        }
    }
}
