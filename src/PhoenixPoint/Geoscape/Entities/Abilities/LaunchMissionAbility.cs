/*
 * Defines the asset type and the geoscape ability a vehicle uses to start the tactical mission
 * active at the site where it is parked. Targeting and the disabled-state checks share most
 * conditions: the vehicle is not travelling, its site has an active mission, and at least one
 * carried character can act alone in tactical. Targeting also requires the vehicle's owner to have
 * inspected the site. Activate stores the target and opens a briefing modal chosen by mission
 * type. The modal's confirm callback, LaunchMission, reads that stored target and either launches
 * at once or opens deployment.
 */
using System.Collections.Generic;
using System.Linq;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Geoscape.Entities.Missions;
using PhoenixPoint.Geoscape.Levels;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.Abilities
{
    [CreateAssetMenu(fileName = "LaunchMissionAbilityDef", menuName = "Defs/Abilities/Geoscape/LaunchMissionAbilityDef")]
    public class LaunchMissionAbilityDef : GeoAbilityDef
    {
    }

    /// <summary>
    ///     Geoscape ability used to launch tactical missions.
    /// </summary>
    public class LaunchMissionAbility : GeoAbility
    {
        /// <summary>
        /// Set by OpenModal before the modal opens and read back by LaunchMission when the modal
        /// returns.
        /// </summary>
        private GeoAbilityTarget _target;

        public LaunchMissionAbilityDef LaunchMissionAbilityDef => (LaunchMissionAbilityDef) BaseDef;

        public override bool HasValidTargets => GetTargets().Any();

        protected override AbilityDisabledState GetDisabledStateInternal(IgnoredAbilityDisabledStatesFilter filter)
        {
            // Non-vehicle actors skip these checks and fall through to the defaults. The checks
            // run in order, so a travelling vehicle reports the in-air state even when its site
            // has no mission.
            var geoVehicle = GeoActor as GeoVehicle;
            if (geoVehicle != null)
            {
                if (geoVehicle.Travelling) return AbilityDisabledState.CantLaunchMissionInAir;

                if (geoVehicle.CurrentSite?.ActiveMission == null) return AbilityDisabledState.MissionNotAvailable;

                if (!HasValidSquad(geoVehicle)) return AbilityDisabledState.NotEnoughSoldiersForMission;
            }

            return GetDisabledStateDefaults(filter);
        }

        /// <summary>
        /// True when at least one carried character's class is a standalone tactical actor; a
        /// vehicle with no characters gives false.
        /// </summary>
        private static bool HasValidSquad(GeoVehicle vehicle)
        {
            return vehicle.Characters.Any(p => p.ClassDef.IsTacticalStandaloneActor);
        }

        public override IEnumerable<GeoAbilityTarget> GetTargets(GeoTargetData targetData,
            GeoActor sourceActor, Vector3 sourcePosition)
        {
            var vehicle = sourceActor as GeoVehicle;
            // Yields at most one target, the current site, so HasValidTargets is true only when
            // every one of these conditions holds.
            if (vehicle != null && HasValidSquad(vehicle))
                if (vehicle.CurrentSite != null && vehicle.CurrentSite.GetInspected(vehicle.Owner) &&
                    vehicle.CurrentSite.ActiveMission != null && !vehicle.Travelling)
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
            // Only site targets go on, and a site whose ActiveMission is null opens no modal.
            if (target != null && target.Actor is GeoSite)
            {
                var vehicle = (GeoVehicle) Actor;
                var site = (GeoSite) target.Actor;

                if (site.ActiveMission != null) OpenModal(vehicle, site.ActiveMission, target);
            }
        }

        private void OpenModal(GeoVehicle vehicle, GeoMission mission, GeoAbilityTarget target)
        {
            _target = target;

            // Type checks run in order and the first match picks the briefing modal; each modal
            // gets LaunchMission as its callback and the mission as its data.
            if (mission is GeoHavenDefenseMission)
                vehicle.GeoLevel.View.OpenModal(ModalType.GeoHavenAttackBrief, LaunchMission, mission);
            else if (mission is GeoScavengingMission)
                vehicle.GeoLevel.View.OpenModal(ModalType.GeoScavengeBrief, LaunchMission, mission);
            else if (mission is GeoAmbushMission)
                vehicle.GeoLevel.View.OpenModal(ModalType.GeoAmbushBrief, LaunchMission, mission);
            else if (mission is GeoAlienBaseMission)
                vehicle.GeoLevel.View.OpenModal(ModalType.GeoAlienBaseBrief, LaunchMission, mission);
            else if (mission is GeoPhoenixBaseDefenseMission)
                vehicle.GeoLevel.View.OpenModal(ModalType.GeoPhoenixBaseDefenseBrief, LaunchMission, mission);
            else
                // Unknown mission type, launch without confirmation
            {
                UnityEngine.Debug.LogWarning("No appropriate confirmation modal for mission type: " +
                                             mission.GetType());
                LaunchMission(ModalResult.Confirm);
            }
        }

        private void LaunchMission(ModalResult result)
        {
            // Any result other than Confirm leaves the mission unlaunched and the stored target
            // unused.
            if (result != ModalResult.Confirm) return;

            var target = (GeoSite) _target.Actor;
            var vehicle = (GeoVehicle) Actor;

            // If either the mission or the view skips deployment, the squad is built from the
            // mission's default setup for this owner and vehicle and launched at once; otherwise
            // the deployment state opens for this mission and vehicle.
            if (target.ActiveMission.SkipDeploymentSelection
                || target.GeoLevel.View.SkipnDeployemntScreen)
            {
                var reinforcements =
                    new GeoSquad(target.ActiveMission.GetDefaultDeploymentSetup(vehicle.Owner, vehicle));
                target.ActiveMission.Launch(reinforcements);
            }
            else
            {
                vehicle.GeoLevel.View.ToDeploymentState(target.ActiveMission, vehicle, true);
            }
        }
    }
}
