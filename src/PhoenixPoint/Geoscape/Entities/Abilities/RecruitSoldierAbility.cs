/*
 * Defines the asset type and the geoscape ability that recruits the character offered by a haven
 * site. Targeting yields the site itself without checks and leaves validity to the disabled-state
 * logic. That logic requires a recruit, a Phoenix vehicle parked at the site, no active mission
 * there, free quarters or vehicle space, and enough resources. Activate opens the recruit modal
 * with the haven and a vehicle, and confirming it has the haven hand the recruit to that vehicle.
 */
using System.Collections.Generic;
using System.Linq;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Geoscape.Levels.Factions;
using PhoenixPoint.Geoscape.View.ViewControllers.Modal;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.Abilities
{
    [CreateAssetMenu(fileName = "RecruitSoldierAbilityDef", menuName = "Defs/Abilities/Geoscape/RecruitSoldierAbilityDef")]
    public class RecruitSoldierAbilityDef : GeoAbilityDef
    {
    }

    /// <summary>
    ///     Geoscape ability used to recruit a new soldier.
    /// </summary>
    public class RecruitSoldierAbility : GeoAbility
    {
        public RecruitSoldierAbilityDef RecruitSoldierAbilityDef => (RecruitSoldierAbilityDef) BaseDef;
        public override bool HasValidTargets => GetTargets().Any();

        protected override AbilityDisabledState GetDisabledStateInternal(IgnoredAbilityDisabledStatesFilter filter)
        {
            // Only sites with a GeoHaven component are checked; any other actor falls through to
            // the defaults.
            var geoSite = GeoActor as GeoSite;
            if (geoSite != null)
            {
                var haven = geoSite.GetComponent<GeoHaven>();
                if (haven != null)
                {
                    if (haven.AvailableRecruit == null) return AbilityDisabledState.NotAvailableRecruitInHaven;

                    // If several Phoenix vehicles are at the site, the last one in the faction's
                    // list is kept; if none is there, recruiting is disabled.
                    GeoVehicle controllerVehicle = null;
                    foreach (var vehicle in geoSite.GeoLevel.PhoenixFaction.Vehicles)
                        if (vehicle.CurrentSite == geoSite)
                            controllerVehicle = vehicle;
                    if (controllerVehicle == null) return AbilityDisabledState.CantRecruitWhileTravelling;

                    if (haven.Site.ActiveMission != null)
                        return AbilityDisabledState.CantRecruitWhileHavenUnderAttack;

                    var phoenixFaction = controllerVehicle.Owner as GeoPhoenixFaction;
                    if (phoenixFaction != null)
                    {
                        // Capacity is compared with the current count, so capacity 8 with 8
                        // soldiers already disables a human recruit; human and vehicle recruits
                        // are checked against separate limits.
                        if (haven.AvailableRecruit.ClassDef.IsHuman &&
                            phoenixFaction.SoldierCapacity <= phoenixFaction.Soldiers.Count())
                            return AbilityDisabledState.NotEnoughLivinQuartersSpaceForRecruitSoldier;
                        if (haven.AvailableRecruit.ClassDef.IsVehicle &&
                            phoenixFaction.GroundVehicleCapacity <= phoenixFaction.GroundVehicles.Count())
                            return AbilityDisabledState.NotEnoughVehicleSpaceForRecruitVehicle;
                    }

                    // The cost is priced for the vehicle's owner and checked against the Phoenix
                    // faction's wallet.
                    var resources = haven.GetRecruitCost(controllerVehicle.Owner);
                    if (!geoSite.GeoLevel.PhoenixFaction.Wallet.HasResources(resources))
                        return AbilityDisabledState.NotEnoughResourcesToRecruitSoldier;
                }
            }

            return GetDisabledStateDefaults(filter);
        }

        public override IEnumerable<GeoAbilityTarget> GetTargets(GeoTargetData targetData,
            GeoActor sourceActor, Vector3 sourcePosition)
        {
            var site = sourceActor as GeoSite;
            if (site != null)
            {
                // Actually checking if it's valid is left to GetDisabledState
                yield return new GeoAbilityTarget
                {
                    Actor = site,
                    GameObject = site.gameObject,
                    Position = site.WorldPosition
                };
            }
        }

        /// <summary>
        /// No default target or a non-site target costs nothing, and so does a haven without a
        /// recruit; otherwise the haven prices the recruit for the viewer faction.
        /// </summary>
        public override ResourcePack GetResourceCost()
        {
            var defaultTarget = GetDefaultTarget();
            if (defaultTarget == null)
                return new ResourcePack();

            if (defaultTarget.Actor is GeoSite actor)
            {
                var site = actor;
                var haven = site.GetComponent<GeoHaven>();

                if (haven.AvailableRecruit != null)
                {
                    return haven.GetRecruitCost(site.GeoLevel.ViewerFaction);
                }

                return new ResourcePack();
            }

            return new ResourcePack();
        }

        public override void Activate(object parameter = null)
        {
            base.Activate(parameter);
            // Nothing happens unless the disabled-state checks pass.
            if (IsEnabled())
            {
                var target = GetDefaultTarget(parameter);
                if (target == null) return;
                if (target.Actor is GeoSite actor)
                {
                    var site = target.Actor as GeoSite;

                    var haven = site.GetComponent<GeoHaven>();
                    // The selected actor is used when it is a vehicle; otherwise the last Phoenix
                    // vehicle at the site is taken, and the vehicle stays null if none is there.
                    var vehicle = (site.GeoLevel.View.SelectedActor as GeoVehicle);
                    if (vehicle == null)
                    {
                        foreach (var testVehicle in site.GeoLevel.PhoenixFaction.Vehicles)
                            if (testVehicle.CurrentSite == site)
                                vehicle = testVehicle;
                    }

                    var data = new RecruitSoldierDataBind.Data
                    {
                        Haven = haven, TriggeredVehicle = vehicle
                    };

                    // Set when the modal opens, whether or not the player then confirms.
                    haven.RecruitChecked = true;
                    // The lambda captures data, so confirming uses the same haven and vehicle the
                    // modal showed.
                    site.GeoLevel.View.OpenModal(ModalType.SiteRecruit, result => RecruitSoldier(result, data), data);
                }
            }
        }

        private void RecruitSoldier(ModalResult result, RecruitSoldierDataBind.Data data)
        {
            // Only Confirm takes the recruit; any other result leaves the haven unchanged.
            if (result == ModalResult.Confirm)
            {
                var haven = data.Haven;
                var vehicle = data.TriggeredVehicle;

                haven.TakeRecruit(vehicle);
            }
        }
    }
}
