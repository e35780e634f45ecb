/*
 * Describes a site tagging outcome, given either by site type, owner and count or by a named tag,
 * with the constructor used filling in the other fields.
 */
using System;
using Base.UI;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Geoscape.Levels;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Events
{
    [Serializable]
    public struct OutcomeSiteTag
    {
        public GeoSiteType Type;

        public GeoFactionDef Owner;

        public int Count;

        public string SiteTag;

        public bool UndiscoveredOnly;

        public OutcomeSiteTag(GeoSiteType type, GeoFactionDef owner, int count)
        {
            this.Type = type;
            this.Owner = owner;
            this.Count = count;
            this.SiteTag = null;
            this.UndiscoveredOnly = true;
        }

        /// <summary>
        /// Sets Count to int.MaxValue and UndiscoveredOnly to false, unlike the type-based form,
        /// which sets UndiscoveredOnly to true.
        /// </summary>
        public OutcomeSiteTag(string encounterTag)
        {
            this.Type = GeoSiteType.None;
            this.Owner = null;
            this.Count = int.MaxValue;
            this.SiteTag = encounterTag;
            this.UndiscoveredOnly = false;
        }
    }
}
