/*
 * Defines the asset type and the geoscape ability that lets a vehicle start a scan at its current
 * site. A scan needs a vehicle that is not travelling, enough resources for the ability's cost,
 * and a free charge. Charges are the faction's scanner capacity minus its scanners that are not
 * yet completed. Activate pays the cost, reports it to analytics when that client is enabled,
 * creates a scanner from the def's component set, and then calls OnDeselect. OnSelect and
 * OnDeselect show and hide the scanner history preview.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.Core;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.Levels.Factions;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.Abilities
{
    [CreateAssetMenu(fileName = "ScanAbilityDef", menuName = "Defs/Abilities/Geoscape/ScanAbilityDef")]
    public class ScanAbilityDef : GeoAbilityDef
    {
        /// <summary>
        /// Component set passed to CreateScanner for each scan started by this ability.
        /// </summary>
        public ComponentSetDef ScanActorDef;
    }

    /// <summary>
    ///     Geoscape ability used to trigger a scan.
    /// </summary>
    public class ScanAbility : GeoAbility
    {
        public ScanAbilityDef ScanAbilityDef => (ScanAbilityDef) BaseDef;

        public override bool HasValidTargets => GetTargets().Any();

        protected override AbilityDisabledState GetDisabledStateInternal(IgnoredAbilityDisabledStatesFilter filter)
        {
            var vehicle = GeoActor as GeoVehicle;
            if (vehicle != null)
            {
                if (vehicle.Travelling) return AbilityDisabledState.CantScanWhileTravelling;

                if (!vehicle.Owner.Wallet.HasResources(GetResourceCost()))
                    return AbilityDisabledState.NotEnoughBuildResourcesRadar;

                if (vehicle.Owner is GeoPhoenixFaction phoenixFaction)
                {
                    // For example, capacity 2 with one scan still running leaves 1 charge; with
                    // two running it leaves 0, and the ability is disabled.
                    var charges = phoenixFaction.ScannerCapacity -
                                  vehicle.Owner.Scanners.Count(s => !s.Completed);
                    if (charges <= 0)
                        return AbilityDisabledState.NoScanChargesLeft;
                }
            }

            return GetDisabledStateDefaults(filter);
        }

        public override IEnumerable<GeoAbilityTarget> GetTargets(GeoTargetData targetData,
            GeoActor sourceActor, Vector3 sourcePosition)
        {
            if (sourceActor is GeoVehicle)
            {
                var vehicle = sourceActor as GeoVehicle;
                // Repeats the disabled-state checks, but only a Phoenix faction's vehicle can get
                // a target, and that target is the vehicle itself rather than a site.
                if (vehicle.Owner.Wallet.HasResources(GetResourceCost()) && !vehicle.Travelling &&
                    vehicle.Owner is GeoPhoenixFaction phoenixFaction)
                {
                    var charges = phoenixFaction.ScannerCapacity -
                                  vehicle.Owner.Scanners.Count(s => !s.Completed);
                    if (charges > 0)
                        yield return new GeoAbilityTarget
                        {
                            Actor = sourceActor,
                            GameObject = sourceActor.gameObject,
                            Position = sourceActor.WorldPosition
                        };
                }
            }

            yield break;
        }

        public override void Activate(object parameter = null)
        {
            base.Activate(parameter);
            var target = GetDefaultTarget(parameter);
            var source = (GeoActor as GeoVehicle);

            var faction = source.Owner;
            var cost = GetResourceCost();
            // Activate does not check resources or charges again; those checks are in
            // GetDisabledStateInternal and GetTargets.
            faction.Wallet.Take(cost, OperationReason.Purchase);
            var amp = AmplitudeWebClient.Instance;
            if (amp.Enabled)
                amp.OnResourcesTaken(cost, "Scan");
            faction.CreateScanner(source.CurrentSite, ScanAbilityDef.ScanActorDef);

            // Hides the preview that OnSelect showed once the scan has started.
            OnDeselect();
        }

        public override void OnSelect()
        {
            var vehicle = GeoActor as GeoVehicle;
            if (vehicle != null)
            {
                GeoLevelController level;
                // A vehicle with no current site takes the level from the current game level;
                // otherwise the level comes from the site.
                if (vehicle.CurrentSite == null)
                {
                    level = GameUtl.CurrentLevel().GetComponent<GeoLevelController>();
                }
                else
                {
                    level = vehicle.CurrentSite.GeoLevel;
                }
                level.SceneReferences.ScannerHistoryPreviewObject.Show();
            }
        }

        public override void OnDeselect()
        {
            var vehicle = GeoActor as GeoVehicle;
            if (vehicle != null)
            {
                GeoLevelController level;
                if (vehicle.CurrentSite == null)
                {
                    level = GameUtl.CurrentLevel().GetComponent<GeoLevelController>();
                }
                else
                {
                    level = vehicle.CurrentSite.GeoLevel;
                }
                level.SceneReferences.ScannerHistoryPreviewObject.Hide();
            }
        }
    }
}
