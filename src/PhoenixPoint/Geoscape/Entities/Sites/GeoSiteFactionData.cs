/*
 * Records what one faction knows about a site: whether the site is visible, inspected and visited.
 * Every instance, including those the serializer builds through the custom-create factory, gets
 * its faction from the constructor.
 */
namespace PhoenixPoint.Geoscape.Entities.Sites
{
    using Base.Serialization.General;
    using Common.Core;
    using PhoenixPoint.Geoscape.Core;
    using UnityEngine;

    [SerializeType]
    public class GeoSiteFactionData
    {
        /// <summary>
        /// Because this is readonly, only the constructor can set it, and no setter exposes it.
        /// </summary>
        [SerializeMember]
        private readonly PPFactionDef _faction;

        public PPFactionDef Faction => _faction;

        [SerializeMember] public bool Visible;

        [SerializeMember] public bool Inspected;

        [SerializeMember] public bool Visited;

        public GeoSiteFactionData(PPFactionDef faction)
        {
            _faction = faction;
        }

        /// <summary>
        /// The serializer uses this to create the object, passing the stored faction into the
        /// constructor.
        /// </summary>
        [SerializeCustomCreate]
        private static GeoSiteFactionData CustomCreateGoSiteFactionData(SerializedObjectData serObj,
            PPFactionDef Faction)
        {
            return new GeoSiteFactionData(Faction);
        }
    }
}
