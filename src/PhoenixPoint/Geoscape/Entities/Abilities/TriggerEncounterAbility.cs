/*
 * Defines the asset type and the geoscape ability that fires the encounter event of the site where
 * a vehicle is parked. A target needs an inspected site with a non-empty encounter ID and an
 * active encounter, and a vehicle that is not travelling. Activation passes that site, the
 * vehicle's owner and the vehicle as the event context to the level's event system.
 */
using System.Collections.Generic;
using System.Linq;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Geoscape.Entities.Missions;
using PhoenixPoint.Geoscape.Events;
using PhoenixPoint.Geoscape.Levels;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.Abilities
{
    [CreateAssetMenu(fileName = "TriggerEncounterAbilityDef", menuName = "Defs/Abilities/Geoscape/TriggerEncounterAbilityDef")]
    public class TriggerEncounterAbilityDef : GeoAbilityDef
    {
    }

    /// <summary>
    ///     Geoscape ability used to trigger the encounter event of a site.
    /// </summary>
    public class TriggerEncounterAbility : GeoAbility
    {
        private GeoAbilityTarget _target;

        public TriggerEncounterAbilityDef LaunchMissionAbilityDef => (TriggerEncounterAbilityDef) BaseDef;

        public override bool HasValidTargets => GetTargets().Any();

        protected override AbilityDisabledState GetDisabledStateInternal(IgnoredAbilityDisabledStatesFilter filter)
        {
            var geoVehicle = GeoActor as GeoVehicle;
            if (geoVehicle != null)
            {
                // Travelling is checked first, so an airborne vehicle reports the in-air state
                // whether or not the site has an encounter.
                if (geoVehicle.Travelling) return AbilityDisabledState.CantLaunchMissionInAir;

                if (!geoVehicle.CurrentSite.HasActiveEncounter) return AbilityDisabledState.MissionNotAvailable;

            }

            return GetDisabledStateDefaults(filter);
        }

        public override IEnumerable<GeoAbilityTarget> GetTargets(GeoTargetData targetData,
            GeoActor sourceActor, Vector3 sourcePosition)
        {
            var vehicle = sourceActor as GeoVehicle;
            // At most one target, the current site, is yielded, so HasValidTargets is true only
            // when every condition holds.
            if (vehicle != null)
                if (vehicle.CurrentSite != null && vehicle.CurrentSite.GetInspected(vehicle.Owner) &&
                    !string.IsNullOrEmpty(vehicle.CurrentSite.EncounterID) && !vehicle.Travelling && vehicle.CurrentSite.HasActiveEncounter)
                    yield return new GeoAbilityTarget
                    {
                        Actor = vehicle.CurrentSite,
                        GameObject = vehicle.CurrentSite.gameObject,
                        Position = vehicle.CurrentSite.WorldPosition
                    };
        }

        public override void Activate(object parameter = null)
        {
            base.Activate(parameter);

            var target = GetDefaultTarget(parameter);
            if (target != null && target.Actor is GeoSite)
            {
                var site = (GeoSite) target.Actor;
                var vehicle = (GeoVehicle) Actor;

                // The site's encounter ID selects the event to trigger; the context gives it the
                // site, the owning faction and the vehicle.
                site.GeoLevel.EventSystem.TriggerGeoscapeEvent(site.EncounterID,
                    new GeoscapeEventContext(site, vehicle.Owner, vehicle));
            }
        }
    }
}
