/*
 * Turns a list of diplomacy reward changes into one UI element per party under a root transform.
 * It reuses or creates elements from a prefab through UIUtil, then sets each element as a faction
 * or a haven-leader attitude.
 */
using System.Collections.Generic;
using System.Linq;
using Base.UI;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Geoscape.Core;
using PhoenixPoint.Geoscape.Entities.Sites;
using PhoenixPoint.Geoscape.Levels;
using UnityEngine;

namespace PhoenixPoint.Geoscape.View.ViewControllers.Modal
{
    public class AttitudeChangeController : MonoBehaviour
    {
        [LinkableUIAsset]
        public Transform FactionAttitudeRoot;
        [LinkableUIAsset]
        public AttitudeChangeElement FactionAttitudePrefab;

        public void SetAttitudes(IEnumerable<RewardDiplomacyChange> attitudes)
        {
            // Flattens each change into a party/value pair, the item shape InitAttitudeElement
            // receives.
            var rd = attitudes.Select(a => new KeyValuePair<IDiplomaticParty, int>(a.Party, a.Value));
            UIUtil.EnsureActiveComponentsInContainer(FactionAttitudeRoot, FactionAttitudePrefab, rd, InitAttitudeElement);
        }

        private static void InitAttitudeElement(AttitudeChangeElement element, KeyValuePair<IDiplomaticParty, int> item)
        {
            // Any party that is not a GeoFaction is cast to GeoHavenLeader. Other IDiplomaticParty
            // types would throw InvalidCastException here.
            if (!(item.Key is GeoFaction))
            {
                element.SetLeaderAttitude((GeoHavenLeader)item.Key, item.Value);
            }
            else
            {
                element.SetFactionAttitude(((GeoFaction)item.Key).Def, item.Value);
            }
        }
    }
}
