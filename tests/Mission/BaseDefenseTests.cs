/*
 * Plays base defence battles on a new game's Phoenix base. The first test goes from the briefing
 * through the battle to a loss, which must destroy the base site and leave the alien faction's SDI
 * above zero. The second checks that every facility gets exactly one structural target and that
 * destroying one in battle leaves its facility destroyed after a win. The third applies hand-made
 * statuses to a structure to see which take hold. PhoenixBase() reads the base from whichever
 * level is current, so it can be called both before and after a battle.
 */
using System.Collections.Generic;
using System.Linq;
using Base.Core;
using Base.Entities.Effects.ApplicationConditions;
using Base.Entities.Statuses;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Entities.PhoenixBases;
using PhoenixPoint.Geoscape.Entities.Sites;
using PhoenixPoint.Tactical.Entities.StructuralTargets;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Levels;
using Tests.Common;
using UnityEngine;
using Xunit;

namespace Tests.Mission
{
    [Collection("EngineLoop")]
    public class BaseDefenseTests
    {
        [Fact]
        public void AnAlienAttackOnThePhoenixBaseIsBriefedFoughtAmongItsFacilitiesWithItsSoldiersAndLostWithTheBase()
        {
            using var session = new PlayerSession();
            session.Start();
            session.NewGame("click GameOptionToggle");
            // Pointing at the base first makes create_mission base act on it, which opens the
            // defence briefing.
            string brief = session.Run("point Site_PhoenixBase", "create_mission base", "wait 5", "screen");
            Assert.Contains("Geoscape UI State: UIStateGeoModal GeoPhoenixBaseDefenseBrief", brief);
            Assert.Contains("is under attack by Pandorans!", brief);

            // Confirm fights at once with the soldiers at the base, on a plot laid out from the base's facilities,
            // each a parcel with its structural target.
            string battle = session.RunUntil("Entering UI state UIStateCharacterSelected", "click ConfirmButton") + session.Run("screen");
            Assert.Contains("GeneratePlot: Done generating Phoenix Base Plot.", battle);
            Assert.Contains("\"Eliminate all enemy units.\" \"Keep the base's facilities intact (100%).\"", battle);
            TacticalLevelController tactical = GameUtl.CurrentLevel().GetComponent<TacticalLevelController>();
            Assert.Equal(2, tactical.Factions.Single(f => f.ParticipantKind == TacMissionParticipant.Player).Actors.OfType<TacticalActor>().Count());

            // The lose command ends the battle as a defeat, and continuing must reach the defence
            // outcome modal.
            string outcome = session.RunUntil("Geoscape UI State: UIStateGeoModal GeoPhoenixBaseDefenseOutcome", "lose", "wait 30", "click ContinueButton");
            Assert.Contains("Geoscape UI State: UIStateGeoModal GeoPhoenixBaseDefenseOutcome", outcome);
            GeoLevelController level = GameUtl.CurrentLevel().GetComponent<GeoLevelController>();
            Assert.Equal(GeoSiteState.Destroyed, level.Map.AllSites.Single(s => s.name == "Site_PhoenixBase").State);
            Assert.True(level.AlienFaction.SDI > 0);
        }

