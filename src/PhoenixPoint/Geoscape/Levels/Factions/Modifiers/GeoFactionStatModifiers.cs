/*
 * Holds a faction's accumulated stat modifiers and applies aircraft modifiers to the faction's
 * vehicles. Aircraft modifiers live in one list and are merged per VehicleDef on add; each
 * vehicle's stats are rebuilt from a fresh modifier built from the first global entry plus the
 * entries for its def. The constructor hooks the faction's vehicle added and removed events, so
 * Uninit must be called to detach them. Scalar modifiers change additively and most are clamped at
 * zero; research bonuses are kept per tag plus one global value and combined in
 * GetResearchModifier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.Core;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Entities.Research;
using static PhoenixPoint.Geoscape.Entities.Sites.HavenZonesStats;
using PhoenixPoint.Tactical.Entities.Abilities;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Levels.Factions.Modifiers
{
    public class GeoFactionStatModifiers
    {
        public HavenOutputModifier HavenOutputModifiers;

        /// <summary>
        /// The owning faction, whose vehicle list and vehicle events this object uses; fixed at
        /// construction.
        /// </summary>
        private readonly GeoFaction _faction;

        /// <summary>
        /// Invoked with the def just added by AddCharacterPassiveModifier; it is a plain field, so
        /// assigning to it replaces earlier subscribers.
        /// </summary>
        public Action<PassiveModifierAbilityDef> OnCharacterModsUpdated;

        public event GeoFactionStatModifiers.StatsUpdatedEventHandler AircraftStatsUpdated;

        public List<GeoVehicleStatModifier> AircraftModifiers { get; private set; } = new List<GeoVehicleStatModifier>();

        public List<PassiveModifierAbilityDef> PassiveCharacterModifiers { get; private set; } = new List<PassiveModifierAbilityDef>();

        public Dictionary<ResearchTagDef, float> ResearchModifiers { get; private set; } = new Dictionary<ResearchTagDef, float>();

        public float GlobalResearchModifiers { get; private set; }

        public float ScannerRangeModifier { get; private set; } = 1f;

        public float ExperienceAfterMissionModifier { get; private set; }

        public float HavenDefenseModifier { get; private set; } = 1f;

        public float HavenAttackerStrengthModifier { get; private set; } = 1f;

        public float RecruitmentModifier { get; private set; } = 1f;

        public float BreachPointModifier { get; private set; } = 1f;

        public TimeUnit HavenDefensePrepTime { get; private set; } = TimeUnit.Zero;

        public bool ScannerCanRevelAlienBases { get; set; }

        /// <summary>
        /// Subscribes to the faction's vehicle events, so new vehicles get the current modifiers
        /// and removed ones are reset; pair with Uninit.
        /// </summary>
        public GeoFactionStatModifiers(GeoFaction faction)
        {
            this._faction = faction;
            this._faction.VehicleAdded += new GeoFaction.FactionControllerVehicleEventHandler(this.OnVehicleAdded);
            this._faction.VehicleRemoved += new GeoFaction.FactionControllerVehicleEventHandler(this.OnVehicleRemoved);
        }

        public void Uninit()
        {
            this._faction.VehicleAdded -= new GeoFaction.FactionControllerVehicleEventHandler(this.OnVehicleAdded);
            this._faction.VehicleRemoved -= new GeoFaction.FactionControllerVehicleEventHandler(this.OnVehicleRemoved);
        }

        public void AddVehicleStatModifier(GeoVehicleStatModifier mod)
        {
            // Entries are keyed by VehicleDef: a second modifier for the same def is merged into
            // the first rather than listed twice.
            GeoVehicleStatModifier geoVehicleStatModifier = AircraftModifiers.FirstOrDefault((GeoVehicleStatModifier t) => t.VehicleDef == mod.VehicleDef);
            if (geoVehicleStatModifier == null)
            {
                geoVehicleStatModifier = mod;
                AircraftModifiers.Add(mod);
            }
            else
            {
                // The operator adds into its left operand and returns it, so the entry stored in the
                // list holds the merged values.
                geoVehicleStatModifier += mod;
            }
            // Global modifiers refresh every faction vehicle, others only vehicles of the same
            // def; each vehicle is rebuilt from the whole list, and the event is raised
            // afterwards.
            UpdateVehicleStats(mod.IsGlobal ? this._faction.Vehicles : this._faction.Vehicles.Where(t => t.VehicleDef == mod.VehicleDef), geoVehicleStatModifier);
        }

        public void RemoveVehicleStatModifier(GeoVehicleStatModifier mod)
        {
            // Only the first entry equal to mod is removed, then the affected vehicles are
            // recomputed from what remains.
            AircraftModifiers.Remove(mod);
            UpdateVehicleStats(mod.IsGlobal ? this._faction.Vehicles : this._faction.Vehicles.Where(t => t.VehicleDef == mod.VehicleDef), mod);
        }

        public void ClearVehicleStatModifiers()
        {
            // Neither vehicles nor listeners are updated here; the cleared list takes effect at
            // the next recompute.
            AircraftModifiers.Clear();
        }

        public void ClearVehicleStatModifier(GeoVehicleDef def)
        {
            // Drops every entry for def, global or not, again without recomputing any vehicle.
            AircraftModifiers.RemoveAll((GeoVehicleStatModifier t) => t.VehicleDef == def);
        }

        public void ClearVehicleModifiers(GeoVehicle vehicle)
        {
            // Copies the list, empties it so the recompute below sees no modifiers, applies a
            // blank modifier to this vehicle, then restores the copy so other vehicles keep
            // theirs. The property ends up holding the copy; the original list object stays empty.
            List<GeoVehicleStatModifier> aircraftModifiers = new List<GeoVehicleStatModifier>(AircraftModifiers);
            ClearVehicleStatModifiers();
            UpdateVehicleStats(vehicle);
            AircraftModifiers = aircraftModifiers;
        }

        internal void UpdateVehicleStats(IEnumerable<GeoVehicle> vehicles, GeoVehicleStatModifier mod)
        {
            foreach (GeoVehicle vehicle in vehicles)
            {
                UpdateVehicleStats(vehicle);
            }
            // Raised once per call after the loop, even when no vehicle was updated.
            if (AircraftStatsUpdated != null)
            {
                AircraftStatsUpdated();
            }
        }

        internal void UpdateVehicleStats()
        {
            IEnumerable<GeoVehicleStatModifier> nonGlobal = AircraftModifiers.Where(t => !t.IsGlobal);
            // Only the first global entry is applied; non-global entries are matched to each
            // vehicle by VehicleDef.
            GeoVehicleStatModifier geoVehicleStatModifier = AircraftModifiers.FirstOrDefault((GeoVehicleStatModifier t) => t.IsGlobal);
            using (IEnumerator<GeoVehicle> enumerator = this._faction.Vehicles.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    GeoVehicle vehicle = enumerator.Current;
                    // Each vehicle starts from a new modifier, so its stats are rebuilt from the
                    // list instead of stacking on earlier results.
                    GeoVehicleStatModifier mod = new GeoVehicleStatModifier();
                    if (geoVehicleStatModifier != null)
                    {
                        mod += geoVehicleStatModifier;
                    }
                    foreach (GeoVehicleStatModifier other in nonGlobal.Where(t => t.VehicleDef == vehicle.VehicleDef))
                    {
                        mod += other;
                    }
                    mod.UpdateBaseVehicleStats(vehicle);
                }
            }
        }

        internal void UpdateVehicleStats(GeoVehicle vehicle)
        {
            GeoVehicleStatModifier geoVehicleStatModifier = AircraftModifiers.FirstOrDefault((GeoVehicleStatModifier t) => t.IsGlobal);
            GeoVehicleStatModifier mod = new GeoVehicleStatModifier();
            if (geoVehicleStatModifier != null)
            {
                mod += geoVehicleStatModifier;
            }
            // Matches every entry by VehicleDef alone, without the IsGlobal filter used in the
            // parameterless overload.
            foreach (GeoVehicleStatModifier other in from t in AircraftModifiers
                                                     where t.VehicleDef == vehicle.VehicleDef
                                                     select t)
            {
                mod += other;
            }
            mod.UpdateBaseVehicleStats(vehicle);
        }

        private void OnVehicleAdded(GeoFaction controller, GeoVehicle vehicle)
        {
            UpdateVehicleStats(vehicle);
        }

        private void OnVehicleRemoved(GeoFaction controller, GeoVehicle vehicle)
        {
            // Resets the departing vehicle to blank-modifier stats while the faction's list is
            // kept.
            ClearVehicleModifiers(vehicle);
        }

        public void AddCharacterPassiveModifier(PassiveModifierAbilityDef def)
        {
            // Duplicates are kept; there is no check for an existing def.
            PassiveCharacterModifiers.Add(def);
            if (OnCharacterModsUpdated != null)
            {
                OnCharacterModsUpdated(def);
            }
        }

        public void ModifyScannerRange(float mod)
        {
            ScannerRangeModifier += mod;
            // Adds, then clamps at zero; anything below zero is lost, so 1 plus -1.5 gives 0, and
            // a later +0.3 gives 0.3, not -0.2.
            ScannerRangeModifier = Mathf.Clamp(ScannerRangeModifier, 0f, float.MaxValue);
        }

        public void ModifyExperienceAfterMission(float mod)
        {
            ExperienceAfterMissionModifier += mod;
            ExperienceAfterMissionModifier = Mathf.Clamp(ExperienceAfterMissionModifier, 0f, float.MaxValue);
        }

        public void ModifyHavenDefense(float mod)
        {
            HavenDefenseModifier += mod;
            HavenDefenseModifier = Mathf.Clamp(HavenDefenseModifier, 0f, float.MaxValue);
        }

        public void ModifyHavenAttacker(float mod)
        {
            HavenAttackerStrengthModifier += mod;
            HavenAttackerStrengthModifier = Mathf.Clamp(HavenAttackerStrengthModifier, 0f, float.MaxValue);
        }

        public void ModifyRecruitment(float mod)
        {
            RecruitmentModifier += mod;
            RecruitmentModifier = Mathf.Clamp(RecruitmentModifier, 0f, float.MaxValue);
        }

        public void ModifyBreachPoints(float mod)
        {
            BreachPointModifier += mod;
            BreachPointModifier = Mathf.Clamp(BreachPointModifier, 0f, float.MaxValue);
        }

        public void AddResearchModifier(ResearchTagDef def, float amount)
        {
            // A null tag adds to the global value, which is clamped at zero; per-tag values are
            // not clamped and may go negative.
            if (def == null)
            {
                GlobalResearchModifiers += amount;
                GlobalResearchModifiers = Mathf.Clamp(GlobalResearchModifiers, 0f, float.MaxValue);
                return;
            }
            if (ResearchModifiers.ContainsKey(def))
            {
                ResearchModifiers[def] += amount;
                return;
            }
            ResearchModifiers.Add(def, amount);
        }

        public void AddHavenDefensePrepTime(float hours)
        {
            // Hours are converted and added with no clamping.
            HavenDefensePrepTime += TimeUnit.FromHours(hours);
        }

        private float GetResearchModifier(ResearchTagDef def)
        {
            float tagModifier = 0f;
            // A tag with no entry leaves the out value at 0, adding nothing.
            ResearchModifiers.TryGetValue(def, out tagModifier);
            return tagModifier;
        }

        public float GetResearchModifier(ResearchDef def)
        {
            // Starts at 1, adds each tag's bonus and the global bonus, then clamps at zero: tags
            // at 0.25 and -0.5 with a global 0.1 give 0.85, and a single tag at -2 gives 0. A tag
            // listed twice counts twice.
            float researchModifier = 1f;
            foreach (ResearchTagDef tagDef in def.Tags)
            {
                researchModifier += GetResearchModifier(tagDef);
            }
            researchModifier += GlobalResearchModifiers;
            researchModifier = Mathf.Clamp(researchModifier, 0f, float.MaxValue);
            return researchModifier;
        }

        public delegate void StatsUpdatedEventHandler();
    }
}
