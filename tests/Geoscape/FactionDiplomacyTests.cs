/*
 * Builds factions through a GeoscapeLevel and calls their diplomacy directly, without running the
 * game loop. The tests cover secondary attitude changes, where others shift toward a target in
 * proportion to how they regard the acting faction. They also cover capping or flooring a relation
 * at a state's range, and a research requirement that reads one faction's state toward another.
 * xUnit builds a new class instance for each test and disposes it afterwards, so each test gets
 * its own GeoscapeLevel.
 */
using System;
using System.Collections.Generic;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Geoscape.Entities.Research.Requirement;
using PhoenixPoint.Geoscape.Levels;
using UnityEngine;
using Xunit;

namespace Tests.Geoscape
{
    // The game controller is found by its tag, so tests that build one run one at a time.
    [Collection("GameController")]
    public class FactionDiplomacyTests : IDisposable
    {
        private readonly GeoscapeLevel _geoscape = new GeoscapeLevel();

        public void Dispose() => _geoscape.Dispose();

        private GeoFaction CreateFaction(string name) => _geoscape.CreateFaction(name);

        [Fact]
        public void OthersShiftTowardTheTargetInProportionToHowTheyRegardTheActingFaction()
        {
            GeoFaction actor = CreateFaction("Actor");
            GeoFaction friend = CreateFaction("Friend");
            GeoFaction lukewarm = CreateFaction("Lukewarm");
            GeoFaction target = CreateFaction("Target");
            // The actor's own relations only need to exist. What sizes each shift is how the
            // others regard the actor: 50 and 30.
            actor.Diplomacy.StartRelations(friend);
            actor.Diplomacy.StartRelations(lukewarm);
            actor.Diplomacy.StartRelations(target);
            friend.Diplomacy.StartRelations(actor, 50);
            friend.Diplomacy.StartRelations(target, 20);
            lukewarm.Diplomacy.StartRelations(actor, 30);
            lukewarm.Diplomacy.StartRelations(target, 20);

            actor.Diplomacy.ApplySecondaryFactionAttitudeChange(target, -20);

            // 50 * -20 / 100 = -10; 30 * -20 / 100 = -6.
            Assert.Equal(10, friend.Diplomacy.GetDiplomacy(target));
            Assert.Equal(14, lukewarm.Diplomacy.GetDiplomacy(target));
            // A small change rounds to nothing for the lukewarm faction and is left out.
            var small = new List<KeyValuePair<GeoFaction, int>>(actor.Diplomacy.GenerateSecondaryFactionAttitudeChange(target, 3));
            Assert.Equal(new[] { new KeyValuePair<GeoFaction, int>(friend, 1) }, small);
        }

        [Fact]
        public void AMaxDiplomacyStateCapsTheRelationOrFloorsIt()
        {
            GeoFaction phoenix = CreateFaction("Phoenix");
            GeoFaction haven = CreateFaction("Haven");
            phoenix.Diplomacy.StartRelations(haven, 80);

            // With limitMax, 80 is lowered to 49, the top of Neutral's range.
            phoenix.Diplomacy.SetMaxDiplomacyState(haven, PartyDiplomacyState.Neutral);
            Assert.Equal(49, phoenix.Diplomacy.GetDiplomacy(haven));
            // 49 + 30 would pass the cap, so the relation stays at 49.
            phoenix.Diplomacy.ModifyDiplomacy(haven, 30);
            Assert.Equal(49, phoenix.Diplomacy.GetDiplomacy(haven));
            // The cap limits only the top, so 49 - 200 is clamped to -100 by the overall bound.
            phoenix.Diplomacy.ModifyDiplomacy(haven, -200);
            Assert.Equal(-100, phoenix.Diplomacy.GetDiplomacy(haven));

            // Without limitMax the state's range becomes the floor, and the cap is lifted.
            phoenix.Diplomacy.SetMaxDiplomacyState(haven, PartyDiplomacyState.Neutral, false);
            // Here -100 is raised to -49, the lower end of Neutral.
            Assert.Equal(-49, phoenix.Diplomacy.GetDiplomacy(haven));
            phoenix.Diplomacy.ModifyDiplomacy(haven, 200);
            // -49 + 200 = 151 is held to the bound of 100.
            Assert.Equal(100, phoenix.Diplomacy.GetDiplomacy(haven));
        }

        [Fact]
        public void ADiplomacyResearchRequirementIsMetOnlyByTheStateTowardItsOwnFaction()
        {
            GeoFaction owner = CreateFaction("Owner");
            GeoFaction with = CreateFaction("With");
            GeoFaction third = CreateFaction("Third");
            // Both relations start at 0. The requirement must tell them apart by faction.
            with.Diplomacy.StartRelations(owner, 0);
            with.Diplomacy.StartRelations(third, 0);
            // Capped at Neutral, the relation does not meet the requirement when it is set up.
            with.Diplomacy.SetMaxDiplomacyState(owner, PartyDiplomacyState.Neutral);
            var def = ScriptableObject.CreateInstance<FactionDiplomacyRequirementDef>();
            def.name = "AlliedWithOwner";
            def.WithFaction = with.Def;
            def.DiplomacyState = PartyDiplomacyState.Allied;
            ResearchRequirement requirement = def.Instantiate();
            // The owner passed here is the faction whose relation from the With faction is
            // checked. The callback does nothing in this test.
            requirement.Initialize(def, owner, r => { });

            // Raising the relation toward the third faction to Allied leaves the requirement
            // unmet.
            with.Diplomacy.SetMaxDiplomacyState(third, PartyDiplomacyState.Allied, false);
            Assert.False(requirement.IsCompleted);
            // Flooring the relation toward the owner at Allied meets it.
            with.Diplomacy.SetMaxDiplomacyState(owner, PartyDiplomacyState.Allied, false);
            Assert.True(requirement.IsCompleted);
        }
    }
}
