/*
 * Defines a geoscape ability that builds the site addon named by its def's AddonDef. The Radar
 * flag on that addon selects radar wording or refuel station wording for each disabled state. The
 * disabled-state check tests a vehicle actor first, in a fixed order: travelling, a site that
 * forbids addons, a destroyed site, an addon already present, then a haven with an angry leader.
 * After that, any actor is checked for build resources before the default checks run. Targeting
 * offers only the acting actor, and only when CanCreateAddon succeeds, so HasValidTargets and
 * activation both depend on affordability.
 */
using Base.Core;
using UnityEngine;
using System.Linq;
using PhoenixPoint.Geoscape.Levels;
using Base.Levels;
using PhoenixPoint.Geoscape.Levels.Factions;
using System;
using Base.Defs;
using Base.UI;
using Base.AI.Defs;
using Base.Utils;
using System.Collections.Generic;
using Base.Serialization;
using Base.Serialization.General;
using Base.AI;
using PhoenixPoint.Common;
using PhoenixPoint.Geoscape.Entities.PhoenixBases;
using PhoenixPoint.Geoscape.Entities.Research;
using PhoenixPoint.Geoscape.Entities.Research.Reward;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Common.Core;
using Base.Entities.Statuses;
using PhoenixPoint.Tactical;
using PhoenixPoint.Tactical.UI;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Common.Entities.GameTags;
using System.Collections;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Characters;

namespace PhoenixPoint.Geoscape.Entities.Abilities
{
    [CreateAssetMenu(fileName = "BuildAddonAbilityDef", menuName = "Defs/Abilities/Geoscape/BuildAddonAbilityDef")]
    public class BuildAddonAbilityDef : GeoAbilityDef
    {
        /// <summary>
        /// Addon to build; its Radar flag picks between the radar and refuel station variants of
        /// every disabled state below.
        /// </summary>
        public GeoSiteAddonDef AddonDef;
    }

    public class BuildAddonAbility : GeoAbility
    {
        public BuildAddonAbilityDef BuildAddonAbilityDef => (BuildAddonAbilityDef)BaseDef;

        /// <summary>
        /// True when GetTargets yields anything, which here means the addon can currently be
        /// created.
        /// </summary>
        public override bool HasValidTargets
        {
            get
            {
                return GetTargets().Any();
            }
        }

        protected override AbilityDisabledState GetDisabledStateInternal(IgnoredAbilityDisabledStatesFilter filter)
        {
            if (GeoActor is GeoVehicle)
            {
                GeoVehicle geoVehicle = (GeoVehicle)GeoActor;
                // Checked first, so a travelling vehicle reports travelling even when the site or
                // the resources would also block the build.
                if (geoVehicle.Travelling)
                {
                    if (!BuildAddonAbilityDef.AddonDef.Radar)
                    {
                        return AbilityDisabledState.CantBuildRefuelStationWhileTravelling;
                    }
                    return AbilityDisabledState.CantBuildRadarWhileTravelling;
                }
                else if (geoVehicle.CurrentSite != null)
                {
                    if (!geoVehicle.CurrentSite.CanBuildAddons)
                    {
                        if (!BuildAddonAbilityDef.AddonDef.Radar)
                        {
                            return AbilityDisabledState.RefuelStationBuildForbidden;
                        }
                        return AbilityDisabledState.RadarBuildForbidden;
                    }
                    else if(geoVehicle.CurrentSite.State == GeoSiteState.Destroyed)
                    {
                        if (!BuildAddonAbilityDef.AddonDef.Radar)
                        {
                            return AbilityDisabledState.RefuelStationBuildForbidden;
                        }
                        return AbilityDisabledState.RadarBuildForbidden;
                    }
                    // Reached only when the site allows addons and is not destroyed.
                    if (geoVehicle.CurrentSite.HasAddon(BuildAddonAbilityDef.AddonDef))
                    {
                        if (!BuildAddonAbilityDef.AddonDef.Radar)
                        {
                            return AbilityDisabledState.RefuelStationAlreadyPresent;
                        }
                        return AbilityDisabledState.RadarAlreadyPresent;
                    }
                    // trying to build at a haven with an angry leader
                    else if (geoVehicle.CurrentSite.Type == GeoSiteType.Haven &&
                        geoVehicle.Owner.CheckForAngrlyLeader(geoVehicle.CurrentSite))
                    {
                        return AbilityDisabledState.HostileBuildingForbidden;
                    }
                }
            }
            // Runs for every actor, including vehicles with no current site and actors that are
            // not vehicles.
            if (!CanCreateAddon(BuildAddonAbilityDef.AddonDef))
            {
                if (!BuildAddonAbilityDef.AddonDef.Radar)
                {
                    return AbilityDisabledState.NotEnoughBuildResourcesRefuelStation;
                }
                return AbilityDisabledState.NotEnoughBuildResourcesRadar;
            }
            return GetDisabledStateDefaults(filter);
        }

        /// <summary>
        /// The single possible target is the source actor at its world position; when the addon
        /// cannot be created an empty array is returned, so HasValidTargets becomes false.
        /// </summary>
        public override IEnumerable<GeoAbilityTarget> GetTargets(GeoTargetData targetData, GeoActor sourceActor, Vector3 sourcePosition)
        {
            if (CanCreateAddon(BuildAddonAbilityDef.AddonDef))
            {
                return new GeoAbilityTarget[] 
                { 
                    new GeoAbilityTarget()
                    {
                        Actor = sourceActor,
                        GameObject = sourceActor.gameObject,
                        Position = sourceActor.WorldPosition
                    }
                };
            }
            return new GeoAbilityTarget[0];
        }

        public override void Activate(object parameter = null)
        {
            base.Activate(parameter);
            // The target comes from the parameter; only vehicle and site actors build, through
            // their owner, charged with GetResourceCost; any other actor type builds nothing.
            GeoAbilityTarget defaultTarget = GetDefaultTarget(parameter);
            if(defaultTarget.Actor is GeoVehicle)
            {
                ((GeoVehicle)defaultTarget.Actor).Owner.CreateAddon(defaultTarget.Actor, BuildAddonAbilityDef.AddonDef, GetResourceCost());
            }
            else if(defaultTarget.Actor is GeoSite)
            {
                ((GeoSite)defaultTarget.Actor).Owner.CreateAddon(defaultTarget.Actor, BuildAddonAbilityDef.AddonDef, GetResourceCost());
            }
        }
    }
}
