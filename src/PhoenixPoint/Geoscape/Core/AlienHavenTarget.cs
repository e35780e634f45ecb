/*
 * Holds one haven site with the alien bases near it, an integer weight that starts at zero, and a
 * flag for whether the haven is in the mist.
 */
using System.Collections.Generic;
using Base;
using Base.UI;
using PhoenixPoint.Geoscape.Entities;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Core
{
    public class AlienHavenTarget
    {
        public GeoSite Haven;

        public IList<GeoAlienBase> NearbyBases { get; } =
            new List<GeoAlienBase>();

        public int Weight;
        public bool InMist;

        public AlienHavenTarget(GeoSite haven)
        {
            Haven = haven;
            Weight = 0;
        }
    }
}