        [Fact]
        public void AFacilitysStructureDestroyedInTheBattleDamagesItsFacility()
        {
            using var session = new PlayerSession();
            session.Start();
            session.NewGame("click GameOptionToggle");
            // ToList takes a snapshot of the facility ids before the battle changes the level.
            IEnumerable<uint> facilities = PhoenixBase().Layout.Facilities.Select(f => f.FacilityId).ToList();
            string battle = session.Run("point Site_PhoenixBase", "create_mission base", "wait 5")
                + session.RunUntil("Entering UI state UIStateCharacterSelected", "click ConfirmButton");
            // The battle's layout passes its own check, each facility once (its corridor below it), so each has one structure.
            Assert.DoesNotContain("on the same position", battle);
            Assert.DoesNotContain("does not have any facility below", battle);
            List<StructuralTarget> structures = GameUtl.CurrentLevel().GetComponent<TacticalLevelController>().Map.GetActors<StructuralTarget>(null).ToList();
            // The sorted facility ids must equal the sorted FacilityID values of the map's
            // structural targets, so every facility has exactly one structure and none is left
            // over.
            Assert.Equal(facilities.OrderBy(id => id), structures.Select(s => (uint)s.FacilityID).OrderBy(id => id));

            // The pointer picks what the camera sees first: the structure farthest from every unit, so that none stands in front of it.
            List<TacticalActor> units = GameUtl.CurrentLevel().GetComponent<TacticalLevelController>().Map.GetActors<TacticalActor>(null).ToList();
            // Each structure is scored by its distance to the nearest unit, and the one with the
            // highest score is taken.
            StructuralTarget structure = structures.OrderByDescending(s => units.Min(u => UnityEngine.Vector3.Distance(u.Pos, s.Pos))).First();
            // The facility id is kept before the structure is destroyed, so it can still be found
            // after returning to the geoscape.
            uint destroyedFacility = (uint)structure.FacilityID;
            // The pointer rests on the chosen structure and the damage command hits it until its
            // die ability must run.
            string destroyed = session.Run("point " + structure.name, "damage 100", "wait 5");
            Assert.Contains("Ability ResourceCrate_DieAbilityDef of type StructuralTargetDieAbility activated by " + structure.name, destroyed);
            Assert.DoesNotContain("Object reference not set", destroyed);
            session.RunUntil("Geoscape UI State: UIStateGeoModal GeoPhoenixBaseDefenseOutcome", "win", "wait 30", "click ContinueButton");
            // After the win, the base's facility with that id must be in the Destroyed state.
            Assert.Equal(GeoPhoenixFacility.FacilityState.Destroyed, PhoenixBase().Layout.Facilities.Single(f => f.FacilityId == destroyedFacility).State);
        }

        [Fact]
        public void StatusesOnAFacilitysStructureTakeHoldOrLeaveWithoutAnError()
        {
            using var session = new PlayerSession();
            session.Start();
            session.NewGame("click GameOptionToggle");
            session.Run("point Site_PhoenixBase", "create_mission base", "wait 5");
            session.RunUntil("Entering UI state UIStateCharacterSelected", "click ConfirmButton");
            TacticalLevelController tactical = GameUtl.CurrentLevel().GetComponent<TacticalLevelController>();
            StructuralTarget structure = tactical.Map.GetActors<StructuralTarget>(null).First();
            // The rifle is the selected equipment of the first actor that has one, and it is used
            // as the status's source.
            Equipment rifle = tactical.Map.GetActors<TacticalActor>(null).First(a => a.Equipments.SelectedEquipment != null).Equipments.SelectedEquipment;
            // An empty condition array means no application condition can block the statuses
            // below.
            var noConditions = new EffectConditionDef[0];

            // A status from a soldier's weapon holds on the structure, which has no item animations to take.
            TacStatusDef marked = ScriptableObject.CreateInstance<TacStatusDef>();
            marked.ApplicationConditions = noConditions;
            // ApplyStatus must return a status, and GetStatus must then find it still on the
            // structure.
            Assert.NotNull(structure.Status.ApplyStatus(marked, rifle));
            Assert.NotNull(structure.Status.GetStatus<TacStatus>(marked));

            // One that changes body slots finds none on the structure and leaves at once.
            ItemSlotStatsModifyStatusDef plating = ScriptableObject.CreateInstance<ItemSlotStatsModifyStatusDef>();
            plating.ApplicationConditions = noConditions;
            // A single modification adding 5 armour to an item slot gives the status something to
            // change, but the structure has no slots for it.
            plating.StatsModifications = new[] { new ItemSlotStatsModifyStatusDef.ItemSlotModification { Type = ItemSlotStatsModifyStatusDef.StatType.Armour, ModificationType = StatModificationType.Add, Value = 5f } };
            structure.Status.ApplyStatus(plating);
            // The status must be gone right after it is applied, and the call must not throw.
            Assert.Null(structure.Status.GetStatus<TacStatus>(plating));
        }

        /// <summary>
        /// Finds the base site by name in the current geoscape level and returns its GeoPhoenixBase
        /// component.
        /// </summary>
        private static GeoPhoenixBase PhoenixBase() =>
            GameUtl.CurrentLevel().GetComponent<GeoLevelController>().Map.AllSites.Single(s => s.name == "Site_PhoenixBase").GetComponent<GeoPhoenixBase>();
    }
}
